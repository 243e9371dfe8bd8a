/*
 * Header and row shapes of a seller commission report; handed to ReportPdfExporter.Export, each
 * header property would become a report parameter of its own name.
 */
namespace ClientPdfReports.SellerSection
{
    public class SellingCommissionReportHeader
    {
        public string ClientName { get; set; } = "";
        public string ReportDate { get; set; } = "";
        public string? DateFrom { get; set; }
        public string? DateTo { get; set; }
    }

    public class SellingCommissionRow
    {
        public int SellerCode { get; set; }
        public string SellerName { get; set; } = "";
        public double TotalSales { get; set; }
        public double TotalCommission { get; set; }
    }
}
