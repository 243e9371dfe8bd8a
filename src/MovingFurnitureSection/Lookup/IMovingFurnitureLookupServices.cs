/*
 * Declares the service contracts for this section's lookups, and each adds nothing to its generic
 * base. Workers, machines and furniture types use IBaseBusinessService, as does AdditionalCost,
 * whose entity is in the shipment section; the status list uses IBaseSystemLookupService together
 * with IBaseService.
 */
using ClientModel.MovingFurnitureSection.Lookup;

namespace ClientService.MovingFurnitureSection.Lookup
{
    public interface IWorkerService : IBaseBusinessService<Model.MovingFurnitureSection.Lookup.Worker, WorkerViewModel>
    {
    }

    public interface IMachineService : IBaseBusinessService<Model.MovingFurnitureSection.Lookup.Machine, MachineViewModel>
    {
    }

    public interface IFurnitureTypeService : IBaseBusinessService<Model.MovingFurnitureSection.Lookup.FurnitureType, FurnitureTypeViewModel>
    {
    }

    public interface IAdditionalCostService : IBaseBusinessService<Model.ShipmentSection.AdditionalCost, AdditionalCostViewModel>
    {
    }

    public interface IMovingFurnitureStatusService : IBaseSystemLookupService<Model.MovingFurnitureSection.Lookup.MovingFurnitureStatus, MovingFurnitureStatusViewModel>, IBaseService
    {
    }
}
