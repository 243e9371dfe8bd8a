/*
 * Adds a search to the base contract and redeclares Insert with the base parameters so that it
 * returns a nullable bool instead of the view model.
 */
using ClientModel.CustomerSection;
using Core.Model;
using Model.CustomerSection;
using System.Threading.Tasks;

namespace ClientService.CustomerSection;

public interface ICustomerMoneyTransactionService : IBaseBusinessService<CustomerMoneyTransaction, CustomerMoneyTransactionViewModel>
{
    Task<bool?> Insert(CustomerMoneyTransactionViewModel model, int clientId, string clientUserId);
    Task<SearchResponseViewModel> Search(CustomerMoneyTransactionSearchModel model, int clientId, string clientUserId);
}
