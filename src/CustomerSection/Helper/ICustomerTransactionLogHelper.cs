/*
 * Declares the customer transaction log. It has one logging call per source document kind,
 * covering money transaction, returned sales bill, bank check and sales bill, each keyed by that
 * document's id. It also offers rebuilds for one customer or the whole client, account statement
 * printing to a string, and deletes.
 */
using ClientModel.CustomerSection;
using Model.CustomerSection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ClientService.CustomerSection.Helper;

public interface ICustomerTransactionLogHelper
{
    Task<bool> LogCustomerMoneyTransaction(int id, int clientId, string clientUserId);
    Task<bool> LogReturnSalesBill(int id, int clientId, string clientUserId);
    Task<bool> LogCustomerBankCheck(int id, int clientId, string clientUserId);
    Task<bool> LogSalesBill(int id, int clientId, string clientUserId);
    Task<bool> Rebuild(int customerId, int clientId, string clientUserId);
    Task<bool> Rebuild(int clientId, string clientUserId);

    Task<string> PrintAccountStatement(CustomerAccountStatementViewModel model, int clientId, string clientUserId);
    /// <summary>
    /// Takes the source type as a string here, and as a list of strings in the next overload.
    /// </summary>
    Task<bool> Delete(int id, string type, int clientId, string clientUserId);
    Task<bool> Delete(int id, List<string> type, int clientId, string clientUserId);
}
