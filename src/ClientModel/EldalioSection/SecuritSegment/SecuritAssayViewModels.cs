/*
 * Defines a Securit assay with the same layout as the Handler one: a required price list id, an
 * optional stock id, and measured items and product lines, each beside a list of ints. It also
 * holds a search model and the SV_ view row.
 */
namespace ClientModel.EldalioSection.SecuritSegment.Assay
{
    public class SecuritAssayViewModel : BaseAssayViewModel
    {
        public int? SecuritAssayId { get; set; }
        public int SecuritPriceListId { get; set; }
        public int? ClientStockId { get; set; }
        public List<SecuritAssayItemViewModel>? SecuritAssayItem { get; set; }
        public List<int>? SecuritAssayItem_Delete { get; set; }
        public List<SecuritProductAssayViewModel>? SecuritProductAssay { get; set; }
        public List<int>? SecuritProductAssay_Delete { get; set; }
    }

    public class SecuritAssayItemViewModel
    {
        public int? SecuritAssayItemId { get; set; }
        public int? Code { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public int Amount { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// The item has five nullable choice ids. The Securit price row uses the first four and has
        /// no AccessoriesStairsId.
        /// </summary>
        public int? SecuritUnitId { get; set; }
        public int? SecuritUnitTypeId { get; set; }
        public int? SecuritColorId { get; set; }
        public int? SecuritGlassTypeId { get; set; }
        public int? AccessoriesStairsId { get; set; }
        /// <summary>
        /// UnitCost is decimal? while MeterPrice and AreaSquareMeters are float?, so combining them
        /// needs an explicit conversion.
        /// </summary>
        public decimal? UnitCost { get; set; }
        public float? MeterPrice { get; set; }
        public float? AreaSquareMeters { get; set; }
        public string? PriceBreakdown { get; set; }
    }

    public class SecuritProductAssayViewModel : ProductAssayViewModel
    {
        public int? SecuritProductAssayId { get; set; }
    }

    public class SecuritAssaySearchModel : AssaySearchModel { }
}

namespace ClientModel.EldalioSection.SecuritSegment.SqlView
{
    public class SV_SecuritAssayViewModel : SV_AssayViewModel
    {
        public int SecuritAssayId { get; set; }
    }
}
