/*
 * Data carried through token login: the token settings, the username and password request, the
 * result of checking a user, and the access token returned with the user's profile, menu,
 * permissions and other client data. ClientUserService.IsValidUser fills IsValidUserModel, and a
 * model left at its defaults means the user is not valid.
 */
using ClientModel.ClientUserSection;
using ClientModel.ClientUserSection.ViewModels;

namespace Core.Security
{
    // The JWT settings the caller hands in as IOptions<TokenManagement>; expirations are in days.
    public class TokenManagement
    {
        public string? Secret { get; set; }
        public string? Issuer { get; set; }
        public string? Audience { get; set; }
        public int AccessExpiration { get; set; }
        public int RefreshExpiration { get; set; }
    }

    public class TokenRequest
    {
        public string? Username { get; set; }
        public string? Password { get; set; }
    }

    public class IsValidUserModel
    {
        public bool IsValidUser { get; set; }
        public string? UserId { get; set; }
        /// <summary>
        /// Stays 0 when the check fails, because the default model is returned.
        /// </summary>
        public int ClientId { get; set; }
        public ClientUserViewModel? User { get; set; }
    }

    public class IsAuthenticatedModel
    {
        public bool IsAuthenticated { get; set; }
        public IsValidUserModel? IsValidUserModel { get; set; }
        public AccessToken? AccessToken { get; set; }
    }

    public class AccessToken
    {
        public string Token { get; set; } = "";
        public DateTime Expiration { get; set; }
        public RefreshTokenDto? Refresh { get; set; }
        public ClientUserViewModel? Profile { get; set; }
        /// <summary>
        /// Branches, permissions, stocks, lockers and config are typed object, so any shape can be
        /// placed in them.
        /// </summary>
        public object? Branches { get; set; }
        public List<ClientUserClientModuleViewModel>? Menu { get; set; }
        public object? UserPermissions { get; set; }
        public object? Stocks { get; set; }
        public object? Lockers { get; set; }
        public object? Config { get; set; }
        public string? ClientName { get; set; }
    }

    public class ChangePassword
    {
        /// <summary>
        /// ClientUserService.ChangePassword rejects an empty NewPassword and checks OldPassword
        /// against the stored hash.
        /// </summary>
        public string OldPassword { get; set; } = "";
        public string NewPassword { get; set; } = "";
    }
}
