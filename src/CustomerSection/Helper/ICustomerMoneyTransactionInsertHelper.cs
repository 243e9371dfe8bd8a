/*
 * Declares two customer money transaction insert steps that take the same view model. One returns
 * the stored CustomerMoneyTransaction, and the other returns a view model from
 * InsertClientMoneyTransaction.
 */
using ClientModel.CustomerSection;
using Model.CustomerSection;
using System.Threading.Tasks;

namespace ClientService.CustomerSection.Helper;

public interface ICustomerMoneyTransactionInsertHelper
{
    Task<CustomerMoneyTransaction> InsertCore(CustomerMoneyTransactionViewModel model, int clientId, string clientUserId);
    Task<CustomerMoneyTransactionViewModel> InsertClientMoneyTransaction(CustomerMoneyTransactionViewModel model, int clientId, string clientUserId);
}
