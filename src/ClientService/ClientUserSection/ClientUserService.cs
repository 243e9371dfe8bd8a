/*
 * Handles a client user's login check, refresh tokens, password change, permission lookups, menu
 * and photo, all through the SqlContext db inherited from BaseService. Passwords are checked and
 * hashed with IdentityHelper. Refresh tokens are stored as rows, and saving a new one first
 * deletes that user's expired ones. Methods that take a ClientId also filter by it, so rows of
 * another client are not matched.
 */
using AutoMapper;
using ClientModel.ClientUserSection;
using ClientModel.ClientUserSection.ViewModels;
using Core.Enum.Table;
using Core.Helper;
using Core.Security;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.ClientUserSection;
using Mongo;
using MongoDB.Driver;

namespace ClientService.ClientUserSection
{
    public class ClientUserService : BaseService, IClientUserService
    {
        public ClientUserService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }

        public async Task<IsValidUserModel> IsValidUser(string username, string password)
        {
            // Only an active user with this exact username is found, and it is read untracked
            // because it is only mapped, never changed.
            var user = await db.ClientUsers.AsNoTracking().FirstOrDefaultAsync(s => s.UserName == username && s.IsActive);
            // An unknown user and a wrong password both give the default model with IsValidUser
            // false, so the caller cannot tell the two apart.
            if (user == null || !IdentityHelper.VerifyHashedPassword(user.PasswordHash, password))
                return new IsValidUserModel();

            return new IsValidUserModel { IsValidUser = true, UserId = user.Id, ClientId = user.ClientId, User = Mapper.Map<ClientUserViewModel>(user) };
        }

        public async Task<int> SaveRefreshToken(ClientUserRefreshToken refresh)
        {
            // Deletes this user's tokens already past ExpiresUtc before adding the new one; both
            // changes go to the database in the single SaveChangesAsync below, whose count
            // includes the removed rows.
            db.ClientUserRefreshTokens.RemoveRange(db.ClientUserRefreshTokens.Where(s => s.ClientUserId == refresh.ClientUserId && s.ExpiresUtc < DateTime.UtcNow));
            await db.ClientUserRefreshTokens.AddAsync(refresh);
            return await db.SaveChangesAsync();
        }

        public async Task<ClientUserRefreshToken?> GetRefreshToken(string token)
        {
            // Gives null for an unknown token or for one whose ExpiresUtc is not later than now.
            return await db.ClientUserRefreshTokens.AsNoTracking().FirstOrDefaultAsync(s => s.Token == token && s.ExpiresUtc > DateTime.UtcNow);
        }

        public async Task<int> RemoveRefreshToken(string token)
        {
            // Removes every row with this token; the result is 0 when none matched.
            db.ClientUserRefreshTokens.RemoveRange(db.ClientUserRefreshTokens.Where(s => s.Token == token));
            return await db.SaveChangesAsync();
        }

        public async Task<int> ChangePassword(ChangePassword model, int ClientId, string userId)
        {
            // The user is read tracked so that SaveChangesAsync below writes the new hash.
            var user = await db.ClientUsers.FirstOrDefaultAsync(s => s.Id == userId && s.ClientId == ClientId);
            // Returns 0, as if nothing were saved, when the user is not found for this client, the
            // new password is empty, or the old password does not verify.
            if (user == null || string.IsNullOrEmpty(model.NewPassword) || !IdentityHelper.VerifyHashedPassword(user.PasswordHash, model.OldPassword))
                return 0;

            user.PasswordHash = IdentityHelper.HashPassword(model.NewPassword);
            return await db.SaveChangesAsync();
        }

        public async Task<bool> CheckPermission(string id, int ClientId, PartTypeEnum partType, PermissionTypeEnum permissionType)
        {
            // True only when the user holds this exact part and permission pair and is also an
            // active user of the given client; both checks run in one query.
            return await db.ClientUserPermissions.AnyAsync(s => s.ClientUserId == id && s.PartTypeId == partType && s.PermissionTypeId == permissionType
                && db.ClientUsers.Any(u => u.Id == id && u.ClientId == ClientId && u.IsActive));
        }

        public async Task<object> GetAllPermissions(string id)
        {
            return await db.ClientUserPermissions.AsNoTracking().Where(s => s.ClientUserId == id).Select(s => new { s.PartTypeId, s.PermissionTypeId }).ToListAsync();
        }

        public async Task<List<ClientUserClientModuleViewModel>> GetMenu(int ClientId, string userId)
        {
            // Gets the modules assigned to the user that are not marked deleted, keeps only this
            // client's modules, and sorts them by Order.
            var modules = await db.ClientUserClientModules.AsNoTracking().Where(s => s.ClientUserId == userId && !s.IsDeleted && s.ClientModule.ClientId == ClientId)
                .Select(s => s.ClientModule).OrderBy(s => s.Order).ToListAsync();
            return Mapper.Map<List<ClientUserClientModuleViewModel>>(modules);
        }

        public async Task<UpdateUserPhotoModel?> UpdateClientUserPhoto(string fileName, string azurePath, int ClientId, string userId)
        {
            var user = await db.ClientUsers.FirstOrDefaultAsync(s => s.Id == userId && s.ClientId == ClientId);
            if (user == null)
                return null;

            user.Photo = fileName;
            await db.SaveChangesAsync();
            // Joins the path and the file name with exactly one slash: "base/" or "base" with
            // "a.png" both give "base/a.png".
            return new UpdateUserPhotoModel { Photo = fileName, PhotoUrl = azurePath.TrimEnd('/') + "/" + fileName };
        }
    }
}
