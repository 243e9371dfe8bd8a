/*
 * Exports sales bills, returned sales bills and purchase invoices as PDFs through Export, each
 * under a fixed English title. The header types define the report parameters by their property
 * names, and the detail row types define the data fields. Each method returns the written file's
 * path, which comes from BaseService.GetReportPath.
 */
using ClientModel.StockTransactionSection.Invoice;
using ClientPdfReports.StockTransactionSection;
using ClientPdfReports.StockTransactionSection.Sales;

namespace ClientPdfReports
{
    public static partial class ReportPdfExporter
    {
        public static string ExportSalesBill(SalesBillReportHeader header, List<SalesBillDetailsReportModel> rows, int clientId, string clientUserId, string folder) =>
            Export("Sales Bill", header, rows, clientId, clientUserId, folder);

        public static string ExportReturnedSalesBill(ReturnedSalesBillReportHeader header, List<ReturnedSalesBillDetailsReportModel> rows, int clientId, string clientUserId, string folder) =>
            Export("Returned Sales Bill", header, rows, clientId, clientUserId, folder);

        /// <summary>
        /// The purchase invoice rows use PurchaseInvoiceItemReportModel from the client model's
        /// Invoice namespace rather than a type declared alongside its header.
        /// </summary>
        public static string ExportPurchaseInvoice(PurchaseInvoiceReportHeader header, List<PurchaseInvoiceItemReportModel> rows, int clientId, string clientUserId, string folder) =>
            Export("Purchase Invoice", header, rows, clientId, clientUserId, folder);
    }
}

namespace ClientPdfReports.StockTransactionSection.Sales
{
    /// <summary>
    /// Export creates one parameter for each public property, using the property's name. Renaming
    /// or removing a property therefore renames or removes that parameter.
    /// </summary>
    public class SalesBillReportHeader
    {
        public string SalesBillCode { get; set; } = "";
        public string CustomerName { get; set; } = "";
        public string CustomerCode { get; set; } = "";
        public string? CustomerPhone { get; set; }
        public string SellerName { get; set; } = "";
        /// <summary>
        /// ReleaseDate is passed as a DateTime value, whereas the customer and supplier balance
        /// headers pass the date as an already formatted string.
        /// </summary>
        public DateTime ReleaseDate { get; set; }
        public float ItemsCount { get; set; }
        /// <summary>
        /// These totals are stored exactly as set. Nothing in this file derives GrandTotal or Total
        /// from the other amounts.
        /// </summary>
        public float TotalBeforeDiscount { get; set; }
        public float TotalAfterDiscount { get; set; }
        public float ShipmentPrice { get; set; }
        public float AdditionalExpenses { get; set; }
        public float GrandTotal { get; set; }
        public float Total { get; set; }
        public string MoneyWord { get; set; } = "";
    }

    public class SalesBillDetailsReportModel
    {
        public int ProductCode { get; set; }
        public string ProductName { get; set; } = "";
        public string ProductUnit { get; set; } = "";
        public string? BarCode { get; set; }
        public string? Color { get; set; }
        public float Count { get; set; }
        public float ItemPrice { get; set; }
        public float ItemDiscount { get; set; }
        /// <summary>
        /// Total is carried per line as given, not computed from Count, ItemPrice and ItemDiscount.
        /// </summary>
        public float Total { get; set; }
    }
}

namespace ClientPdfReports.StockTransactionSection
{
    public class ReturnedSalesBillReportHeader
    {
        /// <summary>
        /// The returned bill's own code and its sales bill's code are both strings here.
        /// </summary>
        public string Code { get; set; } = "";
        public string SalesBillCode { get; set; } = "";
        public string CustomerName { get; set; } = "";
        public string CustomerCode { get; set; } = "";
        public DateTime ReleaseDate { get; set; }
        public float Total { get; set; }
        public string MoneyWord { get; set; } = "";
        public float ItemsCount { get; set; }
    }

    public class ReturnedSalesBillDetailsReportModel
    {
        /// <summary>
        /// Product fields are nullable, so a line can reach the report with an empty name or unit.
        /// </summary>
        public string? ProductName { get; set; }
        public string? ProductUnit { get; set; }
        public string? BarCode { get; set; }
        public float Count { get; set; }
        public float ItemPrice { get; set; }
        public float Total { get; set; }
    }

    public class PurchaseInvoiceReportHeader
    {
        public string InvoiceCode { get; set; } = "";
        public string SupplierName { get; set; } = "";
        public string SupplierCode { get; set; } = "";
        public string? SupplierMobile { get; set; }
        public DateTime ReleaseDate { get; set; }
        /// <summary>
        /// Unlike the sales headers, the purchase invoice header carries the client name and no
        /// totals.
        /// </summary>
        public string ClientName { get; set; } = "";
    }
}
