/*
 * Declares customer statistics operations. It offers search, an update either client-wide or for
 * one customer, lookups by customer, and a balance query that takes several customer ids packed
 * into one string.
 */
using ClientModel.CustomerSection;
using Core.Model;
using Mongo.Precalculated.Customer;
using System.Threading.Tasks;

namespace ClientService.CustomerSection.Helper;

public interface ICustomerStatisticsHelper
{
    Task<SearchResponseViewModel> Search(CustomerSearchModel model, int clientId, string clientUserId);
    Task<bool?> Update(int clientId, string clientUserId);
    Task<object> Update(int customerId, int clientId, string clientUserId);
    Task<object> GetById(int customerId, int clientId, string clientUserId);
    /// <summary>
    /// This overload has no clientUserId and returns the typed CustomerStatistics document instead
    /// of an untyped object.
    /// </summary>
    Task<CustomerStatistics> GetById(int customerId, int clientId);
    Task<string> CustomerBalance(string customerIds, int clientId, string clientUserId);
}
