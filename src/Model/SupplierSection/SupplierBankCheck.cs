/*
 * A cheque given to a supplier: its number, value, release date and due date. The supplier and
 * locker are required and the bank is optional. The branch and client money transaction are kept
 * as plain ids with no navigation.
 */
using Model.ClientSection;

namespace Model.SupplierSection
{
    public class SupplierBankCheck : BaseClientEntity
    {
        public int SupplierBankCheckId { get; set; }
        public int SupplierId { get; set; }
        public Supplier Supplier { get; set; } = null!;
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
    }
}
