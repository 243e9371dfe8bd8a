/*
 * A supplier's handler price list, its two item sets, and the handler unit lookup.
 * HandlerPriceListItem rows hold a price for an optional HandlerUnitId.
 * HandlerProductPriceListItem rows hold a price for a product and an optional product unit. Both
 * item types point back to the list by a required id, and the list starts with empty collections,
 * so a new list can take items before it is saved.
 */
using Model.ProductSection;

namespace Model.EldalioSection.HandlerSegment.PriceList
{
    // A supplier's handrail prices: per linear meter of a unit, and per product unit.
    public class HandlerPriceList : BaseClientEntity
    {
        public int HandlerPriceListId { get; set; }
        public int SupplierId { get; set; }
        public string? Notes { get; set; }
        public ICollection<HandlerPriceListItem> HandlerPriceListItem { get; set; } = new List<HandlerPriceListItem>();
        public ICollection<HandlerProductPriceListItem> HandlerProductPriceListItem { get; set; } = new List<HandlerProductPriceListItem>();
    }

    public class HandlerPriceListItem : BaseClientEntity
    {
        public int HandlerPriceListItemId { get; set; }
        public int HandlerPriceListId { get; set; }
        public HandlerPriceList? HandlerPriceList { get; set; }
        /// <summary>
        /// Only the id is stored; no HandlerUnit navigation is declared.
        /// </summary>
        public int? HandlerUnitId { get; set; }
        public float Price { get; set; }
    }

    public class HandlerProductPriceListItem : BaseClientEntity
    {
        public int HandlerProductPriceListItemId { get; set; }
        public int HandlerPriceListId { get; set; }
        public HandlerPriceList? HandlerPriceList { get; set; }
        public int ProductId { get; set; }
        public Product? Product { get; set; }
        public int? ProductUnitId { get; set; }
        public ProductUnit? ProductUnit { get; set; }
        public float Price { get; set; }
    }
}

namespace Model.EldalioSection.HandlerSegment.HandlerSettings
{
    public class HandlerUnit : BaseClientEntity
    {
        public int HandlerUnitId { get; set; }
        public string Name { get; set; } = "";
    }
}
