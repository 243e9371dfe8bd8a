/*
 * Declares stock incoming handling: the base CRUD plus a search over StockIncomingSearchModel and
 * a client-wide log rebuild.
 */
using ClientModel.StockTransactionSection;
using Core.Model;
using Model.StockTransactionSection;
using System.Threading.Tasks;

namespace ClientService.StockTransactionSection;

public interface IStockIncomingService : IBaseBusinessService<StockIncoming, StockIncomingViewModel>
{
    Task<SearchResponseViewModel> Search(StockIncomingSearchModel model, int clientId, string clientUserId);
    Task RebuildLog(int clientId, string clientUserId);
}
