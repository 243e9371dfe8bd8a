/*
 * Declares a lookup of lockers for one client and user, returned as an untyped object.
 */
using System.Threading.Tasks;

namespace ClientService.ClientSection;

public interface IClientLockerService : IBaseService
{
    Task<object> GetUserLockers(int clientId, string clientUserId);
}
