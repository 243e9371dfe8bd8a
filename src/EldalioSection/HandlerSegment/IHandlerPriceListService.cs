/*
 * Declares handler price list handling: the base CRUD plus a model-driven search and SearchByTrem,
 * which takes a term and includeIds as one string.
 */
using ClientModel.EldalioSection.HandlerSegment.PriceList;
using Core.Model;
using Model.EldalioSection.HandlerSegment.PriceList;
using System.Threading.Tasks;

namespace ClientService.EldalioSection.HandlerSegment;

public interface IHandlerPriceListService : IBaseBusinessService<HandlerPriceList, HandlerPriceListViewModel>
{
    Task<SearchResponseViewModel> Search(HandlerPriceListSearchModel model, int clientId, string clientUserId);
    Task<object> SearchByTrem(string term, string includeIds, int clientId, string clientUserId);
}
