/*
 * Declares Securit unit handling: the base CRUD plus an image update by unit id that takes both
 * azurePath and path and returns a nullable bool.
 */
using ClientModel.EldalioSection.SecuritSegment.SecuritSettings;
using Model.EldalioSection.SecuritSegment.SecuritSettings;
using System.Threading.Tasks;

namespace ClientService.EldalioSection.SecuritSegment.SecuritSettings;

public interface ISecuritUnitService : IBaseBusinessService<SecuritUnit, SecuritUnitViewModel>
{
    Task<bool?> UpdateSecuritUnitImage(int id, string azurePath, string path, int clientId, string clientUserId);
}
