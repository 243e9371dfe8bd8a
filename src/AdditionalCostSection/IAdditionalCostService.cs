/*
 * Base business service contract for AdditionalCost and its view model; adds nothing.
 */
using ClientModel.ShipmentSection;
using Model.ShipmentSection;

namespace ClientService.AdditionalCostSection
{
    public interface IAdditionalCostService : IBaseBusinessService<AdditionalCost, AdditionalCostViewModel>
    {
    }
}
