/*
 * Declares the stock transaction log: search, plus insert, update and delete of log entries
 * identified by a string type and a document id. Insert and update also take the stock, the date
 * and an item collection of any class implementing IStockItemInterface.
 */
using ClientModel.StockTransactionSection;
using Core.Interface;
using Core.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ClientService.StockTransactionSection.Helper;

public interface IStockTransactionLogHelper
{
    Task<SearchResponseViewModel> Search(StockTransactionReportSearchModel model, int clientId, string clientUserId);
    Task Insert<T>(string type, int id, int clientStockId, System.DateTime date, ICollection<T> list, int clientId, string clientUserId) where T : class, IStockItemInterface;
    Task Update<T>(string type, int id, int clientStockId, System.DateTime date, ICollection<T> list, int clientId, string clientUserId) where T : class, IStockItemInterface;
    Task Delete(string type, int id, int clientId, string clientUserId);
}
