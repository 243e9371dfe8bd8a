/*
 * Declares purchase invoice handling on top of the base CRUD, adding search, a string report
 * export and a client-wide log rebuild.
 */
using ClientModel.StockTransactionSection.Invoice;
using Core.Model;
using Model.StockTransactionSection.Invoice;
using System.Threading.Tasks;

namespace ClientService.StockTransactionSection;

public interface IPurchaseInvoiceService : IBaseBusinessService<PurchaseInvoice, PurchaseInvoiceViewModel>
{
    Task<SearchResponseViewModel> Search(PurchaseInvoiceSearchModel model, int clientId, string clientUserId);
    Task<string> ExportReport(int id, int clientId, string clientUserId);
    /// <summary>
    /// The new modifier hides the typed base GetById, so calls through this interface return an
    /// untyped object.
    /// </summary>
    new Task<object> GetById(int id, int clientId, string clientUserId);
    /// <summary>
    /// Insert and Edit with the base parameters are redeclared to return object, hiding the typed
    /// base versions.
    /// </summary>
    Task<object> Insert(PurchaseInvoiceViewModel model, int clientId, string clientUserId);
    Task<object> Edit(PurchaseInvoiceViewModel model, int clientId, string clientUserId);
    Task RebuildLog(int clientId, string clientUserId);
}
