using Core.Enum.Table;

namespace Model.ClientUserSection
{
    // A user of a client. PasswordHash holds IdentityHelper.HashPassword's salted hash, never the password.
    public class ClientUser
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public int ClientId { get; set; }
        public string UserName { get; set; } = "";
        public string PasswordHash { get; set; } = "";
        public string Name { get; set; } = "";
        public string? Email { get; set; }
        public string? PhoneNumber { get; set; }
        public string? Photo { get; set; }
        public bool IsActive { get; set; } = true;
    }

    public class ClientUserRefreshToken
    {
        public string Id { get; set; } = "";
        public string ClientUserId { get; set; } = "";
        public string Token { get; set; } = "";
        public DateTime IssuedUtc { get; set; }
        public DateTime ExpiresUtc { get; set; }
    }

    // A right of a user on a part of the program.
    public class ClientUserPermission
    {
        public int ClientUserPermissionId { get; set; }
        public string ClientUserId { get; set; } = "";
        public PartTypeEnum PartTypeId { get; set; }
        public PermissionTypeEnum PermissionTypeId { get; set; }
    }

    // The menu: the modules a client has and those each of its users is given.
    public class ClientModule
    {
        public int ClientModuleId { get; set; }
        public int ClientId { get; set; }
        public int? ParentId { get; set; }
        public string Name { get; set; } = "";
        public string? Url { get; set; }
        public string? Icon { get; set; }
        public int Order { get; set; }
    }

    public class ClientUserClientModule
    {
        public int ClientUserClientModuleId { get; set; }
        public string ClientUserId { get; set; } = "";
        public int ClientModuleId { get; set; }
        public bool IsDeleted { get; set; }
        public ClientModule ClientModule { get; set; } = null!;
    }
}
