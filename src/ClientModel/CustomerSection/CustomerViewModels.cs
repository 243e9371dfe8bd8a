/*
 * Describes customers and their money: the customer row, its money transactions, bank checks,
 * check transfers and collections, and the account statement request. Each group with a search
 * model takes optional filters plus Skip/Take paging, with Take starting at 20. The row ids here
 * are int?, so an unsaved row holds null rather than 0.
 */
using Core.Interface;

namespace ClientModel.CustomerSection
{
    public class CustomerViewModel : ICodeInterface
    {
        public int? CustomerId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
        public string? Mobile { get; set; }
        public string? Email { get; set; }
        public string? Notes { get; set; }
        public int? GenderId { get; set; }
        /// <summary>
        /// A non-nullable float, so a customer built without it starts with a PreviousDebt of 0.
        /// </summary>
        public float PreviousDebt { get; set; }
    }

    public class CustomerSearchModel
    {
        public string? CustomerName { get; set; }
        public string? Mobile { get; set; }
        public string? Email { get; set; }
        public int? Code { get; set; }
        public int? GenderId { get; set; }
        /// <summary>
        /// Two paging pairs sit side by side: Skip/Take, starting at 0 and 20, and
        /// Page/RecordPerPage, starting at 1 and 20. Nothing in the class keeps them in step, so
        /// setting one pair leaves the other at its defaults.
        /// </summary>
        public int Skip { get; set; }
        public int Take { get; set; } = 20;
        public int Page { get; set; } = 1;
        public int RecordPerPage { get; set; } = 20;
    }

    public class CustomerMoneyTransactionViewModel : ICodeInterface
    {
        public int? CustomerMoneyTransactionId { get; set; }
        public int? Code { get; set; }
        public int CustomerId { get; set; }
        public int? SalesBillId { get; set; }
        public DateTime TransactionDate { get; set; }
        /// <summary>
        /// The cash and Visa amounts each have their own nullable locker id and money transaction
        /// id below, so one payment row can name two lockers.
        /// </summary>
        public float PayCash { get; set; }
        public float PayVisa { get; set; }
        public string? Notes { get; set; }
        public int ClientBranchId { get; set; }
        public int? CashLockerId { get; set; }
        public int? VisaLockerId { get; set; }
        public int? CashClientMoneyTransactionId { get; set; }
        public int? VisaClientMoneyTransactionId { get; set; }
    }

    public class CustomerMoneyTransactionSearchModel
    {
        public int? CustomerId { get; set; }
        public List<int>? ClientBranchList { get; set; }
        public List<int>? ClientLockerList { get; set; }
        public string? Notes { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; } = 20;
    }

    public class CustomerBankCheckViewModel : ICodeInterface
    {
        public int? CustomerBankCheckId { get; set; }
        public int? Code { get; set; }
        public int CustomerId { get; set; }
        public int? ClientBankId { get; set; }
        public string BankCheckNo { get; set; } = "";
        public float Value { get; set; }
        public DateTime ReleaseDate { get; set; }
        public DateTime DueDate { get; set; }
        public string? Notes { get; set; }
        public int ClientBranchId { get; set; }
        public int ClientLockerId { get; set; }
        /// <summary>
        /// Unlike the payment row, a check names exactly one locker and one money transaction. Both
        /// are non-nullable ints, so they read 0 until set.
        /// </summary>
        public int ClientMoneyTransactionId { get; set; }
    }

    public class CustomerBankCheckSearchModel
    {
        public int? CustomerId { get; set; }
        public int? ClientBankId { get; set; }
        public string? BankCheckNo { get; set; }
        public List<int>? ClientBranchList { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// Only the release date can be given a range; this model has no filter on DueDate.
        /// </summary>
        public DateTime? ReleaseDateFrom { get; set; }
        public DateTime? ReleaseDateTo { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; } = 20;
    }

    /// <summary>
    /// This model and the collection model below both name a check by CustomerBankCheckId and carry
    /// a TransferDate. This one adds a supplier, and the other adds a locker.
    /// </summary>
    public class TransferMoneyToSupplierViewModel
    {
        public int CustomerBankCheckId { get; set; }
        public int SupplierId { get; set; }
        public int ClientBranchId { get; set; }
        public DateTime TransferDate { get; set; }
    }

    public class CustomerBankCheckCollectionViewModel
    {
        public int CustomerBankCheckId { get; set; }
        public int ClientBranchId { get; set; }
        public int ClientLockerId { get; set; }
        public DateTime TransferDate { get; set; }
    }

    public class CustomerAccountStatementViewModel
    {
        public int CustomerId { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
    }
}

namespace ClientModel.CustomerSection.Helper
{
    public class CustomerTransactionLogIndexModel
    {
        public int Id { get; set; }
        public string Type { get; set; } = "";
        public DateTime Date { get; set; }
    }
}
