/*
 * Defines a UPVC assay: the shared assay fields, an optional price list id, and one list of
 * measured items beside a list of ints. It also holds a search model, a form-parse result typed to
 * the UPVC item, a report line that prints names where the item holds ids, and the SV_ view row.
 */
namespace ClientModel.EldalioSection.UPVCSegment.Assay
{
    public class UPVCAssayViewModel : BaseAssayViewModel
    {
        public int? UPVCAssayId { get; set; }
        public int? UPVCPriceListId { get; set; }
        public List<UPVCAssayItemViewModel>? UPVCAssayItem { get; set; }
        public List<int>? UPVCAssayItem_Delete { get; set; }
    }

    public class UPVCAssayItemViewModel
    {
        public int? UPVCAssayItemId { get; set; }
        public int? Code { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public int Amount { get; set; }
        public string? Notes { get; set; }
        public int? UPVCUnitId { get; set; }
        public int? HaliqId { get; set; }
        public int? UPVCUnitColorId { get; set; }
        public int? UPVCGlassTypeId { get; set; }
        public int? SilkTypeId { get; set; }
        public int? AsbisarTypeId { get; set; }
        /// <summary>
        /// HasArch is a plain bool that defaults to false. The item has AreaSquareMeters but no
        /// MeterPrice, unlike the RS and Securit items.
        /// </summary>
        public bool HasArch { get; set; }
        public decimal? UnitCost { get; set; }
        public float? AreaSquareMeters { get; set; }
        public string? PriceBreakdown { get; set; }
        public string? AzurePath { get; set; }
    }

    public class UPVCAssaySearchModel : AssaySearchModel { }

    public class UPVCAssayFormParseResult : AssayFormParseResult<UPVCAssayItemViewModel> { }

    // A line of an assay report (every segment's assay report prints its lines in this shape).
    public class UPVCAssayItemReportModel
    {
        public int Code { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        /// <summary>
        /// ActualWidth and ActualHeight sit beside Width and Height. This class does not tie the
        /// two pairs together, so whoever builds the report fills each pair.
        /// </summary>
        public float ActualWidth { get; set; }
        public float ActualHeight { get; set; }
        public int Amount { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// The unit, color, glass, glass type, silk type and asbisar type are non-null strings that
        /// start empty, where the assay item holds ids.
        /// </summary>
        public string UPVCUnit { get; set; } = "";
        public string? UPVCUnitImage { get; set; }
        public string UPVCUnitColor { get; set; } = "";
        public string Glass { get; set; } = "";
        public string GlassType { get; set; } = "";
        public string SilkType { get; set; } = "";
        public string AsbisarType { get; set; } = "";
        public bool HasArch { get; set; }
        public decimal? UnitCost { get; set; }
    }
}

namespace ClientModel.EldalioSection.UPVCSegment.SqlView
{
    public class SV_UPVCAssayViewModel : SV_AssayViewModel
    {
        public int UPVCAssayId { get; set; }
    }
}
