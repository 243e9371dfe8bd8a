/*
 * Service contracts for the UPVC settings lists: unit types, unit colors and glass types, plus
 * silk and Asbisar types. Each is an IBaseBusinessService over its entity and view model, with no
 * added members.
 */
using ClientModel.EldalioSection.UPVCSegment.UPVCSettings;
using Model.EldalioSection.UPVCSegment.UPVCSettings;

namespace ClientService.EldalioSection.UPVCSegment.UPVCSettings;

public interface IUPVCUnitTypeService : IBaseBusinessService<UPVCUnitType, UPVCUnitTypeViewModel> { }
public interface IUPVCUnitColorService : IBaseBusinessService<UPVCUnitColor, UPVCUnitColorViewModel> { }
public interface IUPVCGlassTypeService : IBaseBusinessService<UPVCGlassType, UPVCGlassTypeViewModel> { }
public interface ISilkTypeService : IBaseBusinessService<SilkType, SilkTypeViewModel> { }
public interface IAsbisarTypeService : IBaseBusinessService<AsbisarType, AsbisarTypeViewModel> { }
