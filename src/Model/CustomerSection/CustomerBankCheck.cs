/*
 * A customer's bank check with its value, release and due dates, an optional client bank and a
 * required locker. It links to a required money transaction and, through separate optional ids, to
 * a collection transaction, and to a supplier with a transfer date and a supplier transaction id.
 */
using Model.ClientSection;
using Model.SupplierSection;

namespace Model.CustomerSection
{
    public class CustomerBankCheck : BaseClientEntity
    {
        public int CustomerBankCheckId { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; } = null!;
        public int? ClientBankId { get; set; }
        public ClientBank? ClientBank { get; set; }
        public string BankCheckNo { get; set; } = "";
        public float Value { get; set; }
        public DateTime ReleaseDate { get; set; }
        public DateTime DueDate { get; set; }
        public string? Notes { get; set; }
        public int ClientBranchId { get; set; }
        public int ClientLockerId { get; set; }
        public ClientLocker ClientLocker { get; set; } = null!;
        public int ClientMoneyTransactionId { get; set; }
        public ClientMoneyTransaction ClientMoneyTransaction { get; set; } = null!;
        /// <summary>
        /// A second, optional link to the same transaction type as ClientMoneyTransactionId, held
        /// apart from it.
        /// </summary>
        public int? CollectionClientMoneyTransactionId { get; set; }
        public ClientMoneyTransaction? CollectionClientMoneyTransaction { get; set; }
        public DateTime? TransferDate { get; set; }
        public int? SupplierId { get; set; }
        public Supplier? Supplier { get; set; }
        /// <summary>
        /// Only an id: no navigation is declared, so reading that transaction takes its own query.
        /// </summary>
        public int? SupplierMoneyTransactionId { get; set; }
    }
}
