/*
 * Declares the shipment cost service contract, which takes all of its members from
 * IBaseBusinessService.
 */
using ClientModel.ShipmentSection;
using Model.ShipmentSection;

namespace ClientService.ShipmentCostSection
{
    public interface IShipmentCostService : IBaseBusinessService<ShipmentCost, ShipmentCostViewModel>
    {
    }
}
