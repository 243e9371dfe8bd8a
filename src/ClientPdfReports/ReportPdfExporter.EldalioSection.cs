/*
 * Exports UPVC assay and cutting sheets through Export. The assay title comes from the header's
 * DocumentTitle and falls back to a fixed Arabic title when that is null. A null clientUserId is
 * replaced with an empty string, because Export takes a non-nullable string. The cutting sheet
 * always uses a fixed title.
 */
using ClientModel.EldalioSection.UPVCSegment.Assay;
using ClientModel.EldalioSection.UPVCSegment.Assay.Cutting;
using ClientPdfReports.EldalioSection;

namespace ClientPdfReports
{
    public static partial class ReportPdfExporter
    {
        /// <summary>
        /// The ?? operators cover only null: a DocumentTitle that is set is used as the report's
        /// display name, and a non-null clientUserId is passed through unchanged.
        /// </summary>
        public static string ExportUpvcAssay(UpvcAssayReportHeader header, List<UPVCAssayItemReportModel> rows, int clientId, string? clientUserId, string folder) =>
            Export(header.DocumentTitle ?? "مقايسة", header, rows, clientId, clientUserId ?? "", folder);

        public static string ExportUpvcCutting(UpvcCuttingReportHeader header, List<UpvcCuttingLine> rows, int clientId, string clientUserId, string folder) =>
            Export("تخصيمات UPVC", header, rows, clientId, clientUserId, folder);
    }
}

namespace ClientPdfReports.EldalioSection
{
    public class UpvcAssayReportHeader
    {
        public string AssayCode { get; set; } = "";
        public string CustomerName { get; set; } = "";
        public string SellerName { get; set; } = "";
        public string CustomerAddress { get; set; } = "";
        public string PriceListNotes { get; set; } = "";
        public string CustomerCode { get; set; } = "";
        public string CustomerPhone { get; set; } = "";
        /// <summary>
        /// Total and Subtotal are decimals, while the meter totals below are already formatted
        /// strings.
        /// </summary>
        public decimal Total { get; set; }
        public decimal Subtotal { get; set; }
        public string MoneyWord { get; set; } = "";
        public string MeterTotal { get; set; } = "";
        public string MeterMoney { get; set; } = "";
        public string ReleaseDate { get; set; } = "";
        /// <summary>
        /// Every header property becomes a parameter, including these nullable ones, so a null
        /// label is added as a parameter whose value is null.
        /// </summary>
        public string? DocumentTitle { get; set; }
        public string? MeterTotalLabel { get; set; }
        public string? MeterMoneyLabel { get; set; }
    }

    // The cutting sheet's header: the assay, its sector and each unit's system and warning.
    public class UpvcCuttingReportHeader
    {
        public string AssayCode { get; set; } = "";
        public string CustomerName { get; set; } = "";
        public string SectorLabel { get; set; } = "";
        /// <summary>
        /// Units is a single string that holds all units' details for the sheet.
        /// </summary>
        public string Units { get; set; } = "";
    }
}
