/*
 * Declares supplier handling: the base CRUD plus a model-driven search and SearchByTrem, which
 * takes a term and includeIds as one string.
 */
using ClientModel.SupplierSection;
using Core.Model;
using Model.SupplierSection;
using System.Threading.Tasks;

namespace ClientService.SupplierSection;

public interface ISupplierService : IBaseBusinessService<Supplier, SupplierViewModel>
{
    Task<SearchResponseViewModel> Search(SupplierSearchModel model, int clientId, string clientUserId);
    Task<object> SearchByTrem(string term, string includeIds, int clientId, string clientUserId);
}
