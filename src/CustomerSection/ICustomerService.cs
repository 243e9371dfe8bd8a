/*
 * Adds to the base customer CRUD a search by CustomerSearchModel and SearchByTrem, which takes a
 * term and includeIds as one string.
 */
using ClientModel.CustomerSection;
using Core.Model;
using Model.CustomerSection;
using System.Threading.Tasks;

namespace ClientService.CustomerSection;

public interface ICustomerService : IBaseBusinessService<Customer, CustomerViewModel>
{
    Task<SearchResponseViewModel> Search(CustomerSearchModel model, int clientId, string clientUserId);
    Task<object> SearchByTrem(string term, string includeIds, int clientId, string clientUserId);
}
