/*
 * Moving orders: a MovingFurniture header owns priced item lines, join rows to workers, machines,
 * additional costs and shipment costs, and the payments received. Each child carries
 * MovingFurnitureId, which EF pairs by naming convention with the matching list on the header, so
 * an order loaded with Include gets those lists filled. The status and creator links don't fit
 * those naming rules and are mapped in MovingFurnitureConfiguration.
 */
using Model.ClientSection;
using Model.ClientUserSection;
using Model.CustomerSection;
using Model.MovingFurnitureSection.Lookup;
using Model.ShipmentSection;

namespace Model.MovingFurnitureSection
{
    /// <summary>
    /// Stored as the int values given. 0 is not a member, so an item saved without a MovingType
    /// reads back as an undefined value. Renumbering would change the meaning of rows already
    /// stored.
    /// </summary>
    public enum MovingTypeEnum
    {
        Up = 1,
        Down = 2,
        UpDown = 3
    }

    public class MovingFurniture : BaseClientEntity
    {
        public int MovingFurnitureId { get; set; }
        public int CustomerId { get; set; }
        public int ClientBranchId { get; set; }
        /// <summary>
        /// Nullable, so an order may have no price list. There is no navigation, so the list is
        /// never loaded with the order.
        /// </summary>
        public int? MovingFurniturePriceListId { get; set; }
        public DateTime RequestDate { get; set; }
        public DateTime? ExecuteDate { get; set; }
        public string? StartTime { get; set; }
        /// <summary>
        /// Foreign key to MovingFurnitureStatus, set in the configuration. Only ids 1 to 3 are
        /// seeded, so the default 0 has no matching row.
        /// </summary>
        public int Status { get; set; }
        public string? CancelReason { get; set; }
        public string? Notes { get; set; }
        public float Total { get; set; }
        public float Discount { get; set; }
        public float PriceAfterDiscount { get; set; }
        public float AdditionalPrice { get; set; }
        public float ShipmentPrice { get; set; }
        public Client Client { get; set; } = null!;
        public Customer Customer { get; set; } = null!;
        /// <summary>
        /// Nullable and tied to the inherited CreatedId column rather than to a UserId column.
        /// </summary>
        public ClientUser? User { get; set; }
        public MovingFurnitureStatus MovingFurnitureStatus { get; set; } = null!;
        /// <summary>
        /// Every list starts empty rather than null, so code can add to it or loop over it before
        /// anything is loaded.
        /// </summary>
        public List<MovingFurnitureItem> MovingFurnitureItem { get; set; } = [];
        public List<MovingFurnitureWorker> MovingFurnitureWorker { get; set; } = [];
        public List<MovingFurnitureMachine> MovingFurnitureMachine { get; set; } = [];
        public List<MovingFurnitureAdditionalCost> MovingFurnitureAdditionalCost { get; set; } = [];
        public List<MovingFurnitureShipmentCost> MovingFurnitureShipmentCost { get; set; } = [];
        public List<MovingFurniturePayment> MovingFurniturePayment { get; set; } = [];
    }

    public class MovingFurnitureItem : BaseClientEntity
    {
        public int MovingFurnitureItemId { get; set; }
        public int MovingFurnitureId { get; set; }
        public MovingTypeEnum MovingType { get; set; }
        /// <summary>
        /// Floor and FloorTo go with MovingType. The same three fields and FurnitureTypeId appear
        /// on MovingFurniturePriceListItem.
        /// </summary>
        public int Floor { get; set; }
        public int FloorTo { get; set; }
        public int FurnitureTypeId { get; set; }
        public int Count { get; set; }
        public float ItemPrice { get; set; }
        public float ItemDiscount { get; set; }
        public string? Notes { get; set; }
        public FurnitureType FurnitureType { get; set; } = null!;
    }

    public class MovingFurniturePayment : BaseClientEntity
    {
        public int MovingFurniturePaymentId { get; set; }
        public int MovingFurnitureId { get; set; }
        public float Paid { get; set; }
    }

    /// <summary>
    /// A join row between an order and a worker, with its own surrogate key rather than a composite
    /// one. Unlike the items and payments, it doesn't derive from BaseClientEntity.
    /// </summary>
    public class MovingFurnitureWorker
    {
        public int MovingFurnitureWorkerId { get; set; }
        public int MovingFurnitureId { get; set; }
        public int WorkerId { get; set; }
        public Worker Worker { get; set; } = null!;
    }

    public class MovingFurnitureMachine
    {
        public int MovingFurnitureMachineId { get; set; }
        public int MovingFurnitureId { get; set; }
        public int MachineId { get; set; }
        public Machine Machine { get; set; } = null!;
    }

    public class MovingFurnitureAdditionalCost
    {
        public int MovingFurnitureAdditionalCostId { get; set; }
        public int MovingFurnitureId { get; set; }
        public int AdditionalCostId { get; set; }
        public AdditionalCost AdditionalCost { get; set; } = null!;
    }

    public class MovingFurnitureShipmentCost
    {
        public int MovingFurnitureShipmentCostId { get; set; }
        public int MovingFurnitureId { get; set; }
        public int ShipmentCostId { get; set; }
        public ShipmentCost ShipmentCost { get; set; } = null!;
    }
}
