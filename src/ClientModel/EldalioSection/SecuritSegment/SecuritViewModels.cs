/*
 * Describes a Securit price list for one supplier with two row lists, each beside a list of ints.
 * Unit price rows are keyed by unit, unit type, color and glass type; product price rows are keyed
 * by product and product unit. The search model, the SV_ view row, and the settings rows for
 * units, unit types, colors, glass types and stair accessories follow.
 */
using Core.Interface;

namespace ClientModel.EldalioSection.SecuritSegment.PriceList
{
    public class SecuritPriceListViewModel : ICodeInterface
    {
        public int? SecuritPriceListId { get; set; }
        public int? Code { get; set; }
        public int SupplierId { get; set; }
        public string? Notes { get; set; }
        public List<SecuritPriceListItemViewModel>? SecuritPriceListItem { get; set; }
        public List<int>? SecuritPriceListItem_Delete { get; set; }
        public List<SecuritProductPriceListItemViewModel>? SecuritProductPriceListItem { get; set; }
        public List<int>? SecuritProductPriceListItem_Delete { get; set; }
    }

    public class SecuritPriceListItemViewModel
    {
        public int? SecuritPriceListItemId { get; set; }
        /// <summary>
        /// Each of the four key ids can be null independently of the others.
        /// </summary>
        public int? SecuritUnitId { get; set; }
        public int? SecuritUnitTypeId { get; set; }
        public int? SecuritColorId { get; set; }
        public int? SecuritGlassTypeId { get; set; }
        public float Price { get; set; }
    }

    public class SecuritProductPriceListItemViewModel
    {
        public int? SecuritProductPriceListItemId { get; set; }
        /// <summary>
        /// Same layout as the Handler product price row: ProductId is required and ProductUnitId is
        /// optional.
        /// </summary>
        public int ProductId { get; set; }
        public int? ProductUnitId { get; set; }
        public float Price { get; set; }
    }

    /// <summary>
    /// Inherits PriceListSearchModel as is, so Take starts at 0 unless set.
    /// </summary>
    public class SecuritPriceListSearchModel : PriceListSearchModel { }
}

namespace ClientModel.EldalioSection.SecuritSegment.SqlView
{
    public class SV_SecuritPriceListViewModel : SV_PriceListViewModel
    {
        public int SecuritPriceListId { get; set; }
    }
}

namespace ClientModel.EldalioSection.SecuritSegment.SecuritSettings
{
    public class SecuritUnitViewModel : ICodeInterface
    {
        public int SecuritUnitId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// A unit carries a HasTypeAccessories flag that defaults to false. It also has two path
        /// strings, Path and AzurePath, both optional and set independently.
        /// </summary>
        public bool HasTypeAccessories { get; set; }
        public string? Path { get; set; }
        public string? AzurePath { get; set; }
    }

    public class SecuritUnitTypeViewModel : ICodeInterface
    {
        public int SecuritUnitTypeId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class SecuritColorViewModel : ICodeInterface
    {
        public int SecuritColorId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class SecuritGlassTypeViewModel : ICodeInterface
    {
        public int SecuritGlassTypeId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class AccessoriesStairsViewModel : ICodeInterface
    {
        public int AccessoriesStairsId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }
}
