/*
 * The Securit segment's assay, its measured items, its product lines, and the view row
 * SV_SecuritAssay. The assay needs a price list and may name a stock. SecuritAssayConfiguration
 * auto-includes the product lines, so loading an assay brings them along. Each item records its
 * size, its amount and optional unit, unit type, color, glass type and stairs accessory choices,
 * then stores its priced result. Product lines implement IStockItemInterface with a product, a
 * product unit and a fractional count.
 */
using Core.Interface;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Model.EldalioSection.SecuritSegment.PriceList;
using Model.EldalioSection.SecuritSegment.SecuritSettings;
using Model.ProductSection;

namespace Model.EldalioSection.SecuritSegment.Assay
{
    public class SecuritAssay : BaseAssay
    {
        public int SecuritAssayId { get; set; }
        /// <summary>
        /// Non-nullable: every Securit assay must reference a price list, while the RS and UPVC
        /// assays may leave it empty.
        /// </summary>
        public int SecuritPriceListId { get; set; }
        public SecuritPriceList? SecuritPriceList { get; set; }
        public int? ClientStockId { get; set; }
        public ICollection<SecuritAssayItem> SecuritAssayItem { get; set; } = new List<SecuritAssayItem>();
        public ICollection<SecuritProductAssay> SecuritProductAssay { get; set; } = new List<SecuritProductAssay>();
    }

    // The product lines come with the assay: Edit and Delete take the stock statistics back by them.
    public class SecuritAssayConfiguration : IEntityTypeConfiguration<SecuritAssay>
    {
        /// <summary>
        /// AutoInclude: every SecuritAssay query also loads SecuritProductAssay unless
        /// IgnoreAutoIncludes is called.
        /// </summary>
        public void Configure(EntityTypeBuilder<SecuritAssay> builder) => builder.Navigation(s => s.SecuritProductAssay).AutoInclude();
    }

    public class SecuritAssayItem : BaseClientEntity
    {
        public int SecuritAssayItemId { get; set; }
        public int SecuritAssayId { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public int Amount { get; set; }
        public string? Notes { get; set; }
        public int? SecuritUnitId { get; set; }
        public SecuritUnit? SecuritUnit { get; set; }
        public int? SecuritUnitTypeId { get; set; }
        public SecuritUnitType? SecuritUnitType { get; set; }
        public int? SecuritColorId { get; set; }
        public SecuritColor? SecuritColor { get; set; }
        public int? SecuritGlassTypeId { get; set; }
        public SecuritGlassType? SecuritGlassType { get; set; }
        public int? AccessoriesStairsId { get; set; }
        public AccessoriesStairs? AccessoriesStairs { get; set; }
        /// <summary>
        /// UnitCost, MeterPrice and AreaSquareMeters are all nullable, so code that reads them must
        /// handle null.
        /// </summary>
        public decimal? UnitCost { get; set; }
        public float? MeterPrice { get; set; }
        public float? AreaSquareMeters { get; set; }
        public string? PriceBreakdown { get; set; }
    }

    // A product line of the assay: it leaves the assay's stock.
    public class SecuritProductAssay : BaseClientEntity, IStockItemInterface
    {
        public int SecuritProductAssayId { get; set; }
        public int SecuritAssayId { get; set; }
        public int ProductId { get; set; }
        public Product? Product { get; set; }
        public int ProductUnitId { get; set; }
        public ProductUnit? ProductUnit { get; set; }
        /// <summary>
        /// A float, so a line can take a fraction of its product unit, for example 2.5.
        /// </summary>
        public float Count { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// ListUnitPrice and UnitCost are nullable, so a product line can exist without either.
        /// </summary>
        public float? ListUnitPrice { get; set; }
        public decimal? UnitCost { get; set; }
        public string? PriceBreakdown { get; set; }
    }
}

namespace Model.EldalioSection.SecuritSegment.SqlView
{
    public class SV_SecuritAssay : SV_Assay
    {
        public int SecuritAssayId { get; set; }
    }
}
