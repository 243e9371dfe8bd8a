/*
 * A client's price lists for moving work. Each list holds items that price one furniture type for
 * a moving type and a Floor/FloorTo pair. The items point back to their list through
 * MovingFurniturePriceListId and can be navigated both ways.
 */
using Model.MovingFurnitureSection.Lookup;

namespace Model.MovingFurnitureSection
{
    public class MovingFurniturePriceList : BaseClientEntity
    {
        public int MovingFurniturePriceListId { get; set; }
        public string? Notes { get; set; }
        public List<MovingFurniturePriceListItem> MovingFurniturePriceListItem { get; set; } = [];
    }

    public class MovingFurniturePriceListItem : BaseClientEntity
    {
        public int MovingFurniturePriceListItemId { get; set; }
        public int MovingFurniturePriceListId { get; set; }
        /// <summary>
        /// Mirrors the matching fields of MovingFurnitureItem, but without Count or a discount.
        /// </summary>
        public MovingTypeEnum MovingType { get; set; }
        public int Floor { get; set; }
        public int FloorTo { get; set; }
        public int FurnitureTypeId { get; set; }
        public float ItemPrice { get; set; }
        public MovingFurniturePriceList MovingFurniturePriceList { get; set; } = null!;
        public FurnitureType FurnitureType { get; set; } = null!;
    }
}
