/*
 * A sales bill and its rows. The header names the customer, seller, stock, branch and price type,
 * and holds totals, discounts, shipping and payment fields. SalesBillItem lines record product,
 * unit, count, and per-line price, discount, VAT and commission. SalesBillPayment rows tie paid
 * amounts to a customer money transaction. Returned bills hang off the bill, and returned items
 * off each line. EF pairs each id with its navigation by naming convention.
 */
using Core.Interface;
using Model.ClientSection;
using Model.CustomerSection;
using Model.ProductSection;
using Model.SellerSection;

namespace Model.StockTransactionSection.Sales
{
    public class SalesBill : BaseClientEntity
    {
        public int SalesBillId { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; } = null!;
        /// <summary>
        /// int rather than int?, so the seller link is required even though the navigation is
        /// nullable.
        /// </summary>
        public int SellerId { get; set; }
        public Seller? Seller { get; set; }
        public int ClientStockId { get; set; }
        public ClientStock ClientStock { get; set; } = null!;
        public int ClientBranchId { get; set; }
        public ClientBranch ClientBranch { get; set; } = null!;
        /// <summary>
        /// The price type the bill sells at. Customer price types are stored in
        /// CustomerProductPriceTypes.
        /// </summary>
        public int ProductPriceTypeId { get; set; }
        public ProductPriceType? ProductPriceType { get; set; }
        public DateTime ReleaseDate { get; set; }
        public DateTime? DueDate { get; set; }
        public string? Notes { get; set; }
        public float Total { get; set; }
        public float Discount { get; set; }
        /// <summary>
        /// No navigation goes with this id. ShipmentPrice is a separate column on the bill from
        /// ShipmentCost.Cost.
        /// </summary>
        public int? ShipmentCostId { get; set; }
        public float ShipmentPrice { get; set; }
        public decimal AdditionalExpenses { get; set; }
        public bool IsPaid { get; set; }
        public DateTime? PayDate { get; set; }
        public float DiscountRatio { get; set; }
        public float PayedPricce { get; set; }
        public float BankWire { get; set; }
        // The employee who made the sale: one of the client's sellers.
        public int? BasicEmployeeId { get; set; }
        /// <summary>
        /// EF pairs this with BasicEmployeeId through the &lt;navigation&gt;Id convention, giving a
        /// second link to Seller beside SellerId. Renaming either property breaks the pairing.
        /// </summary>
        public Seller? BasicEmployee { get; set; }
        public ICollection<SalesBillItem> SalesBillItem { get; set; } = new List<SalesBillItem>();
        public ICollection<SalesBillPayment> SalesBillPayment { get; set; } = new List<SalesBillPayment>();
        public ICollection<ReturnedSalesBill> ReturnedSalesBill { get; set; } = new List<ReturnedSalesBill>();
    }

    /// <summary>
    /// Implements IStockItemInterface, as StockIncomingItem does.
    /// </summary>
    public class SalesBillItem : BaseClientEntity, IStockItemInterface
    {
        public int SalesBillItemId { get; set; }
        public int SalesBillId { get; set; }
        public SalesBill? SalesBill { get; set; }
        public int ProductId { get; set; }
        public Product Product { get; set; } = null!;
        public int ProductUnitId { get; set; }
        /// <summary>
        /// The non-nullable ProductId and ProductUnitId make both links required.
        /// </summary>
        public ProductUnit ProductUnit { get; set; } = null!;
        public string? Color { get; set; }
        public float Count { get; set; }
        public float ItemPrice { get; set; }
        public float ItemDiscount { get; set; }
        public float ItemVat { get; set; }
        /// <summary>
        /// Decimal, like ProductPrice.SellingCommission, while the line's prices are float.
        /// </summary>
        public decimal SellingCommission { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string? Notes { get; set; }
        public ICollection<ReturnedSalesBillItem> ReturnedSalesBillItem { get; set; } = new List<ReturnedSalesBillItem>();
    }

    public class SalesBillPayment : BaseClientEntity
    {
        public int SalesBillPaymentId { get; set; }
        public int SalesBillId { get; set; }
        public SalesBill SalesBill { get; set; } = null!;
        /// <summary>
        /// No navigation goes with this id, so the money transaction must be loaded separately.
        /// </summary>
        public int CustomerMoneyTransactionId { get; set; }
        public float Paid { get; set; }
    }
}
