/*
 * Declares the manufacturing contract: the shared base operations plus a paged Search that may
 * answer null.
 */
using ClientModel.ManufacturingSection;
using Core.Model;

namespace ClientService.ManufacturingSection
{
    public interface IManufacturingService : IBaseBusinessService<Model.ManufacturingSection.Manufacturing, ManufacturingViewModel>
    {
        Task<SearchResponseViewModel?> Search(ManufacturingSearchModel model, int clientId, string clientUserId);
    }
}
