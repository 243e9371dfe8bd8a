using Core.Enum.Table;
using Model.CustomerSection;
using Model.ExpenseSection;
using Model.SupplierSection;

namespace Model.ClientSection
{
    // One movement of a cash locker: In or Out, never both. A transfer between lockers is two rows
    // that point at each other through RelatedClientMoneyTransactionId.
    public class ClientMoneyTransaction : BaseClientEntity
    {
        public int ClientMoneyTransactionId { get; set; }
        public ClientMoneyTransactionTypeEnum TransactionTypeId { get; set; }
        public float In { get; set; }
        public float Out { get; set; }
        public string? Notes { get; set; }
        public DateTime TransactionDate { get; set; }
        public int ClientBranchId { get; set; }
        public ClientBranch ClientBranch { get; set; } = null!;
        public int ClientLockerId { get; set; }
        public ClientLocker ClientLocker { get; set; } = null!;
        public int? RelatedClientMoneyTransactionId { get; set; }
        public ClientMoneyTransaction? RelatedClientMoneyTransaction { get; set; }

        // The documents that made the movement; each points here by its own key (see ClientMoneyTransactionConfiguration).
        public CustomerMoneyTransaction? CashCustomerMoneyTransaction { get; set; }
        public CustomerMoneyTransaction? VisaCustomerMoneyTransaction { get; set; }
        public SupplierMoneyTransaction? SupplierMoneyTransaction { get; set; }
        public Expense? Expense { get; set; }
        public CustomerBankCheck? CustomerBankCheck { get; set; }
        public CustomerBankCheck? CollectionCustomerBankCheck { get; set; }
    }

    public class ClientMoneyTransactionCategory : BaseClientEntity
    {
        public int ClientMoneyTransactionCategoryId { get; set; }
        public string Name { get; set; } = "";
    }

    public class ClientBank : BaseClientEntity
    {
        public int ClientBankId { get; set; }
        public string Name { get; set; } = "";
    }
}
