/*
 * Builds and exports the supplier balance report in three steps: a header from the totals, 1-based
 * rows from SuppliersStatistics, and then Export under a fixed title. CreateSupplierBalanceHeader
 * takes credit before debit, the reverse of CreateCustomerBalanceHeader, so positional arguments
 * must follow each method's own order.
 */
using ClientPdfReports.SupplierSection;
using Mongo.Precalculated;

namespace ClientPdfReports
{
    public static partial class ReportPdfExporter
    {
        /// <summary>
        /// The parameter is named currentDateTime but is stored in ReportDate exactly as passed.
        /// </summary>
        public static SupplierBalanceReportHeader CreateSupplierBalanceHeader(string clientName, string currentDateTime, float totalCredit, string totalCreditByWords, float totalDebit, string totalDebitByWords) =>
            new() { ClientName = clientName, ReportDate = currentDateTime, TotalCredit = totalCredit, TotalCreditByWords = totalCreditByWords, TotalDebit = totalDebit, TotalDebitByWords = totalDebitByWords };

        /// <summary>
        /// Rows are numbered from 1 in input order; for example, the first supplier gets i = 1.
        /// Each field is copied straight from the statistics entry.
        /// </summary>
        public static List<SupplierBalanceReportRow> MapSupplierRows(List<SuppliersStatistics> suppliers) =>
            suppliers.Select((s, i) => new SupplierBalanceReportRow { i = i + 1, Code = s.Code, Name = s.Name, CompanyName = s.CompanyName, Mobile = s.Mobile, Balance = s.Balance, BalanceByWords = s.BalanceByWords }).ToList();

        public static string ExportSupplierBalance(SupplierBalanceReportHeader header, List<SupplierBalanceReportRow> rows, int clientId, string clientUserId, string folder) =>
            Export("Supplier Balance", header, rows, clientId, clientUserId, folder);
    }
}

namespace ClientPdfReports.SupplierSection
{
    public class SupplierBalanceReportHeader
    {
        public string ClientName { get; set; } = "";
        public string ReportDate { get; set; } = "";
        public float TotalCredit { get; set; }
        public string TotalCreditByWords { get; set; } = "";
        public float TotalDebit { get; set; }
        public string TotalDebitByWords { get; set; } = "";
    }

    public class SupplierBalanceReportRow
    {
        /// <summary>
        /// Holds the 1-based row number set by MapSupplierRows.
        /// </summary>
        public int i { get; set; }
        public int Code { get; set; }
        public string Name { get; set; } = "";
        public string? CompanyName { get; set; }
        public string? Mobile { get; set; }
        public float Balance { get; set; }
        public string? BalanceByWords { get; set; }
    }
}
