/*
 * Declares RS price list handling: the base CRUD plus a model-driven search and SearchByTrem,
 * which takes a term and includeIds as one string.
 */
using ClientModel.EldalioSection.RSSegment.PriceList;
using Core.Model;
using Model.EldalioSection.RSSegment.PriceList;
using System.Threading.Tasks;

namespace ClientService.EldalioSection.RSSegment;

public interface IRSPriceListService : IBaseBusinessService<RSPriceList, RSPriceListViewModel>
{
    Task<SearchResponseViewModel> Search(RSPriceListSearchModel model, int clientId, string clientUserId);
    Task<object> SearchByTrem(string term, string includeIds, int clientId, string clientUserId);
}
