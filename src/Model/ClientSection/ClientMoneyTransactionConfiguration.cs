/*
 * Configures the keys of a locker movement's links for EF Core. The related movement is a
 * many-to-one self reference, so several rows may point at the same one. Each document link is
 * one-to-one, with the foreign key on the document's side, so the movement table holds no key for
 * those links.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Model.CustomerSection;
using Model.ExpenseSection;
using Model.SupplierSection;

namespace Model.ClientSection
{
    public class ClientMoneyTransactionConfiguration : IEntityTypeConfiguration<ClientMoneyTransaction>
    {
        public void Configure(EntityTypeBuilder<ClientMoneyTransaction> builder)
        {
            builder.HasOne(s => s.RelatedClientMoneyTransaction).WithMany().HasForeignKey(s => s.RelatedClientMoneyTransactionId);
            // CustomerMoneyTransaction carries two keys here, one for cash and one for visa, so
            // one customer payment can be linked to two movements.
            builder.HasOne(s => s.CashCustomerMoneyTransaction).WithOne().HasForeignKey<CustomerMoneyTransaction>(s => s.CashClientMoneyTransactionId);
            builder.HasOne(s => s.VisaCustomerMoneyTransaction).WithOne().HasForeignKey<CustomerMoneyTransaction>(s => s.VisaClientMoneyTransactionId);
            builder.HasOne(s => s.SupplierMoneyTransaction).WithOne().HasForeignKey<SupplierMoneyTransaction>(s => s.ClientMoneyTransactionId);
            builder.HasOne(s => s.Expense).WithOne().HasForeignKey<Expense>(s => s.ClientMoneyTransactionId);
            // Only the bank check links name an inverse navigation on CustomerBankCheck; the other
            // links use WithOne() without one.
            builder.HasOne(s => s.CustomerBankCheck).WithOne(s => s.ClientMoneyTransaction).HasForeignKey<CustomerBankCheck>(s => s.ClientMoneyTransactionId);
            builder.HasOne(s => s.CollectionCustomerBankCheck).WithOne(s => s.CollectionClientMoneyTransaction).HasForeignKey<CustomerBankCheck>(s => s.CollectionClientMoneyTransactionId);
        }
    }
}
