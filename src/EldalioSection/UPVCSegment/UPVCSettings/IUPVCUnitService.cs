/*
 * Declares UPVC unit handling: the base CRUD plus an image update that takes azurePath and path
 * and returns a nullable bool.
 */
using ClientModel.EldalioSection.UPVCSegment.UPVCSettings;
using Model.EldalioSection.UPVCSegment.UPVCSettings;
using System.Threading.Tasks;

namespace ClientService.EldalioSection.UPVCSegment.UPVCSettings;

public interface IUPVCUnitService : IBaseBusinessService<UPVCUnit, UPVCUnitViewModel>
{
    Task<bool?> UpdateUPVCUnitImage(int id, string azurePath, string path, int clientId, string clientUserId);
}
