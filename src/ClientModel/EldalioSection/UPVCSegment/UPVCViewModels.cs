/*
 * Describes a UPVC price list for one supplier, whose rows price a product, optionally per product
 * unit and unit color. It also holds the search model, the SV_ view row, and the settings rows for
 * units, unit types, colors, glass types, silk types and asbisar types.
 */
using Core.Interface;

namespace ClientModel.EldalioSection.UPVCSegment.PriceList
{
    public class UPVCPriceListViewModel : ICodeInterface
    {
        public int? UPVCPriceListId { get; set; }
        public int? Code { get; set; }
        public int SupplierId { get; set; }
        public string? Notes { get; set; }
        public List<UPVCPriceListItemViewModel>? UPVCPriceListItem { get; set; }
        public List<int>? UPVCPriceListItem_Delete { get; set; }
    }

    public class UPVCPriceListItemViewModel
    {
        public int? UPVCPriceListItemId { get; set; }
        /// <summary>
        /// Unlike the RS and Securit unit rows, a UPVC price row is keyed by a required ProductId.
        /// ProductUnitId and UPVCUnitColorId are optional.
        /// </summary>
        public int ProductId { get; set; }
        public int? ProductUnitId { get; set; }
        public int? UPVCUnitColorId { get; set; }
        public float Price { get; set; }
    }

    public class UPVCPriceListSearchModel : PriceListSearchModel { }
}

namespace ClientModel.EldalioSection.UPVCSegment.SqlView
{
    public class SV_UPVCPriceListViewModel : SV_PriceListViewModel
    {
        public int UPVCPriceListId { get; set; }
    }
}

namespace ClientModel.EldalioSection.UPVCSegment.UPVCSettings
{
    public class UPVCUnitViewModel : ICodeInterface
    {
        public int UPVCUnitId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// Config starts as the text {} rather than the empty string the other string properties
        /// start with. A JSON reader therefore gets an empty object even when Config was never set.
        /// </summary>
        public string Config { get; set; } = "{}";
        /// <summary>
        /// Path and AzurePath are both optional and set independently of each other.
        /// </summary>
        public string? Path { get; set; }
        public string? AzurePath { get; set; }
    }

    public class UPVCUnitTypeViewModel : ICodeInterface
    {
        public int UPVCUnitTypeId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class UPVCUnitColorViewModel : ICodeInterface
    {
        public int UPVCUnitColorId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class UPVCGlassTypeViewModel : ICodeInterface
    {
        public int UPVCGlassTypeId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class SilkTypeViewModel : ICodeInterface
    {
        public int SilkTypeId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class AsbisarTypeViewModel : ICodeInterface
    {
        public int AsbisarTypeId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }
}
