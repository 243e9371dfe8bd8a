/*
 * Declares a lookup of stocks for one client and user, returned as an untyped object.
 */
using System.Threading.Tasks;

namespace ClientService.ClientSection;

public interface IClientStockService : IBaseService
{
    Task<object> GetUserStocks(int clientId, string clientUserId);
}
