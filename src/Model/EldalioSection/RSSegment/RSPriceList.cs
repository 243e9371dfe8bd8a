/*
 * RS price lists and the RS settings lookups they refer to. A list belongs to a supplier and holds
 * items. Each item has one price and three optional ids, for a unit, a motor type and a remote
 * type. No navigations are declared on the item. The settings entities are named lookups, and
 * RSUnit ties each unit to its unit type.
 */
namespace Model.EldalioSection.RSSegment.PriceList
{
    // A supplier's rolling-shutter prices: per square meter of a unit, per motor and per remote.
    public class RSPriceList : BaseClientEntity
    {
        public int RSPriceListId { get; set; }
        public int SupplierId { get; set; }
        public string? Notes { get; set; }
        public ICollection<RSPriceListItem> RSPriceListItem { get; set; } = new List<RSPriceListItem>();
    }

    public class RSPriceListItem : BaseClientEntity
    {
        public int RSPriceListItemId { get; set; }
        public int RSPriceListId { get; set; }
        /// <summary>
        /// All three ids are nullable, so a row can leave any of them unset; code that picks a row
        /// has to test which ids are present.
        /// </summary>
        public int? RSUnitId { get; set; }
        public int? RSMotorTypeId { get; set; }
        public int? RSRemoteTypeId { get; set; }
        public float Price { get; set; }
    }
}

namespace Model.EldalioSection.RSSegment.RSSettings
{
    public class RSUnitType : BaseClientEntity
    {
        public int RSUnitTypeId { get; set; }
        public string Name { get; set; } = "";
    }

    public class RSUnit : BaseClientEntity
    {
        public int RSUnitId { get; set; }
        /// <summary>
        /// Non-nullable, so every unit needs a unit type.
        /// </summary>
        public int RSUnitTypeId { get; set; }
        public string Name { get; set; } = "";
        // kg per square meter
        public decimal UnitWeight { get; set; }
    }

    public class RSMotorType : BaseClientEntity
    {
        public int RSMotorTypeId { get; set; }
        public string Name { get; set; } = "";
    }

    public class RSRemoteType : BaseClientEntity
    {
        public int RSRemoteTypeId { get; set; }
        public string Name { get; set; } = "";
    }

    public class RSUploadType : BaseClientEntity
    {
        public int RSUploadTypeId { get; set; }
        public string Name { get; set; } = "";
    }
}
