/*
 * Service contracts for the RS settings lists: units, unit types, motor types, remote types and
 * upload types. Each is an IBaseBusinessService over its entity and view model, with no added
 * members.
 */
using ClientModel.EldalioSection.RSSegment.RSSettings;
using Model.EldalioSection.RSSegment.RSSettings;

namespace ClientService.EldalioSection.RSSegment.RSSettings;

public interface IRSUnitService : IBaseBusinessService<RSUnit, RSUnitViewModel> { }
public interface IRSUnitTypeService : IBaseBusinessService<RSUnitType, RSUnitTypeViewModel> { }
public interface IRSMotorTypeService : IBaseBusinessService<RSMotorType, RSMotorTypeViewModel> { }
public interface IRSRemoteTypeService : IBaseBusinessService<RSRemoteType, RSRemoteTypeViewModel> { }
public interface IRSUploadTypeService : IBaseBusinessService<RSUploadType, RSUploadTypeViewModel> { }
