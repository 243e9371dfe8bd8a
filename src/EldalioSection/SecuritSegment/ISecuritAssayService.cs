/*
 * Declares Securit assay handling: the base CRUD plus a search over SecuritAssaySearchModel and a
 * string-returning report export for one assay id.
 */
using ClientModel.EldalioSection.SecuritSegment.Assay;
using Core.Model;
using Model.EldalioSection.SecuritSegment.Assay;
using System.Threading.Tasks;

namespace ClientService.EldalioSection.SecuritSegment;

public interface ISecuritAssayService : IBaseBusinessService<SecuritAssay, SecuritAssayViewModel>
{
    Task<SearchResponseViewModel> Search(SecuritAssaySearchModel model, int clientId, string clientUserId);
    Task<string> ExportReport(int id, int clientId, string clientUserId);
}
