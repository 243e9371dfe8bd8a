/*
 * A movement of money with a supplier, split into In and Out amounts, with a date, a branch and an
 * optional locker. It can be tied to a purchase invoice, a returned purchase invoice or a client
 * money transaction, each by an optional id. Its configuration makes the link to a customer's
 * cheque one-to-one.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Model.CustomerSection;
using Model.StockTransactionSection.Invoice;

namespace Model.SupplierSection
{
    public class SupplierMoneyTransaction : BaseClientEntity
    {
        public int SupplierMoneyTransactionId { get; set; }
        public int SupplierId { get; set; }
        public Supplier Supplier { get; set; } = null!;
        public float In { get; set; }
        public float Out { get; set; }
        public int? ClientLockerId { get; set; }
        public string? Notes { get; set; }
        public DateTime TransactionDate { get; set; }
        public int ClientBranchId { get; set; }
        public int? ClientMoneyTransactionId { get; set; }
        public int? PurchaseInvoiceId { get; set; }
        public PurchaseInvoice? PurchaseInvoice { get; set; }
        public int? ReturnedPurchaseInvoiceId { get; set; }
        public ReturnedPurchaseInvoice? ReturnedPurchaseInvoice { get; set; }
        public CustomerBankCheck? CustomerBankCheck { get; set; }
    }

    // A customer's cheque handed to a supplier points at the supplier payment it made.
    public class SupplierMoneyTransactionConfiguration : IEntityTypeConfiguration<SupplierMoneyTransaction>
    {
        public void Configure(EntityTypeBuilder<SupplierMoneyTransaction> builder)
        {
            // The foreign key sits on CustomerBankCheck, so this table gets no column for the
            // link; WithOne() with no argument configures no navigation from the check back to
            // this transaction.
            builder.HasOne(s => s.CustomerBankCheck).WithOne().HasForeignKey<CustomerBankCheck>(s => s.SupplierMoneyTransactionId);
        }
    }
}
