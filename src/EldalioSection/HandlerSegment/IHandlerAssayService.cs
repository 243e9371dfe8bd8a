/*
 * Declares handler assay handling: the base CRUD plus a search over HandlerAssaySearchModel and a
 * string-returning report export for one assay id.
 */
using ClientModel.EldalioSection.HandlerSegment.Assay;
using Core.Model;
using Model.EldalioSection.HandlerSegment.Assay;
using System.Threading.Tasks;

namespace ClientService.EldalioSection.HandlerSegment;

public interface IHandlerAssayService : IBaseBusinessService<HandlerAssay, HandlerAssayViewModel>
{
    Task<SearchResponseViewModel> Search(HandlerAssaySearchModel model, int clientId, string clientUserId);
    Task<string> ExportReport(int id, int clientId, string clientUserId);
}
