/*
 * Adds the expense and expense category sets to SqlContext.
 */
using Microsoft.EntityFrameworkCore;
using Model.ExpenseSection;

namespace Model
{
    public partial class SqlContext
    {
        public DbSet<Expense> Expenses { get; set; }
        public DbSet<ExpenseCategory> ExpenseCategories { get; set; }
    }
}
