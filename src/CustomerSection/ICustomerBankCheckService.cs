/*
 * Declares customer bank check handling on top of the base CRUD. Besides search, it supports
 * transferring a check to a supplier and collecting a check. Each of these has a matching cancel
 * keyed only by the check id. It also has a string-returning BankCollection call for the whole
 * client.
 */
using ClientModel.CustomerSection;
using Core.Model;
using Model.CustomerSection;
using System.Threading.Tasks;

namespace ClientService.CustomerSection;

public interface ICustomerBankCheckService : IBaseBusinessService<CustomerBankCheck, CustomerBankCheckViewModel>
{
    Task<SearchResponseViewModel> Search(CustomerBankCheckSearchModel model, int clientId, string clientUserId);
    Task<bool?> TransferBankCheckToSupplier(TransferMoneyToSupplierViewModel model, int clientId, string clientUserId);
    Task<bool?> CancelTransferBankCheckToSupplier(int customerBankCheckId, int clientId, string clientUserId);
    Task<bool?> CustomerBankCheckCollection(CustomerBankCheckCollectionViewModel model, int clientId, string clientUserId);
    Task<bool?> CancelCustomerBankCheckCollection(int customerBankCheckId, int clientId, string clientUserId);
    Task<string> BankCollection(int clientId, string clientUserId);
}
