using Core.Enum.Table;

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
