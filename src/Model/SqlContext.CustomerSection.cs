/*
 * Customer sets on SqlContext: customers, their price types, money transactions and bank checks.
 * SalesBill and MovingFurniture both reference Customer.
 */
using Microsoft.EntityFrameworkCore;
using Model.CustomerSection;

namespace Model
{
    public partial class SqlContext
    {
        public DbSet<Customer> Customers { get; set; }
        public DbSet<CustomerProductPriceType> CustomerProductPriceTypes { get; set; }
        public DbSet<CustomerMoneyTransaction> CustomerMoneyTransactions { get; set; }
        public DbSet<CustomerBankCheck> CustomerBankChecks { get; set; }
    }
}
