/*
 * Holds the shapes for client users: a refresh token with issue and expiry times, a module entry
 * whose parent may be null, the photo update pair, and the user row itself.
 */
namespace ClientModel.ClientUserSection
{
    public class RefreshTokenDto
    {
        public string Token { get; set; } = "";
        /// <summary>
        /// Both are plain DateTime values whose Kind is whatever the setter supplies; the class
        /// does no conversion to UTC.
        /// </summary>
        public DateTime IssuedUtc { get; set; }
        public DateTime ExpiresUtc { get; set; }
    }

    public class ClientUserClientModuleViewModel
    {
        public int ClientModuleId { get; set; }
        public int? ParentId { get; set; }
        public string Name { get; set; } = "";
        public string? Url { get; set; }
        public string? Icon { get; set; }
        public int Order { get; set; }
    }

    public class UpdateUserPhotoModel
    {
        public string Photo { get; set; } = "";
        public string PhotoUrl { get; set; } = "";
    }
}

namespace ClientModel.ClientUserSection.ViewModels
{
    public class ClientUserViewModel
    {
        /// <summary>
        /// The user's Id is a string, while ClientId is an int.
        /// </summary>
        public string Id { get; set; } = "";
        public int ClientId { get; set; }
        public string UserName { get; set; } = "";
        public string Name { get; set; } = "";
        public string? Email { get; set; }
        public string? PhoneNumber { get; set; }
        public string? Photo { get; set; }
    }
}
