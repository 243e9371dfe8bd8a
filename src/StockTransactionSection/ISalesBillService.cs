/*
 * Declares sales bill handling on top of the base CRUD. It adds search, three string-returning
 * exports for one bill (receipt, A5 and standard report), and a client-wide log rebuild.
 */
using ClientModel.StockTransactionSection.Sales;
using Core.Model;
using Model.StockTransactionSection.Sales;
using System.Threading.Tasks;

namespace ClientService.StockTransactionSection;

public interface ISalesBillService : IBaseBusinessService<SalesBill, SalesBillViewModel>
{
    Task<SearchResponseViewModel> Search(SalesBillSearchModel model, int clientId, string clientUserId);
    Task<string> ExportReceiptReport(int id, int clientId, string clientUserId);
    Task<string> ExportA5Report(int id, int clientId, string clientUserId);
    Task<string> ExportReport(int id, int clientId, string clientUserId);
    /// <summary>
    /// The new modifier hides the typed base GetById, and the Insert and Edit below also return
    /// object instead of SalesBillViewModel.
    /// </summary>
    new Task<object> GetById(int id, int clientId, string clientUserId);
    Task<object> Insert(SalesBillViewModel model, int clientId, string clientUserId);
    Task<object> Edit(SalesBillViewModel model, int clientId, string clientUserId);
    Task RebuildLog(int clientId, string clientUserId);
}
