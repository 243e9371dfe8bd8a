/*
 * Named per-client costs with a float Cost. Moving orders link to them through join rows, and
 * SalesBill holds an optional ShipmentCostId.
 */
namespace Model.ShipmentSection
{
    public class ShipmentCost : BaseClientEntity
    {
        public int ShipmentCostId { get; set; }
        public string Name { get; set; } = "";
        public float Cost { get; set; }
    }

    public class AdditionalCost : BaseClientEntity
    {
        public int AdditionalCostId { get; set; }
        public string Name { get; set; } = "";
        public float Cost { get; set; }
    }
}
