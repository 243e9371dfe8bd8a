/*
 * A supplier's Securit price list, its two item sets, and the Securit settings lookups that its
 * items and the assay items point at. Measured items store one price for an optional combination
 * of unit, unit type, color and glass type. Product items store a price per product and optional
 * product unit. SecuritUnit also carries two optional path strings and the HasTypeAccessories
 * flag.
 */
using Model.ProductSection;

namespace Model.EldalioSection.SecuritSegment.PriceList
{
    // A supplier's security-window prices: per meter of a unit/color/glass, and per product unit.
    public class SecuritPriceList : BaseClientEntity
    {
        public int SecuritPriceListId { get; set; }
        public int SupplierId { get; set; }
        public string? Notes { get; set; }
        public ICollection<SecuritPriceListItem> SecuritPriceListItem { get; set; } = new List<SecuritPriceListItem>();
        public ICollection<SecuritProductPriceListItem> SecuritProductPriceListItem { get; set; } = new List<SecuritProductPriceListItem>();
    }

    public class SecuritPriceListItem : BaseClientEntity
    {
        public int SecuritPriceListItemId { get; set; }
        public int SecuritPriceListId { get; set; }
        public SecuritPriceList? SecuritPriceList { get; set; }
        /// <summary>
        /// All four ids are nullable and no navigations are declared, so a row can leave any of
        /// them unset, and matching a row means comparing each id, null included.
        /// </summary>
        public int? SecuritUnitId { get; set; }
        public int? SecuritUnitTypeId { get; set; }
        public int? SecuritColorId { get; set; }
        public int? SecuritGlassTypeId { get; set; }
        public float Price { get; set; }
    }

    public class SecuritProductPriceListItem : BaseClientEntity
    {
        public int SecuritProductPriceListItemId { get; set; }
        public int SecuritPriceListId { get; set; }
        public SecuritPriceList? SecuritPriceList { get; set; }
        public int ProductId { get; set; }
        public Product? Product { get; set; }
        /// <summary>
        /// Nullable, so a row can price a product without naming a unit.
        /// </summary>
        public int? ProductUnitId { get; set; }
        public ProductUnit? ProductUnit { get; set; }
        public float Price { get; set; }
    }
}

namespace Model.EldalioSection.SecuritSegment.SecuritSettings
{
    public class SecuritUnit : BaseClientEntity
    {
        public int SecuritUnitId { get; set; }
        public string Name { get; set; } = "";
        // priced per linear meter (stairs accessories) instead of per square meter
        public bool HasTypeAccessories { get; set; }
        /// <summary>
        /// Two optional path strings for the unit; either may be null.
        /// </summary>
        public string? Path { get; set; }
        public string? AzurePath { get; set; }
    }

    public class SecuritUnitType : BaseClientEntity
    {
        public int SecuritUnitTypeId { get; set; }
        public string Name { get; set; } = "";
    }

    public class SecuritColor : BaseClientEntity
    {
        public int SecuritColorId { get; set; }
        public string Name { get; set; } = "";
    }

    public class SecuritGlassType : BaseClientEntity
    {
        public int SecuritGlassTypeId { get; set; }
        public string Name { get; set; } = "";
    }

    /// <summary>
    /// A lookup referenced by SecuritAssayItem.AccessoriesStairsId; SecuritPriceListItem has no id
    /// for it.
    /// </summary>
    public class AccessoriesStairs : BaseClientEntity
    {
        public int AccessoriesStairsId { get; set; }
        public string Name { get; set; } = "";
    }
}
