using Core.Interface;
using Model.ProductSection;

namespace Model.StockTransactionSection.Invoice
{
    public class PurchaseInvoice : BaseClientEntity
    {
        public int PurchaseInvoiceId { get; set; }
        public int ClientStockId { get; set; }
        public string? Notes { get; set; }
        public DateTime ReleaseDate { get; set; }
        public ICollection<PurchaseInvoiceItem> PurchaseInvoiceItem { get; set; } = new List<PurchaseInvoiceItem>();
    }

    public class PurchaseInvoiceItem : BaseClientEntity, IStockItemInterface
    {
        public int PurchaseInvoiceItemId { get; set; }
        public int PurchaseInvoiceId { get; set; }
        public PurchaseInvoice? PurchaseInvoice { get; set; }
        public int ProductId { get; set; }
        public Product? Product { get; set; }
        public int ProductUnitId { get; set; }
        public float Count { get; set; }
        public float ItemPrice { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string? Notes { get; set; }
    }

    public class ReturnedPurchaseInvoice : BaseClientEntity
    {
        public int ReturnedPurchaseInvoiceId { get; set; }
        public int PurchaseInvoiceId { get; set; }
        public PurchaseInvoice? PurchaseInvoice { get; set; }
        public string? Notes { get; set; }
        public ICollection<ReturnedPurchaseInvoiceItem> ReturnedPurchaseInvoiceItem { get; set; } = new List<ReturnedPurchaseInvoiceItem>();
    }

    public class ReturnedPurchaseInvoiceItem : BaseClientEntity
    {
        public int ReturnedPurchaseInvoiceItemId { get; set; }
        public int ReturnedPurchaseInvoiceId { get; set; }
        public ReturnedPurchaseInvoice? ReturnedPurchaseInvoice { get; set; }
        public int PurchaseInvoiceItemId { get; set; }
        public PurchaseInvoiceItem? PurchaseInvoiceItem { get; set; }
        public float Count { get; set; }
        public string? Notes { get; set; }
    }
}
