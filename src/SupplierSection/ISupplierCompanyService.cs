/*
 * Supplier companies served through IBaseBusinessService, adding nothing.
 */
using ClientModel.SupplierSection;
using Model.SupplierSection;

namespace ClientService.SupplierSection;

public interface ISupplierCompanyService : IBaseBusinessService<SupplierCompany, SupplierCompanyViewModel>
{
}
