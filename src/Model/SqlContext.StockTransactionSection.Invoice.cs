/*
 * Purchase invoice sets on SqlContext: invoices with their items, and returned purchase invoices
 * with theirs.
 */
using Microsoft.EntityFrameworkCore;
using Model.StockTransactionSection.Invoice;

namespace Model
{
    public partial class SqlContext
    {
        public DbSet<PurchaseInvoice> PurchaseInvoices { get; set; }
        public DbSet<PurchaseInvoiceItem> PurchaseInvoiceItems { get; set; }
        public DbSet<ReturnedPurchaseInvoice> ReturnedPurchaseInvoices { get; set; }
        public DbSet<ReturnedPurchaseInvoiceItem> ReturnedPurchaseInvoiceItems { get; set; }
    }
}
