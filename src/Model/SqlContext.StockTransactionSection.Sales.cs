/*
 * Sales sets on SqlContext: bills with their items and payments, and returned bills with their
 * items.
 */
using Microsoft.EntityFrameworkCore;
using Model.StockTransactionSection.Sales;

namespace Model
{
    public partial class SqlContext
    {
        public DbSet<SalesBill> SalesBills { get; set; }
        public DbSet<SalesBillItem> SalesBillItems { get; set; }
        public DbSet<SalesBillPayment> SalesBillPayments { get; set; }
        public DbSet<ReturnedSalesBill> ReturnedSalesBills { get; set; }
        public DbSet<ReturnedSalesBillItem> ReturnedSalesBillItems { get; set; }
    }
}
