/*
 * Shapes a client's money transactions, locker-to-locker transfers, transaction categories and the
 * daily journal. Row models carry ids, amounts and dates. Each of the two search models pairs
 * optional filters with Skip and Take paging, which start at 0 and 20.
 */
using Core.Enum.Table;
using Core.Interface;

namespace ClientModel.ClientSection
{
    public class ClientMoneyTransactionViewModel : ICodeInterface
    {
        public int ClientMoneyTransactionId { get; set; }
        public int? Code { get; set; }
        /// <summary>
        /// Typed as the enum here but as int? in the search model below, so comparing the two needs
        /// an explicit cast in C#.
        /// </summary>
        public ClientMoneyTransactionTypeEnum TransactionTypeId { get; set; }
        /// <summary>
        /// In and Out are two separate float columns of one row, not one signed amount.
        /// </summary>
        public float In { get; set; }
        public float Out { get; set; }
        public string? Notes { get; set; }
        public DateTime TransactionDate { get; set; }
        public int ClientBranchId { get; set; }
        public int ClientLockerId { get; set; }
    }

    public class ClientMoneyTransactionSearchModel
    {
        public List<int>? ClientBranchList { get; set; }
        public List<int>? ClientLockerList { get; set; }
        /// <summary>
        /// A plain nullable int, not the enum the transaction row uses, so null leaves this filter
        /// unset.
        /// </summary>
        public int? TransactionTypeId { get; set; }
        public string? Notes { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; } = 20;
    }

    // A transfer between two lockers: the Out row of ClientLockerFrom and the In row of ClientLockerTo.
    public class ClientMoneyTransferViewModel
    {
        public int ClientMoneyTransactionFromId { get; set; }
        public int ClientMoneyTransactionToId { get; set; }
        public int ClientLockerFrom { get; set; }
        public int ClientLockerTo { get; set; }
        public int ClientBranchId { get; set; }
        /// <summary>
        /// One Amount, where each transaction row splits its money into In and Out.
        /// </summary>
        public float Amount { get; set; }
        public string? Notes { get; set; }
        public DateTime TransactionDate { get; set; }
    }

    public class ClientMoneyTransactionCategoryViewModel : ICodeInterface
    {
        public int ClientMoneyTransactionCategoryId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    /// <summary>
    /// Uses the same branch, locker, date and paging filters as the transaction search. It adds
    /// three ways to pick a customer: by id, by name text and by code.
    /// </summary>
    public class DailyJournalSearchModel
    {
        public List<int>? ClientBranchList { get; set; }
        public List<int>? ClientLockerList { get; set; }
        public int? CustomerId { get; set; }
        public string? CustomerName { get; set; }
        public int? CustomerCode { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; } = 20;
    }

    public class DailyJournalSummeryViewModel
    {
        public int Id { get; set; }
        public int CustomerId { get; set; }
        public int CustomerCode { get; set; }
        public string? CustomerName { get; set; }
        public string? Mobile { get; set; }
        public float PayCash { get; set; }
        public float PayVisa { get; set; }
        public string? CashLocker { get; set; }
        public string? VisaLocker { get; set; }
        public string? ClientBranch { get; set; }
        public string? Notes { get; set; }
        public DateTime TransactionDate { get; set; }
        /// <summary>
        /// TotalValue is a field of its own; nothing in this class derives it from PayCash and
        /// PayVisa.
        /// </summary>
        public float TotalValue { get; set; }
        /// <summary>
        /// Typed object, so any value can be stored here, and a reader has to know its runtime type
        /// before using it.
        /// </summary>
        public object? SalesBills { get; set; }
    }
}
