/*
 * Declares Securit price list handling: the base CRUD plus a model-driven search and SearchByTrem,
 * which takes a term and includeIds as one string.
 */
using ClientModel.EldalioSection.SecuritSegment.PriceList;
using Core.Model;
using Model.EldalioSection.SecuritSegment.PriceList;
using System.Threading.Tasks;

namespace ClientService.EldalioSection.SecuritSegment;

public interface ISecuritPriceListService : IBaseBusinessService<SecuritPriceList, SecuritPriceListViewModel>
{
    Task<SearchResponseViewModel> Search(SecuritPriceListSearchModel model, int clientId, string clientUserId);
    Task<object> SearchByTrem(string term, string includeIds, int clientId, string clientUserId);
}
