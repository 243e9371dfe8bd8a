/*
 * UPVC price lists and the UPVC settings lookups. Each list belongs to a supplier. Its items give
 * one price for a product, optionally narrowed to a product unit and a unit color, and they
 * declare no navigations. Among the settings, UPVCUnit alone carries more than a name: a Config
 * string and two optional paths. UPVCAssayItem does not reference UPVCUnitType.
 */
namespace Model.EldalioSection.UPVCSegment.PriceList
{
    // A supplier's UPVC prices: per product unit and color.
    public class UPVCPriceList : BaseClientEntity
    {
        public int UPVCPriceListId { get; set; }
        public int SupplierId { get; set; }
        public string? Notes { get; set; }
        public ICollection<UPVCPriceListItem> UPVCPriceListItem { get; set; } = new List<UPVCPriceListItem>();
    }

    public class UPVCPriceListItem : BaseClientEntity
    {
        public int UPVCPriceListItemId { get; set; }
        public int UPVCPriceListId { get; set; }
        public UPVCPriceList? UPVCPriceList { get; set; }
        /// <summary>
        /// ProductId is required, while the unit and color ids are nullable, so a row can price a
        /// product for any unit or color.
        /// </summary>
        public int ProductId { get; set; }
        public int? ProductUnitId { get; set; }
        public int? UPVCUnitColorId { get; set; }
        public float Price { get; set; }
    }
}

namespace Model.EldalioSection.UPVCSegment.UPVCSettings
{
    public class UPVCUnit : BaseClientEntity
    {
        public int UPVCUnitId { get; set; }
        public string Name { get; set; } = "";
        // the unit's cutting settings as JSON
        public string Config { get; set; } = "{}";
        public string? Path { get; set; }
        public string? AzurePath { get; set; }
    }

    public class UPVCUnitType : BaseClientEntity
    {
        public int UPVCUnitTypeId { get; set; }
        public string Name { get; set; } = "";
    }

    public class UPVCUnitColor : BaseClientEntity
    {
        public int UPVCUnitColorId { get; set; }
        public string Name { get; set; } = "";
    }

    public class UPVCGlassType : BaseClientEntity
    {
        public int UPVCGlassTypeId { get; set; }
        public string Name { get; set; } = "";
    }

    public class SilkType : BaseClientEntity
    {
        public int SilkTypeId { get; set; }
        public string Name { get; set; } = "";
    }

    public class AsbisarType : BaseClientEntity
    {
        public int AsbisarTypeId { get; set; }
        public string Name { get; set; } = "";
    }
}
