/*
 * Describes a Handler price list for one supplier. It has unit price rows keyed by HandlerUnitId
 * and product price rows keyed by ProductId and ProductUnitId, each list beside a list of ints.
 * The search model, the SV_ view row and the HandlerUnit settings row follow.
 */
using Core.Interface;

namespace ClientModel.EldalioSection.HandlerSegment.PriceList
{
    public class HandlerPriceListViewModel : ICodeInterface
    {
        public int? HandlerPriceListId { get; set; }
        public int? Code { get; set; }
        public int SupplierId { get; set; }
        public string? Notes { get; set; }
        public List<HandlerPriceListItemViewModel>? HandlerPriceListItem { get; set; }
        public List<int>? HandlerPriceListItem_Delete { get; set; }
        public List<HandlerProductPriceListItemViewModel>? HandlerProductPriceListItem { get; set; }
        public List<int>? HandlerProductPriceListItem_Delete { get; set; }
    }

    public class HandlerPriceListItemViewModel
    {
        public int? HandlerPriceListItemId { get; set; }
        /// <summary>
        /// A nullable unit id, so a price row can be stored with no unit.
        /// </summary>
        public int? HandlerUnitId { get; set; }
        public float Price { get; set; }
    }

    public class HandlerProductPriceListItemViewModel
    {
        public int? HandlerProductPriceListItemId { get; set; }
        /// <summary>
        /// ProductId is required, while ProductUnitId may be null.
        /// </summary>
        public int ProductId { get; set; }
        public int? ProductUnitId { get; set; }
        public float Price { get; set; }
    }

    /// <summary>
    /// Inherits PriceListSearchModel unchanged; its Take has no initializer and so starts at 0.
    /// </summary>
    public class HandlerPriceListSearchModel : PriceListSearchModel { }
}

namespace ClientModel.EldalioSection.HandlerSegment.SqlView
{
    public class SV_HandlerPriceListViewModel : SV_PriceListViewModel
    {
        public int HandlerPriceListId { get; set; }
    }
}

namespace ClientModel.EldalioSection.HandlerSegment.HandlerSettings
{
    public class HandlerUnitViewModel : ICodeInterface
    {
        public int HandlerUnitId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }
}
