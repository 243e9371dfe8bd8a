/*
 * A product, its units and their prices: Product owns ProductUnit rows, and each unit owns
 * ProductPrice rows, one per price type. EF pairs ProductUnit.ProductId with Product.ProductUnit,
 * and ProductPrice.ProductUnitId with ProductUnit.ProductPrice, by naming convention.
 */
namespace Model.ProductSection
{
    public class Product : BaseClientEntity
    {
        public int ProductId { get; set; }
        public string Name { get; set; } = "";
        public string? BarCode { get; set; }
        public int? ProductCategoryId { get; set; }
        public ProductCategory? ProductCategory { get; set; }
        /// <summary>
        /// Nullable: a product can have no recorded purchase price.
        /// </summary>
        public float? PurchasePrice { get; set; }
        public float Vat { get; set; }
        public bool IsLock { get; set; }
        public ICollection<ProductUnit> ProductUnit { get; set; } = new List<ProductUnit>();
    }

    public class ProductUnit : BaseClientEntity
    {
        public int ProductUnitId { get; set; }
        public int ProductId { get; set; }
        public int UnitId { get; set; }
        public Unit? Unit { get; set; }
        /// <summary>
        /// Ranks a product's units against one another.
        /// </summary>
        public int Order { get; set; }
        // How many of the next smaller unit one of this unit holds; 0 for the smallest unit.
        public double? ConversionFactor { get; set; }
        public ICollection<ProductPrice> ProductPrice { get; set; } = new List<ProductPrice>();
    }

    public class ProductPrice : BaseClientEntity
    {
        public int ProductPriceId { get; set; }
        /// <summary>
        /// No navigation goes with ProductId, so EF sets up no relationship for it. ProductUnitId
        /// is what ties a price to its unit.
        /// </summary>
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        public int ProductPriceTypeId { get; set; }
        public ProductPriceType? ProductPriceType { get; set; }
        /// <summary>
        /// Money is decimal here but float on SalesBillItem.
        /// </summary>
        public decimal Cost { get; set; }
        public decimal SellingCommission { get; set; }
        public string? Color { get; set; }
    }
}
