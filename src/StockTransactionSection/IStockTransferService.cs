/*
 * Declares stock transfer handling: the base CRUD plus a search over StockTransferSearchModel and
 * a client-wide log rebuild.
 */
using ClientModel.StockTransactionSection;
using Core.Model;
using Model.StockTransactionSection;
using System.Threading.Tasks;

namespace ClientService.StockTransactionSection;

public interface IStockTransferService : IBaseBusinessService<StockTransfer, StockTransferViewModel>
{
    Task<SearchResponseViewModel> Search(StockTransferSearchModel model, int clientId, string clientUserId);
    Task RebuildLog(int clientId, string clientUserId);
}
