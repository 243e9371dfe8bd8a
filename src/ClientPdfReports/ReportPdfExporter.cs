using System.Collections;
using ClientService;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace ClientPdfReports
{
    // The project's report exports: each section's Export* method (ReportPdfExporter.<Section>.cs)
    // hands its header and rows to Export, which lays them out as a report and writes it under
    // BaseService.GetReportPath. The path of the written file is returned.
    public static partial class ReportPdfExporter
    {
        static string Export(string title, object header, IEnumerable rows, int clientId, string clientUserId, string folder, bool excel = false, string lang = "ar")
        {
            var report = new XtraReport { Name = folder, DisplayName = title, DataSource = rows };
            foreach (var property in header.GetType().GetProperties())
                report.Parameters.Add(new Parameter { Name = property.Name, Value = property.GetValue(header) });

            string path = BaseService.GetReportPath(clientId, clientUserId, folder, excel ? "xlsx" : "pdf");
            if (excel)
            {
                BaseService.Excel(report, lang);
                report.ExportToXlsx(path);
            }
            else
            {
                BaseService.Pdf(report);
                report.ExportToPdf(path);
            }
            return path;
        }
    }
}
