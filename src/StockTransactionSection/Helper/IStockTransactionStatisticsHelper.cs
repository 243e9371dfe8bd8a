/*
 * Declares stock statistics operations: search, a client-wide recalculation returning a nullable
 * bool, and an update from an item collection. Unlike the log helper, this update takes the type
 * as an int.
 */
using ClientModel.StockTransactionSection;
using Core.Interface;
using Core.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ClientService.StockTransactionSection.Helper;

public interface IStockTransactionStatisticsHelper
{
    Task<SearchResponseViewModel> Search(StockTransactionReportSearchModel model, int clientId, string clientUserId);
    Task<bool?> Recalculate(int clientId, string clientUserId);
    Task UpdateStatistics<T>(ICollection<T> list, int type, int clientStockId, int clientId, string clientUserId) where T : class, IStockItemInterface;
}
