/*
 * Declares supplier bank check handling: the base CRUD contract plus one search over
 * SupplierBankCheckSearchModel.
 */
using ClientModel.SupplierSection;
using Core.Model;
using Model.SupplierSection;
using System.Threading.Tasks;

namespace ClientService.SupplierSection;

public interface ISupplierBankCheckService : IBaseBusinessService<SupplierBankCheck, SupplierBankCheckViewModel>
{
    Task<SearchResponseViewModel> Search(SupplierBankCheckSearchModel model, int clientId, string clientUserId);
}
