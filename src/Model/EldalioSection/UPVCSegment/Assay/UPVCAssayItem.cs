/*
 * The UPVC segment's assay with its items and its view row. The assay's price list id is optional,
 * and it has no stock and no product lines. Each item records the opening's width and height, an
 * amount, optional unit, Haliq, color, glass, silk and Asbisar choices, an arch flag, its priced
 * cost and area, and two path strings.
 */
using Model.EldalioSection.UPVCSegment.PriceList;
using Model.EldalioSection.UPVCSegment.UPVCSettings;

namespace Model.EldalioSection.UPVCSegment.Assay
{
    public class UPVCAssay : BaseAssay
    {
        public int UPVCAssayId { get; set; }
        public int? UPVCPriceListId { get; set; }
        public UPVCPriceList? UPVCPriceList { get; set; }
        public ICollection<UPVCAssayItem> UPVCAssayItem { get; set; } = new List<UPVCAssayItem>();
    }

    // A window or door of the assay: its unit on its frame (Haliq, a frame unit), opening size in cm.
    public class UPVCAssayItem : BaseClientEntity
    {
        public int UPVCAssayItemId { get; set; }
        public int UPVCAssayId { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public int Amount { get; set; }
        public string? Notes { get; set; }
        public int? UPVCUnitId { get; set; }
        public UPVCUnit? UPVCUnit { get; set; }
        /// <summary>
        /// No navigation is declared for HaliqId, so it is a bare id here.
        /// </summary>
        public int? HaliqId { get; set; }
        public int? UPVCUnitColorId { get; set; }
        public UPVCUnitColor? UPVCUnitColor { get; set; }
        public int? UPVCGlassTypeId { get; set; }
        public UPVCGlassType? UPVCGlassType { get; set; }
        public int? SilkTypeId { get; set; }
        public SilkType? SilkType { get; set; }
        public int? AsbisarTypeId { get; set; }
        public AsbisarType? AsbisarType { get; set; }
        /// <summary>
        /// Non-nullable, so it defaults to false.
        /// </summary>
        public bool HasArch { get; set; }
        public decimal? UnitCost { get; set; }
        /// <summary>
        /// Nullable like UnitCost, so an item may carry no computed area.
        /// </summary>
        public float? AreaSquareMeters { get; set; }
        public string? PriceBreakdown { get; set; }
        public string? ImagePath { get; set; }
        public string? AzurePath { get; set; }
    }
}

namespace Model.EldalioSection.UPVCSegment.SqlView
{
    public class SV_UPVCAssay : SV_Assay
    {
        public int UPVCAssayId { get; set; }
    }
}
