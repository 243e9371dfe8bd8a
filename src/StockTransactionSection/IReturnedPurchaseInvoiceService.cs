/*
 * Declares returned purchase invoice handling on top of the base CRUD, adding search, a check
 * against the original invoice, and a client-wide log rebuild.
 */
using ClientModel.StockTransactionSection.Invoice;
using Core.Model;
using Model.StockTransactionSection.Invoice;
using System.Threading.Tasks;

namespace ClientService.StockTransactionSection;

public interface IReturnedPurchaseInvoiceService : IBaseBusinessService<ReturnedPurchaseInvoice, ReturnedPurchaseInvoiceViewModel>
{
    Task<SearchResponseViewModel> Search(ReturnedPurchaseInvoiceSearchModel model, int clientId, string clientUserId);
    /// <summary>
    /// Looks up by purchase invoice code and branch rather than by id, and returns an untyped
    /// object.
    /// </summary>
    Task<object> CheckReturnedPurchaseInvoice(int PurchaseInvoiceCode, int clientBranchId, int clientId, string clientUserId);
    /// <summary>
    /// The new modifier hides the typed base GetById, and the Insert and Edit below likewise return
    /// object instead of the view model.
    /// </summary>
    new Task<object> GetById(int id, int clientId, string clientUserId);
    Task<object> Insert(ReturnedPurchaseInvoiceViewModel model, int clientId, string clientUserId);
    Task<object> Edit(ReturnedPurchaseInvoiceViewModel model, int clientId, string clientUserId);
    Task RebuildLog(int clientId, string clientUserId);
}
