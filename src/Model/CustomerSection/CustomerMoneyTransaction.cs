/*
 * A customer payment split into a cash part and a visa part. Each part has its own optional locker
 * and optional client money transaction id, and the payment is linked to sales bill payment rows.
 */
using Model.ClientSection;
using Model.StockTransactionSection.Sales;

namespace Model.CustomerSection
{
    public class CustomerMoneyTransaction : BaseClientEntity
    {
        public int CustomerMoneyTransactionId { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; } = null!;
        public DateTime TransactionDate { get; set; }
        public float PayCash { get; set; }
        public float PayVisa { get; set; }
        public string? Notes { get; set; }
        public int ClientBranchId { get; set; }
        public ClientBranch ClientBranch { get; set; } = null!;
        public int? VisaLockerId { get; set; }
        public ClientLocker? VisaLocker { get; set; }
        public int? CashLockerId { get; set; }
        public ClientLocker? CashLocker { get; set; }
        /// <summary>
        /// Plain ids with no navigations, one per part; they are nullable, so either part may have
        /// none.
        /// </summary>
        public int? VisaClientMoneyTransactionId { get; set; }
        public int? CashClientMoneyTransactionId { get; set; }
        public ICollection<SalesBillPayment> SalesBillPayment { get; set; } = new List<SalesBillPayment>();
    }
}
