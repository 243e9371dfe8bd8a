/*
 * View models for shipment and additional costs, each a named lookup with a float cost; the
 * moving-furniture Lookup namespace derives its own AdditionalCostViewModel from the second.
 */
using Core.Interface;

namespace ClientModel.ShipmentSection
{
    public class ShipmentCostViewModel : ICodeInterface
    {
        public int? ShipmentCostId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
        public float Cost { get; set; }
    }

    public class AdditionalCostViewModel : ICodeInterface
    {
        public int? AdditionalCostId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
        public float Cost { get; set; }
    }
}
