/*
 * Models suppliers, supplier companies, supplier money transactions and supplier bank checks, each
 * with a search model. A supplier links to its company through SupplierCompanyId. Money
 * transactions record separate In and Out amounts per branch, with an optional locker and client
 * money transaction. The Dto is a flatter shape that adds the locker name and purchase invoice
 * links. Paging differs between the models: supplier search uses Page/RecordPerPage, starting at
 * page 1 with 20 records per page. The transaction and bank check searches use Skip/Take with Take
 * preset to 20.
 */
using Core.Interface;

namespace ClientModel.SupplierSection
{
    public class SupplierViewModel : ICodeInterface
    {
        public int? SupplierId { get; set; }
        public int? Code { get; set; }
        /// <summary>
        /// Name defaults to an empty string, so it is never null on a new instance.
        /// </summary>
        public string Name { get; set; } = "";
        public string? Mobile { get; set; }
        public string? Email { get; set; }
        public string? Position { get; set; }
        public int? GenderId { get; set; }
        /// <summary>
        /// Holds the key of a SupplierCompanyViewModel. It is nullable, so a supplier may belong to
        /// no company.
        /// </summary>
        public int? SupplierCompanyId { get; set; }
    }

    public class SupplierSearchModel
    {
        public string? SupplierName { get; set; }
        public string? Mobile { get; set; }
        public string? Email { get; set; }
        public int? GenderId { get; set; }
        public int? Code { get; set; }
        public int Page { get; set; } = 1;
        /// <summary>
        /// Page-based paging: page 1 and 20 rows per page unless the caller sets other values.
        /// </summary>
        public int RecordPerPage { get; set; } = 20;
    }

    public class SupplierCompanyViewModel : ICodeInterface
    {
        public int? SupplierCompanyId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class SupplierMoneyTransactionViewModel : ICodeInterface
    {
        public int? SupplierMoneyTransactionId { get; set; }
        public int? Code { get; set; }
        public int SupplierId { get; set; }
        /// <summary>
        /// In and Out are two separate amounts rather than one signed value, and both start at 0.
        /// </summary>
        public float In { get; set; }
        public float Out { get; set; }
        public DateTime TransactionDate { get; set; }
        public int ClientBranchId { get; set; }
        /// <summary>
        /// The locker and the client money transaction are optional here, but they are required
        /// ints on SupplierBankCheckViewModel.
        /// </summary>
        public int? ClientLockerId { get; set; }
        public int? ClientMoneyTransactionId { get; set; }
        public string? Notes { get; set; }
    }

    public class SupplierMoneyTransactionsSearchModel
    {
        public int? SupplierId { get; set; }
        public List<int>? ClientBranchList { get; set; }
        public string? Notes { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public int Skip { get; set; }
        /// <summary>
        /// With Skip at 0 and Take at 20, an unmodified search model asks for the first 20 records.
        /// </summary>
        public int Take { get; set; } = 20;
    }

    public class SupplierMoneyTransactionDto
    {
        /// <summary>
        /// In this shape the id and Code are plain ints, unlike the nullable ones on
        /// SupplierMoneyTransactionViewModel.
        /// </summary>
        public int SupplierMoneyTransactionId { get; set; }
        public int SupplierId { get; set; }
        public float In { get; set; }
        public float Out { get; set; }
        public int? ClientLockerId { get; set; }
        public string? ClientLocker { get; set; }
        public string? Notes { get; set; }
        public DateTime TransactionDate { get; set; }
        public int Code { get; set; }
        public int ClientBranchId { get; set; }
        public int? ClientMoneyTransactionId { get; set; }
        /// <summary>
        /// Purchase invoice and returned purchase invoice ids are nullable, so a transaction can
        /// link to either one or to neither.
        /// </summary>
        public string? PurchaseInvoiceNotes { get; set; }
        public int? PurchaseInvoiceId { get; set; }
        public int? ReturnedPurchaseInvoiceId { get; set; }
        public object? CustomerBankCheck { get; set; }
    }

    public class SupplierBankCheckViewModel : ICodeInterface
    {
        public int? SupplierBankCheckId { get; set; }
        public int? Code { get; set; }
        public int SupplierId { get; set; }
        public int? ClientBankId { get; set; }
        /// <summary>
        /// The check number starts as an empty string, not null.
        /// </summary>
        public string BankCheckNo { get; set; } = "";
        public float Value { get; set; }
        public DateTime ReleaseDate { get; set; }
        public DateTime DueDate { get; set; }
        public string? Notes { get; set; }
        public int ClientBranchId { get; set; }
        /// <summary>
        /// Both ids are required ints, so an unset value is 0 rather than null.
        /// </summary>
        public int ClientLockerId { get; set; }
        public int ClientMoneyTransactionId { get; set; }
    }

    public class SupplierBankCheckSearchModel
    {
        public int? ClientBankId { get; set; }
        public string? BankCheckNo { get; set; }
        public List<int>? ClientBranchList { get; set; }
        public string? Notes { get; set; }
        public DateTime? ReleaseDateFrom { get; set; }
        public DateTime? ReleaseDateTo { get; set; }
        public int Skip { get; set; }
        /// <summary>
        /// Take defaults to 20, the same as SupplierMoneyTransactionsSearchModel.
        /// </summary>
        public int Take { get; set; } = 20;
    }
}
