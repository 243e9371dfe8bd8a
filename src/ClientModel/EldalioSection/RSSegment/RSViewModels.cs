/*
 * Describes an RS price list for one supplier, whose rows give a float Price for a combination of
 * unit, motor type and remote type ids. It also holds the search model, the SV_ view row, and the
 * settings rows for units, unit types, motor types, remote types and upload types.
 */
using Core.Interface;

namespace ClientModel.EldalioSection.RSSegment.PriceList
{
    public class RSPriceListViewModel : ICodeInterface
    {
        public int? RSPriceListId { get; set; }
        public int? Code { get; set; }
        public int SupplierId { get; set; }
        public string? Notes { get; set; }
        public List<RSPriceListItemViewModel>? RSPriceListItem { get; set; }
        public List<int>? RSPriceListItem_Delete { get; set; }
    }

    public class RSPriceListItemViewModel
    {
        public int? RSPriceListItemId { get; set; }
        /// <summary>
        /// All three key ids are nullable, so any of them can be left null. The assay item also
        /// carries RSUnitTypeId and RSUploadTypeId, which a price row does not have.
        /// </summary>
        public int? RSUnitId { get; set; }
        public int? RSMotorTypeId { get; set; }
        public int? RSRemoteTypeId { get; set; }
        public float Price { get; set; }
    }

    /// <summary>
    /// Inherits PriceListSearchModel as is, so Take starts at 0 unless a caller sets it.
    /// </summary>
    public class RSPriceListSearchModel : PriceListSearchModel { }
}

namespace ClientModel.EldalioSection.RSSegment.SqlView
{
    public class SV_RSPriceListViewModel : SV_PriceListViewModel
    {
        public int RSPriceListId { get; set; }
    }
}

namespace ClientModel.EldalioSection.RSSegment.RSSettings
{
    public class RSUnitViewModel : ICodeInterface
    {
        public int RSUnitId { get; set; }
        public int? Code { get; set; }
        /// <summary>
        /// Each unit names exactly one unit type through a non-nullable id, and carries its
        /// UnitWeight as a decimal.
        /// </summary>
        public int RSUnitTypeId { get; set; }
        public string Name { get; set; } = "";
        public decimal UnitWeight { get; set; }
    }

    public class RSUnitTypeViewModel : ICodeInterface
    {
        public int RSUnitTypeId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class RSMotorTypeViewModel : ICodeInterface
    {
        public int RSMotorTypeId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class RSRemoteTypeViewModel : ICodeInterface
    {
        public int RSRemoteTypeId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class RSUploadTypeViewModel : ICodeInterface
    {
        public int RSUploadTypeId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }
}
