/*
 * Declares RS assay handling: the base CRUD, search, a string-returning report export, and parsing
 * of an uploaded form image into an RSAssayFormParseResult.
 */
using ClientModel.EldalioSection.RSSegment.Assay;
using Core.Model;
using Microsoft.AspNetCore.Http;
using Model.EldalioSection.RSSegment.Assay;
using System.IO;
using System.Threading.Tasks;

namespace ClientService.EldalioSection.RSSegment;

public interface IRSAssayService : IBaseBusinessService<RSAssay, RSAssayViewModel>
{
    Task<SearchResponseViewModel> Search(RSAssaySearchModel model, int clientId, string clientUserId);
    Task<string> ExportReport(int id, int clientId, string clientUserId);
    /// <summary>
    /// Receives the image as a raw Stream together with its file name and content type.
    /// </summary>
    Task<RSAssayFormParseResult> ParseFormImage(Stream imageStream, string fileName, string contentType, int clientId, string clientUserId);
}
