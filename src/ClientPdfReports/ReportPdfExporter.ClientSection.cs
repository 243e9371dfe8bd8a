/*
 * Exports the locker money summary through the shared Export with an Arabic title. The header's
 * properties become report parameters and each LockerSummaryRow becomes a data row.
 */
using ClientPdfReports.ClientSection;

namespace ClientPdfReports
{
    public static partial class ReportPdfExporter
    {
        public static string ExportClientMoneyTransactionSummary(LockerSummaryReportHeader header, List<LockerSummaryRow> rows, int clientId, string clientUserId, string folder)
        {
            // The header's two properties become the ClientName and ReportDate parameters, and
            // rows becomes the report's DataSource.
            return Export("ملخص حركة الخزائن", header, rows, clientId, clientUserId, folder);
        }
    }
}

namespace ClientPdfReports.ClientSection
{
    public class LockerSummaryReportHeader
    {
        public string ClientName { get; set; } = "";
        public string ReportDate { get; set; } = "";
    }

    public class LockerSummaryRow
    {
        public int Code { get; set; }
        public string ClientLocker { get; set; } = "";
        public float In { get; set; }
        public float Out { get; set; }
        /// <summary>
        /// Balance is computed on each read rather than stored. For example, In 500 and Out 120
        /// give 380, and an Out larger than In gives a negative balance.
        /// </summary>
        public float Balance => In - Out;
    }
}
