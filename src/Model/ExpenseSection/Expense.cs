/*
 * Expenses and their optional categories. Each expense has a title, an amount and a date, belongs
 * to a branch and a required locker, and keeps the id of its money transaction.
 */
using Model.ClientSection;

namespace Model.ExpenseSection
{
    public class ExpenseCategory : BaseClientEntity
    {
        public int ExpenseCategoryId { get; set; }
        public string Name { get; set; } = "";
    }

    // An expense paid from a locker; its money leaves the locker through ClientMoneyTransactionId.
    public class Expense : BaseClientEntity
    {
        public int ExpenseId { get; set; }
        /// <summary>
        /// Nullable, so an expense can be saved without a category.
        /// </summary>
        public int? ExpenseCategoryId { get; set; }
        public ExpenseCategory? ExpenseCategory { get; set; }
        public string Title { get; set; } = "";
        public float Money { get; set; }
        public DateTime ExpenseDate { get; set; }
        public int ClientBranchId { get; set; }
        public int ClientLockerId { get; set; }
        public ClientLocker? ClientLocker { get; set; }
        public int ClientMoneyTransactionId { get; set; }
    }
}
