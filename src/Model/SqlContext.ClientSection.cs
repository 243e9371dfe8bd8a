/*
 * Adds the client's money transaction, transaction category and bank sets to SqlContext. The other
 * client sets are declared in SqlContext.cs.
 */
using Microsoft.EntityFrameworkCore;
using Model.ClientSection;

namespace Model
{
    public partial class SqlContext
    {
        public DbSet<ClientMoneyTransaction> ClientMoneyTransactions { get; set; }
        public DbSet<ClientMoneyTransactionCategory> ClientMoneyTransactionCategories { get; set; }
        public DbSet<ClientBank> ClientBanks { get; set; }
    }
}
