/*
 * View models for moving-furniture requests, covering the request with its money fields, its item
 * lines and the id lists of linked workers, machines and costs. The file also holds price lists,
 * search models and the small lookup types in the nested Lookup namespace. MovingFurnitureProfile
 * turns the id lists into link rows and back. It leaves the item lines out of the
 * view-model-to-entity map, so items reach the entity some other way. An item line can also be
 * built straight from a MovingFurnitureItem through its copying constructor.
 */
using Core.Enum.Table;
using Core.Interface;
using Model.MovingFurnitureSection;

namespace ClientModel.MovingFurnitureSection
{
    public class MovingFurnitureViewModel : ICodeInterface
    {
        public int? MovingFurnitureId { get; set; }
        public int? Code { get; set; }
        public int CustomerId { get; set; }
        public int ClientBranchId { get; set; }
        public int? MovingFurniturePriceListId { get; set; }
        /// <summary>
        /// Typed as object, so whatever is assigned here is carried without a fixed shape; only the
        /// id in MovingFurniturePriceListId is typed.
        /// </summary>
        public object? MovingFurniturePriceList { get; set; }
        public DateTime RequestDate { get; set; }
        public DateTime? ExecuteDate { get; set; }
        public string? StartTime { get; set; }
        /// <summary>
        /// A new request starts with Status 1 unless the caller sets another value.
        /// </summary>
        public int Status { get; set; } = 1;
        public string? CancelReason { get; set; }
        public string? Notes { get; set; }
        public float Total { get; set; }
        public float Discount { get; set; }
        public float PriceAfterDiscount { get; set; }
        public float AdditionalPrice { get; set; }
        public float ShipmentPrice { get; set; }
        /// <summary>
        /// When mapped from the entity, TotalPay is the sum of Paid over its payments, e.g.
        /// payments of 100 and 50 give 150.
        /// </summary>
        public float TotalPay { get; set; }
        public float TotalPaid { get; set; }
        /// <summary>
        /// Starts as an empty list, so unlike the nullable lists below it is never null after
        /// construction.
        /// </summary>
        public List<MovingFurnitureItemViewModel> MovingFurnitureItem { get; set; } = [];
        public List<int>? MovingFurnitureItem_Delete { get; set; }
        /// <summary>
        /// Ids only: the profile maps them from and to MovingFurnitureWorker,
        /// MovingFurnitureMachine, MovingFurnitureAdditionalCost and MovingFurnitureShipmentCost
        /// rows.
        /// </summary>
        public List<int>? WorkerList { get; set; }
        public List<int>? MachineList { get; set; }
        public List<int>? AdditionalCostList { get; set; }
        public List<int>? ShipmentCostList { get; set; }
    }

    public class MovingFurnitureItemViewModel
    {
        /// <summary>
        /// Declaring the copying constructor removes the implicit parameterless one, so it is
        /// written out for code that needs an empty item.
        /// </summary>
        public MovingFurnitureItemViewModel() { }

        /// <summary>
        /// Copies ten fields from the entity; FurnitureTypeName, ItemDiscountPercentage,
        /// IsPercentage, IsDelete, CreatedId and CreatedDate keep their defaults (null, false, ""
        /// and DateTime.MinValue).
        /// </summary>
        public MovingFurnitureItemViewModel(MovingFurnitureItem item)
        {
            MovingFurnitureItemId = item.MovingFurnitureItemId;
            Code = item.Code;
            MovingType = item.MovingType;
            Floor = item.Floor;
            FloorTo = item.FloorTo;
            FurnitureTypeId = item.FurnitureTypeId;
            Count = item.Count;
            ItemPrice = item.ItemPrice;
            ItemDiscount = item.ItemDiscount;
            Notes = item.Notes;
        }

        public int? MovingFurnitureItemId { get; set; }
        public int? Code { get; set; }
        public MovingTypeEnum MovingType { get; set; }
        public int Floor { get; set; }
        public int FloorTo { get; set; }
        public int FurnitureTypeId { get; set; }
        public string? FurnitureTypeName { get; set; }
        public int Count { get; set; }
        public float ItemPrice { get; set; }
        public float ItemDiscount { get; set; }
        public float? ItemDiscountPercentage { get; set; }
        public bool IsPercentage { get; set; }
        public string? Notes { get; set; }
        public bool IsDelete { get; set; }
        public string CreatedId { get; set; } = "";
        public DateTime CreatedDate { get; set; }
    }

    public class MovingFurnitureSearchModel
    {
        public int? CustomerId { get; set; }
        public string? UserId { get; set; }
        public List<int>? Status { get; set; }
        public string? Text { get; set; }
        public DateTypeEnum DateType { get; set; }
        public DateTime? FristDate { get; set; }
        public DateTime? SecondDate { get; set; }
        /// <summary>
        /// Paged by page number and page size, with Page starting at 1, where the price list search
        /// below uses Skip and Take.
        /// </summary>
        public int Page { get; set; } = 1;
        public int Pagination { get; set; } = 20;
    }

    public class MovingFurniturePriceListViewModel : ICodeInterface
    {
        public int? MovingFurniturePriceListId { get; set; }
        public int? Code { get; set; }
        public string? Notes { get; set; }
        public List<MovingFurniturePriceListItemViewModel>? MovingFurniturePriceListItem { get; set; }
        public List<int>? MovingFurniturePriceListItem_Delete { get; set; }
    }

    public class MovingFurniturePriceListItemViewModel
    {
        public int? MovingFurniturePriceListItemId { get; set; }
        public int? Code { get; set; }
        public MovingTypeEnum MovingType { get; set; }
        public int Floor { get; set; }
        public int FloorTo { get; set; }
        public int FurnitureTypeId { get; set; }
        public float ItemPrice { get; set; }
    }

    public class MovingFurniturePriceListSearchModel
    {
        public string? Notes { get; set; }
        public int? Code { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; } = 20;
    }
}

namespace ClientModel.MovingFurnitureSection.Lookup
{
    public class WorkerViewModel : ICodeInterface
    {
        public int? WorkerId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
        public string? Mobile { get; set; }
    }

    public class MachineViewModel : ICodeInterface
    {
        public int? MachineId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class FurnitureTypeViewModel : ICodeInterface
    {
        public int? FurnitureTypeId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class MovingFurnitureStatusViewModel
    {
        public int MovingFurnitureStatusId { get; set; }
        public string Value { get; set; } = "";
    }

    // The moving-furniture screens' name for the shared additional-cost model.
    public class AdditionalCostViewModel : ShipmentSection.AdditionalCostViewModel
    {
    }
}
