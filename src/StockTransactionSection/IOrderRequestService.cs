/*
 * Declares order request handling: the base CRUD contract plus one search over
 * OrderRequestSearchModel.
 */
using ClientModel.StockTransactionSection;
using Core.Model;
using Model.StockTransactionSection;
using System.Threading.Tasks;

namespace ClientService.StockTransactionSection;

public interface IOrderRequestService : IBaseBusinessService<OrderRequest, OrderRequestViewModel>
{
    Task<SearchResponseViewModel> Search(OrderRequestSearchModel model, int clientId, string clientUserId);
}
