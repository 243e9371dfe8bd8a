/*
 * Declares asynchronous supplier statistics operations, each taking a client id and client user id
 * along with its own arguments.
 */
using Core.Model;
using ClientModel.SupplierSection;

namespace ClientService.SupplierSection.Helper
{
    public interface ISuppliersStatisticsHelper
    {
        Task<SearchResponseViewModel> Search(SupplierSearchModel model, int clientId, string clientUserId);
        Task<bool?> Update(int clientId, string clientUserId);
        Task<object> Update(int supplierId, int clientId, string clientUserId);
        Task<object> GetById(int supplierId, int clientId, string clientUserId);
        /// <summary>
        /// Supplier ids come in as one string, not as a list.
        /// </summary>
        Task<string> SupplierBalance(string supplierIds, int clientId, string clientUserId);
    }
}
