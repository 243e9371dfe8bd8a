/*
 * Declares one string-returning report export per segment (handler, Securit, RS, UPVC), each keyed
 * by assay id, client and user.
 */
using System.Threading.Tasks;

namespace ClientService.EldalioSection;

public interface IEldalioAssayReportHelper
{
    Task<string> ExportHandlerReport(int id, int clientId, string clientUserId);
    Task<string> ExportSecuritReport(int id, int clientId, string clientUserId);
    Task<string> ExportRSReport(int id, int clientId, string clientUserId);
    Task<string> ExportUPVCReport(int id, int clientId, string clientUserId);
}
