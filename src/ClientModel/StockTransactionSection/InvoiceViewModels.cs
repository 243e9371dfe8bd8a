/*
 * View models for purchase invoices and their returns: the invoice with its item lines, a search
 * model, a report row, and a return that points at an invoice and its item lines.
 * StockTransactionProfile maps the invoice and return types both ways. A return line holds the id
 * of the purchase invoice item it returns rather than its own product and unit.
 */
using Core.Interface;

namespace ClientModel.StockTransactionSection.Invoice
{
    public class PurchaseInvoiceViewModel : ICodeInterface
    {
        public int? PurchaseInvoiceId { get; set; }
        public int? Code { get; set; }
        public int ClientStockId { get; set; }
        public int ClientBranchId { get; set; }
        public int SupplierId { get; set; }
        public DateTime ReleaseDate { get; set; }
        public DateTime? DueDate { get; set; }
        public string? Notes { get; set; }
        public float Total { get; set; }
        public float Discount { get; set; }
        /// <summary>
        /// Starts as an empty list, so an invoice without lines still has a non-null item list.
        /// </summary>
        public List<PurchaseInvoiceItemViewModel> PurchaseInvoiceItem { get; set; } = new();
        public List<int>? PurchaseInvoiceItem_Delete { get; set; }
    }

    public class PurchaseInvoiceItemViewModel
    {
        public int? PurchaseInvoiceItemId { get; set; }
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        public float Count { get; set; }
        public float ItemPrice { get; set; }
        public float ItemDiscount { get; set; }
        /// <summary>
        /// Non-nullable float, so it reads 0 when not set, unlike the nullable
        /// ItemDiscountPercentage on moving-furniture items.
        /// </summary>
        public float ItemDiscountPercentage { get; set; }
        public bool IsPercentage { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string? Notes { get; set; }
    }

    public class PurchaseInvoiceSearchModel
    {
        public List<int>? ClientStockList { get; set; }
        public int? SupplierId { get; set; }
        public int? Code { get; set; }
        public string? Notes { get; set; }
        public DateTime? ReleaseDateFrom { get; set; }
        public DateTime? ReleaseDateTo { get; set; }
        public int Skip { get; set; }
        /// <summary>
        /// Take has no default here, so it starts at 0, unlike the search models that default to
        /// 20.
        /// </summary>
        public int Take { get; set; }
    }

    // One row of the purchase invoice report.
    public class PurchaseInvoiceItemReportModel
    {
        public string? ProductName { get; set; }
        public string? ProductUnit { get; set; }
        public string? BarCode { get; set; }
        public float Count { get; set; }
        public float ItemPrice { get; set; }
        public float ItemDiscount { get; set; }
        /// <summary>
        /// A figure carried per report row; the model itself does not derive it from Count,
        /// ItemPrice and ItemDiscount.
        /// </summary>
        public float Total { get; set; }
    }

    public class ReturnedPurchaseInvoiceViewModel : ICodeInterface
    {
        public int? ReturnedPurchaseInvoiceId { get; set; }
        public int? Code { get; set; }
        public int PurchaseInvoiceId { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string? Notes { get; set; }
        public float Total { get; set; }
        public List<ReturnedPurchaseInvoiceItemViewModel> ReturnedPurchaseInvoiceItem { get; set; } = new();
        public List<int>? ReturnedPurchaseInvoiceItem_Delete { get; set; }
    }

    public class ReturnedPurchaseInvoiceItemViewModel
    {
        public int? ReturnedPurchaseInvoiceItemId { get; set; }
        /// <summary>
        /// Points at the original invoice line, so each return line stays tied to one
        /// PurchaseInvoiceItem.
        /// </summary>
        public int PurchaseInvoiceItemId { get; set; }
        public float Count { get; set; }
        public float ItemPrice { get; set; }
        public string? Notes { get; set; }
    }

    public class ReturnedPurchaseInvoiceSearchModel
    {
        public int? SupplierId { get; set; }
        public int? Code { get; set; }
        public string? Notes { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public int Skip { get; set; }
        /// <summary>
        /// Same paging as PurchaseInvoiceSearchModel, with Take also starting at 0.
        /// </summary>
        public int Take { get; set; }
    }
}
