/*
 * Defines an RS assay: the shared assay fields plus an optional price list id and one list of
 * measured items beside a list of ints. It also holds a search model, a form-parse result typed to
 * the RS item, and the SV_ view row.
 */
namespace ClientModel.EldalioSection.RSSegment.Assay
{
    public class RSAssayViewModel : BaseAssayViewModel
    {
        public int? RSAssayId { get; set; }
        public int? RSPriceListId { get; set; }
        public List<RSAssayItemViewModel>? RSAssayItem { get; set; }
        public List<int>? RSAssayItem_Delete { get; set; }
    }

    public class RSAssayItemViewModel
    {
        public int? RSAssayItemId { get; set; }
        public int? Code { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public int Amount { get; set; }
        public string? Notes { get; set; }
        public int? RSUnitTypeId { get; set; }
        public int? RSUnitId { get; set; }
        public int? RSUploadTypeId { get; set; }
        public int? RSMotorTypeId { get; set; }
        public int? RSRemoteTypeId { get; set; }
        /// <summary>
        /// UnitCost and NewtonPower are non-nullable decimals, so they read 0 until set. The
        /// Handler, Securit and UPVC items use a nullable UnitCost instead.
        /// </summary>
        public decimal UnitCost { get; set; }
        public float? MeterPrice { get; set; }
        public float? AreaSquareMeters { get; set; }
        public decimal NewtonPower { get; set; }
        public string? PriceBreakdown { get; set; }
    }

    public class RSAssaySearchModel : AssaySearchModel { }

    /// <summary>
    /// Items and Warnings come from the generic base and start as empty lists, so they are not null
    /// even when nothing was parsed.
    /// </summary>
    public class RSAssayFormParseResult : AssayFormParseResult<RSAssayItemViewModel> { }
}

namespace ClientModel.EldalioSection.RSSegment.SqlView
{
    public class SV_RSAssayViewModel : SV_AssayViewModel
    {
        public int RSAssayId { get; set; }
    }
}
