/*
 * The RS segment's assay with its measured items, and its view row SV_RSAssay. Unlike the handler
 * and Securit assays, it has no product lines and no stock id, and its price list id is optional.
 * Each item picks an optional unit type, unit, upload type, motor type and remote type, and stores
 * its priced result.
 */
using Model.EldalioSection.RSSegment.PriceList;
using Model.EldalioSection.RSSegment.RSSettings;

namespace Model.EldalioSection.RSSegment.Assay
{
    public class RSAssay : BaseAssay
    {
        public int RSAssayId { get; set; }
        public int? RSPriceListId { get; set; }
        public RSPriceList? RSPriceList { get; set; }
        public ICollection<RSAssayItem> RSAssayItem { get; set; } = new List<RSAssayItem>();
    }

    public class RSAssayItem : BaseClientEntity
    {
        public int RSAssayItemId { get; set; }
        public int RSAssayId { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public int Amount { get; set; }
        public string? Notes { get; set; }
        public int? RSUnitTypeId { get; set; }
        public RSUnitType? RSUnitType { get; set; }
        public int? RSUnitId { get; set; }
        public RSUnit? RSUnit { get; set; }
        public int? RSUploadTypeId { get; set; }
        public RSUploadType? RSUploadType { get; set; }
        public int? RSMotorTypeId { get; set; }
        public RSMotorType? RSMotorType { get; set; }
        public int? RSRemoteTypeId { get; set; }
        public RSRemoteType? RSRemoteType { get; set; }
        /// <summary>
        /// Non-nullable here, unlike in the other segments' items, so every RS item stores a cost,
        /// zero by default.
        /// </summary>
        public decimal UnitCost { get; set; }
        public float? MeterPrice { get; set; }
        public float? AreaSquareMeters { get; set; }
        public decimal NewtonPower { get; set; }
        public string? PriceBreakdown { get; set; }
    }
}

namespace Model.EldalioSection.RSSegment.SqlView
{
    public class SV_RSAssay : SV_Assay
    {
        public int RSAssayId { get; set; }
    }
}
