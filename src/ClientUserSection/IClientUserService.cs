/*
 * Declares user account operations. These cover credential validation and storing, reading and
 * removing refresh tokens by their token string. They also cover password change, permission
 * checks and listing, menu building per client and user, and photo update.
 */
using ClientModel.ClientUserSection;
using Core.Enum.Table;
using Core.Security;
using Model.ClientUserSection;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ClientService.ClientUserSection;

public interface IClientUserService : IBaseService
{
    Task<IsValidUserModel> IsValidUser(string username, string password);
    Task<int> SaveRefreshToken(ClientUserRefreshToken refresh);
    Task<ClientUserRefreshToken> GetRefreshToken(string token);
    Task<int> RemoveRefreshToken(string token);        
    Task<int> ChangePassword(ChangePassword model, int ClientId, string userId);
    /// <summary>
    /// Checks one permission for the user id within a client, combining a PartTypeEnum with a
    /// PermissionTypeEnum into a bool.
    /// </summary>
    Task<bool> CheckPermission(string id, int ClientId, PartTypeEnum partType, PermissionTypeEnum permissionType);
    Task<object> GetAllPermissions(string id);
    Task<List<ClientUserClientModuleViewModel>> GetMenu(int ClientId, string userId);

    Task<UpdateUserPhotoModel> UpdateClientUserPhoto(string fileName, string azurePath, int ClientId, string userId);
}
