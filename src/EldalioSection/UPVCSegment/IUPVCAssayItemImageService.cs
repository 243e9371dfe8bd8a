/*
 * Declares setting and removing the image of one UPVC assay item by its id. Setting returns a bool
 * and removal returns a string.
 */
using System.Threading.Tasks;

namespace ClientService.EldalioSection.UPVCSegment;

public interface IUPVCAssayItemImageService
{
    Task<bool> UpdateAssayItemImage(string path, string azurePath, int assayItemId, int clientId, string clientUserId);
    Task<string> DeleteAssayItemImage(int assayItemId, int clientId, string clientUserId);
}
