/*
 * Client user sets on SqlContext: users, their refresh tokens and permissions, modules, and the
 * user-to-module link. ClientUser is also what MovingFurniture.User points to.
 */
using Microsoft.EntityFrameworkCore;
using Model.ClientUserSection;

namespace Model
{
    public partial class SqlContext
    {
        public DbSet<ClientUser> ClientUsers { get; set; }
        public DbSet<ClientUserRefreshToken> ClientUserRefreshTokens { get; set; }
        public DbSet<ClientUserPermission> ClientUserPermissions { get; set; }
        public DbSet<ClientModule> ClientModules { get; set; }
        public DbSet<ClientUserClientModule> ClientUserClientModules { get; set; }
    }
}
