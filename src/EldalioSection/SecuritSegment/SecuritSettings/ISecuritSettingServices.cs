/*
 * Service contracts for the Securit settings lists: colors, glass types, unit types and
 * accessories stairs. Each is an IBaseBusinessService over its entity and view model, with no
 * added members.
 */
using ClientModel.EldalioSection.SecuritSegment.SecuritSettings;
using Model.EldalioSection.SecuritSegment.SecuritSettings;

namespace ClientService.EldalioSection.SecuritSegment.SecuritSettings;

public interface ISecuritColorService : IBaseBusinessService<SecuritColor, SecuritColorViewModel> { }
public interface ISecuritGlassTypeService : IBaseBusinessService<SecuritGlassType, SecuritGlassTypeViewModel> { }
public interface ISecuritUnitTypeService : IBaseBusinessService<SecuritUnitType, SecuritUnitTypeViewModel> { }
public interface IAccessoriesStairsService : IBaseBusinessService<AccessoriesStairs, AccessoriesStairsViewModel> { }
