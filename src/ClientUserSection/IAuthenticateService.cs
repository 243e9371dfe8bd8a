/*
 * Declares authentication checks that start either from a TokenRequest or from a ClientUser, both
 * yielding an IsAuthenticatedModel.
 */
using Core.Security;
using Model.ClientUserSection;
using System.Threading.Tasks;

namespace ClientService.ClientUserSection;

public interface IAuthenticateService
{
    Task<IsAuthenticatedModel> IsAuthenticated(TokenRequest request);
    Task<IsAuthenticatedModel> IsAuthenticated(ClientUser user);
}
