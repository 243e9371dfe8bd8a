/*
 * Declares supplier money transaction handling: the base CRUD plus search and a pair of core
 * insert and delete calls.
 */
using ClientModel.SupplierSection;
using Core.Model;
using Model.SupplierSection;
using System.Threading.Tasks;

namespace ClientService.SupplierSection;

public interface ISupplierMoneyTransactionService : IBaseBusinessService<SupplierMoneyTransaction, SupplierMoneyTransactionViewModel>
{
    Task<SearchResponseViewModel> Search(SupplierMoneyTransactionsSearchModel model, int clientId, string clientUserId);
    /// <summary>
    /// InsertCore and DeleteCore take the same parameters as the base Insert and Delete, and return
    /// a view model and a bool respectively.
    /// </summary>
    Task<SupplierMoneyTransactionViewModel> InsertCore(SupplierMoneyTransactionViewModel model, int clientId, string clientUserId);
    Task<bool> DeleteCore(int id, int clientId, string clientUserId);
}
