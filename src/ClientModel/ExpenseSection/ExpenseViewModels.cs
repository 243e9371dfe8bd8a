/*
 * Shapes expense categories, expense rows and the expense search. Each expense names its branch,
 * locker and money transaction by non-nullable ids, which read 0 until set. The search filters by
 * title, branch and locker lists, and a release-date range, with Skip/Take paging starting at 0
 * and 20.
 */
using Core.Interface;

namespace ClientModel.ExpenseSection
{
    public class ExpenseCategoryViewModel : ICodeInterface
    {
        public int ExpenseCategoryId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class ExpenseViewModel : ICodeInterface
    {
        public int ExpenseId { get; set; }
        public int? Code { get; set; }
        public int? ExpenseCategoryId { get; set; }
        public string Title { get; set; } = "";
        public float Money { get; set; }
        public DateTime ExpenseDate { get; set; }
        public int ClientBranchId { get; set; }
        public int ClientLockerId { get; set; }
        public int ClientMoneyTransactionId { get; set; }
    }

    public class ExpenseSearchModel
    {
        public string? Title { get; set; }
        public List<int>? ClientBranchList { get; set; }
        public List<int>? ClientLockerList { get; set; }
        /// <summary>
        /// The range is named ReleaseDate, while the row's own date field is ExpenseDate.
        /// </summary>
        public DateTime? ReleaseDateFrom { get; set; }
        public DateTime? ReleaseDateTo { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; } = 20;
    }
}
