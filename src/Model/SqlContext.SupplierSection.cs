/*
 * Supplier sets on SqlContext: suppliers, their companies, money transactions and bank checks.
 */
using Microsoft.EntityFrameworkCore;
using Model.SupplierSection;

namespace Model
{
    public partial class SqlContext
    {
        public DbSet<Supplier> Suppliers { get; set; }
        public DbSet<SupplierCompany> SupplierCompanies { get; set; }
        public DbSet<SupplierMoneyTransaction> SupplierMoneyTransactions { get; set; }
        public DbSet<SupplierBankCheck> SupplierBankChecks { get; set; }
    }
}
