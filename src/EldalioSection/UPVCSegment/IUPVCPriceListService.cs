/*
 * Declares UPVC price list handling: the base CRUD plus a model-driven search and SearchByTrem,
 * which takes a term and includeIds as one string.
 */
using ClientModel.EldalioSection.UPVCSegment.PriceList;
using Core.Model;
using Model.EldalioSection.UPVCSegment.PriceList;
using System.Threading.Tasks;

namespace ClientService.EldalioSection.UPVCSegment;

public interface IUPVCPriceListService : IBaseBusinessService<UPVCPriceList, UPVCPriceListViewModel>
{
    Task<SearchResponseViewModel> Search(UPVCPriceListSearchModel model, int clientId, string clientUserId);
    Task<object> SearchByTrem(string term, string includeIds, int clientId, string clientUserId);
}
