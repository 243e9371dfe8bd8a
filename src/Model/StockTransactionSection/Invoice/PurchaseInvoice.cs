/*
 * Maps a purchase from a supplier, and the returns made against it, as EF Core entities. A
 * PurchaseInvoice owns its items and its returned invoices. Each returned invoice lists
 * ReturnedPurchaseInvoiceItem rows, and each row points back at the PurchaseInvoiceItem it
 * returns, so a return reaches the product and unit only through that item. Every class inherits
 * ClientId, Code and the created and modified columns from BaseClientEntity. Of these classes,
 * only PurchaseInvoiceItem exposes product, unit, count, expiry and notes through
 * IStockItemInterface.
 */
using Core.Interface;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Model.ClientSection;
using Model.ProductSection;
using Model.SupplierSection;

namespace Model.StockTransactionSection.Invoice
{
    public class PurchaseInvoice : BaseClientEntity
    {
        public int PurchaseInvoiceId { get; set; }
        /// <summary>
        /// There is no ClientId declared here: by EF's naming convention, this navigation pairs
        /// with the ClientId inherited from BaseClientEntity.
        /// </summary>
        public Client? Client { get; set; }
        public int ClientStockId { get; set; }
        public ClientStock? ClientStock { get; set; }
        public int ClientBranchId { get; set; }
        public int SupplierId { get; set; }
        public Supplier? Supplier { get; set; }
        public string? Notes { get; set; }
        public DateTime ReleaseDate { get; set; }
        public DateTime? DueDate { get; set; }
        public float Total { get; set; }
        public float Discount { get; set; }
        /// <summary>
        /// Both collections start empty, so items and returns can be added to a new invoice without
        /// a null check.
        /// </summary>
        public ICollection<PurchaseInvoiceItem> PurchaseInvoiceItem { get; set; } = new List<PurchaseInvoiceItem>();
        public ICollection<ReturnedPurchaseInvoice> ReturnedPurchaseInvoice { get; set; } = new List<ReturnedPurchaseInvoice>();
    }

    public class PurchaseInvoiceItem : BaseClientEntity, IStockItemInterface
    {
        public int PurchaseInvoiceItemId { get; set; }
        public int PurchaseInvoiceId { get; set; }
        public PurchaseInvoice? PurchaseInvoice { get; set; }
        public int ProductId { get; set; }
        public Product? Product { get; set; }
        public int ProductUnitId { get; set; }
        public ProductUnit? ProductUnit { get; set; }
        public float Count { get; set; }
        public float ItemPrice { get; set; }
        public float ItemDiscount { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string? Notes { get; set; }
        public ICollection<ReturnedPurchaseInvoiceItem> ReturnedPurchaseInvoiceItem { get; set; } = new List<ReturnedPurchaseInvoiceItem>();
    }

    public class ReturnedPurchaseInvoice : BaseClientEntity
    {
        public int ReturnedPurchaseInvoiceId { get; set; }
        public int PurchaseInvoiceId { get; set; }
        public PurchaseInvoice? PurchaseInvoice { get; set; }
        public DateTime ReleaseDate { get; set; }
        public float Total { get; set; }
        public string? Notes { get; set; }
        public ICollection<ReturnedPurchaseInvoiceItem> ReturnedPurchaseInvoiceItem { get; set; } = new List<ReturnedPurchaseInvoiceItem>();
    }

    public class ReturnedPurchaseInvoiceItem : BaseClientEntity
    {
        public int ReturnedPurchaseInvoiceItemId { get; set; }
        public int ReturnedPurchaseInvoiceId { get; set; }
        public ReturnedPurchaseInvoice? ReturnedPurchaseInvoice { get; set; }
        /// <summary>
        /// This is the bought item this row returns; the product and unit are read from there,
        /// because this row has neither.
        /// </summary>
        public int PurchaseInvoiceItemId { get; set; }
        public PurchaseInvoiceItem? PurchaseInvoiceItem { get; set; }
        public float Count { get; set; }
        public float ItemPrice { get; set; }
        public string? Notes { get; set; }
    }

    // A returned item is also reached from the purchase invoice through the item it returns; the database cascades
    // that way only (a second cascade path is refused), and its returned invoice deletes it through the context.
    public class ReturnedPurchaseInvoiceItemConfiguration : IEntityTypeConfiguration<ReturnedPurchaseInvoiceItem>
    {
        /// <summary>
        /// ClientCascade leaves the database foreign key without a cascade, so a returned invoice's
        /// items must be loaded into the context when it is deleted, or the database refuses the
        /// delete.
        /// </summary>
        public void Configure(EntityTypeBuilder<ReturnedPurchaseInvoiceItem> builder)
        {
            builder.HasOne(s => s.ReturnedPurchaseInvoice).WithMany(s => s.ReturnedPurchaseInvoiceItem).OnDelete(DeleteBehavior.ClientCascade);
        }
    }
}
