/*
 * Declares the client money transaction contract. It adds to the generic base CRUD a direct insert
 * and a typed removal. It also adds a family of reports that all take the same
 * ClientMoneyTransactionSearchModel: search, summaries grouped by day, month, year, type or
 * locker, untyped statistics, and a string export of the locker summary.
 */
using ClientModel.ClientSection;
using Core.Enum.Table;
using Core.Model;
using Model.ClientSection;
using System;
using System.Threading.Tasks;

namespace ClientService.ClientSection;

public interface IClientMoneyTransactionService : IBaseBusinessService<ClientMoneyTransaction, ClientMoneyTransactionViewModel>
{
    /// <summary>
    /// Takes separate In and Out float amounts, the date, locker, branch and transaction type
    /// directly instead of a view model, and returns the stored entity.
    /// </summary>
    Task<ClientMoneyTransaction> Insert(float In, float Out, DateTime transactionDate, int clientLockerId, int clientBranchId, ClientMoneyTransactionTypeEnum type, int clientId, string clientUserId);
    /// <summary>
    /// Returns an int rather than the bool of the base Delete, and needs the transaction type
    /// alongside the id.
    /// </summary>
    Task<int> Remove(int clientId, int clientMoneyTransactionId, ClientMoneyTransactionTypeEnum type);
    Task<SearchResponseViewModel> Search(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId);
    Task<SearchResponseViewModel> SummeryByDay(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId);
    Task<SearchResponseViewModel> SummeryByMonth(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId);
    Task<SearchResponseViewModel> SummeryByYear(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId);
    Task<SearchResponseViewModel> SummeryByType(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId);
    Task<SearchResponseViewModel> SummeryByLocker(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId);
    Task<object> Statistics(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId);
    Task<string> ExportSummeryByLocker(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId);
}
