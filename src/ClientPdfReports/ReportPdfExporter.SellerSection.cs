/*
 * Exports the sellers' commission report as an Excel workbook. The trailing true makes Export
 * write an .xlsx file through BaseService.Excel instead of a PDF.
 */
using ClientPdfReports.SellerSection;

namespace ClientPdfReports
{
    public static partial class ReportPdfExporter
    {
        public static string ExportSellingCommissionExcel(SellingCommissionReportHeader header, List<SellingCommissionRow> rows, int clientId, string clientUserId, string folder)
        {
            return Export("عمولات البائعين", header, rows, clientId, clientUserId, folder, true);
        }
    }
}
