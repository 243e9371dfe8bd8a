namespace Model.StockTransactionSection.Invoice
{
    public class PurchaseInvoice : BaseClientEntity
    {
        public int PurchaseInvoiceId { get; set; }
        public string? Notes { get; set; }
    }

    public class ReturnedPurchaseInvoice : BaseClientEntity
    {
        public int ReturnedPurchaseInvoiceId { get; set; }
        public string? Notes { get; set; }
    }
}
