/*
 * Declares UPVC assay handling. Beyond the base CRUD and search, it offers a report export and a
 * cutting report export and sends a PDF for an assay. It also fetches the latest costs for a
 * customer and parses an uploaded form image from a raw stream.
 */
using ClientModel.EldalioSection.UPVCSegment.Assay;
using Core.Model;
using Microsoft.AspNetCore.Http;
using Model.EldalioSection.UPVCSegment.Assay;
using System.IO;
using System.Threading.Tasks;

namespace ClientService.EldalioSection.UPVCSegment;

public interface IUPVCAssayService : IBaseBusinessService<UPVCAssay, UPVCAssayViewModel>
{
    Task<SearchResponseViewModel> Search(UPVCAssaySearchModel model, int clientId, string clientUserId);
    Task<string> ExportReport(int id, int clientId, string clientUserId);
    Task<string> ExportCuttingReport(int id, int clientId, string clientUserId);
    /// <summary>
    /// Takes a scheme and a host as separate strings alongside the assay id.
    /// </summary>
    Task<bool> SendPDFClient(int id, string scheme, string host, int clientId, string clientUserId);
    /// <summary>
    /// Keyed by customer id, not assay id, and returns an untyped object.
    /// </summary>
    Task<object> GetLatestCostsForCustomer(int customerId, int clientId, string clientUserId);
    Task<UPVCAssayFormParseResult> ParseFormImage(Stream imageStream, string fileName, string contentType, int clientId, string clientUserId);
}
