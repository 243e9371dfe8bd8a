/*
 * Defines a Handler assay on top of the shared assay base: a price list id, an optional stock id,
 * and two child lists (measured items and product lines), each beside a list of ints. It also
 * holds the search model and the SV_ view row, which adds the assay id.
 */
namespace ClientModel.EldalioSection.HandlerSegment.Assay
{
    public class HandlerAssayViewModel : BaseAssayViewModel
    {
        public int? HandlerAssayId { get; set; }
        /// <summary>
        /// A required int here, unlike the nullable price list id of the RS and UPVC assays.
        /// </summary>
        public int HandlerPriceListId { get; set; }
        public int? ClientStockId { get; set; }
        public List<HandlerAssayItemViewModel>? HandlerAssayItem { get; set; }
        public List<int>? HandlerAssayItem_Delete { get; set; }
        public List<HandlerProductAssayViewModel>? HandlerProductAssay { get; set; }
        public List<int>? HandlerProductAssay_Delete { get; set; }
    }

    public class HandlerAssayItemViewModel
    {
        public int? HandlerAssayItemId { get; set; }
        public int? Code { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public int Amount { get; set; }
        public string? Notes { get; set; }
        public int? HandlerUnitId { get; set; }
        /// <summary>
        /// UnitCost is decimal? while MeterPrice and LinearMeters are float?. C# has no implicit
        /// conversion between decimal and float, so arithmetic across them needs a cast.
        /// </summary>
        public decimal? UnitCost { get; set; }
        public float? MeterPrice { get; set; }
        public float? LinearMeters { get; set; }
        public string? PriceBreakdown { get; set; }
    }

    public class HandlerProductAssayViewModel : ProductAssayViewModel
    {
        public int? HandlerProductAssayId { get; set; }
    }

    public class HandlerAssaySearchModel : AssaySearchModel { }
}

namespace ClientModel.EldalioSection.HandlerSegment.SqlView
{
    public class SV_HandlerAssayViewModel : SV_AssayViewModel
    {
        public int HandlerAssayId { get; set; }
    }
}
