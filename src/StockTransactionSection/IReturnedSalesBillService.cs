/*
 * Declares returned sales bill handling on top of the base CRUD. It adds search, a check against
 * the original sales bill, a string report export and a client-wide log rebuild.
 */
using ClientModel.StockTransactionSection.Sales;
using Core.Model;
using Model.StockTransactionSection.Sales;
using System.Threading.Tasks;

namespace ClientService.StockTransactionSection;

public interface IReturnedSalesBillService : IBaseBusinessService<ReturnedSalesBill, ReturnedSalesBillViewModel>
{
    Task<SearchResponseViewModel> Search(ReturnedSalesBillSearchModel model, int clientId, string clientUserId);
    /// <summary>
    /// Looks up by sales bill code and branch rather than by id, and returns an untyped object.
    /// </summary>
    Task<object> CheckReturnedSalesBill(int salesBillCode, int clientBranchId, int clientId, string clientUserId);
    /// <summary>
    /// The new modifier hides the typed base GetById, and the Insert and Edit below also return
    /// object.
    /// </summary>
    new Task<object> GetById(int id, int clientId, string clientUserId);
    Task<object> Insert(ReturnedSalesBillViewModel model, int clientId, string clientUserId);
    Task<object> Edit(ReturnedSalesBillViewModel model, int clientId, string clientUserId);
    Task<string> ExportReport(int id, int clientId, string clientUserId);
    Task RebuildLog(int clientId, string clientUserId);
}
