/*
 * Declares a lookup of branches for one client and user, returned as an untyped object.
 */
using System.Threading.Tasks;

namespace ClientService.ClientSection;

public interface IClientBranchService : IBaseService
{
    Task<object> GetUserBranches(int clientId, string clientUserId);
}
