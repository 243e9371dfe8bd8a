/*
 * Declares stock outcoming handling: the base CRUD plus a search over StockOutcomingSearchModel
 * and a client-wide log rebuild.
 */
using ClientModel.StockTransactionSection;
using Core.Model;
using Model.StockTransactionSection;
using System.Threading.Tasks;

namespace ClientService.StockTransactionSection;

public interface IStockOutcomingService : IBaseBusinessService<StockOutcoming, StockOutcomingViewModel>
{
    Task<SearchResponseViewModel> Search(StockOutcomingSearchModel model, int clientId, string clientUserId);
    Task RebuildLog(int clientId, string clientUserId);
}
