/*
 * The handler segment's assay and its two kinds of lines: measured items tied to an optional
 * handler unit, and product lines that implement IStockItemInterface. The assay needs a price list
 * and may name a stock. HandlerAssayConfiguration auto-includes the product lines, so every query
 * of an assay loads them. SV_HandlerAssay is the view row, which adds the assay id.
 */
using Core.Interface;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Model.EldalioSection.HandlerSegment.HandlerSettings;
using Model.EldalioSection.HandlerSegment.PriceList;
using Model.ProductSection;

namespace Model.EldalioSection.HandlerSegment.Assay
{
    public class HandlerAssay : BaseAssay
    {
        public int HandlerAssayId { get; set; }
        /// <summary>
        /// Non-nullable, so EF makes the price list required; the navigation is nullable only
        /// because it may not be loaded.
        /// </summary>
        public int HandlerPriceListId { get; set; }
        public HandlerPriceList? HandlerPriceList { get; set; }
        /// <summary>
        /// Nullable, so an assay can be saved without a stock.
        /// </summary>
        public int? ClientStockId { get; set; }
        public ICollection<HandlerAssayItem> HandlerAssayItem { get; set; } = new List<HandlerAssayItem>();
        public ICollection<HandlerProductAssay> HandlerProductAssay { get; set; } = new List<HandlerProductAssay>();
    }

    // The product lines come with the assay: Edit and Delete take the stock statistics back by them.
    public class HandlerAssayConfiguration : IEntityTypeConfiguration<HandlerAssay>
    {
        /// <summary>
        /// AutoInclude makes EF load HandlerProductAssay on every HandlerAssay query unless the
        /// query calls IgnoreAutoIncludes.
        /// </summary>
        public void Configure(EntityTypeBuilder<HandlerAssay> builder) => builder.Navigation(s => s.HandlerProductAssay).AutoInclude();
    }

    public class HandlerAssayItem : BaseClientEntity
    {
        public int HandlerAssayItemId { get; set; }
        public int HandlerAssayId { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public int Amount { get; set; }
        public string? Notes { get; set; }
        public int? HandlerUnitId { get; set; }
        public HandlerUnit? HandlerUnit { get; set; }
        /// <summary>
        /// UnitCost, MeterPrice and LinearMeters are all nullable, so an item may be stored without
        /// them, and code that reads them must handle null.
        /// </summary>
        public decimal? UnitCost { get; set; }
        public float? MeterPrice { get; set; }
        public float? LinearMeters { get; set; }
        public string? PriceBreakdown { get; set; }
    }

    // A product line of the assay: it leaves the assay's stock.
    public class HandlerProductAssay : BaseClientEntity, IStockItemInterface
    {
        public int HandlerProductAssayId { get; set; }
        public int HandlerAssayId { get; set; }
        public int ProductId { get; set; }
        public Product? Product { get; set; }
        public int ProductUnitId { get; set; }
        public ProductUnit? ProductUnit { get; set; }
        /// <summary>
        /// A float, so a line may hold a fraction of its product unit, such as 2.5.
        /// </summary>
        public float Count { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string? Notes { get; set; }
        public float? ListUnitPrice { get; set; }
        public decimal? UnitCost { get; set; }
        public string? PriceBreakdown { get; set; }
    }
}

namespace Model.EldalioSection.HandlerSegment.SqlView
{
    public class SV_HandlerAssay : SV_Assay
    {
        public int HandlerAssayId { get; set; }
    }
}
