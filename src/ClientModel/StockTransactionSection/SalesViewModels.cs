/*
 * Holds the data for sales bills and returned sales bills, together with the filter and paging
 * values used to search them. A sales bill carries its item lines. A returned bill points back to
 * a sales bill by id and code and carries its own returned item lines. Both bill types implement
 * ICodeInterface and expose a nullable Code. Each starts with an empty item list, and beside it
 * sits a nullable list of ids under the _Delete name. Search models hold optional filters plus
 * Skip and Take.
 */
using Core.Interface;

namespace ClientModel.StockTransactionSection.Sales
{
    public class SalesBillViewModel : ICodeInterface
    {
        /// <summary>
        /// The key and Code are nullable here, while the stock, branch, price type, customer and
        /// seller ids below are plain ints that default to 0 when unset.
        /// </summary>
        public int? SalesBillId { get; set; }
        public int? Code { get; set; }
        public int ClientStockId { get; set; }
        public string? ClientStockName { get; set; }
        public int? ClientStockCode { get; set; }
        public int ClientBranchId { get; set; }
        public int ProductPriceTypeId { get; set; }
        public int CustomerId { get; set; }
        public string? CustomerName { get; set; }
        public int SellerId { get; set; }
        public int? BasicEmployeeId { get; set; }
        public string? BasicEmployeeName { get; set; }
        public DateTime ReleaseDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? PayDate { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// Money amounts on the bill are floats, so totals built from them carry float rounding.
        /// </summary>
        public float Total { get; set; }
        public float Discount { get; set; }
        public float DiscountRatio { get; set; }
        public float PayedPricce { get; set; }
        public float BankWire { get; set; }
        public int? ShipmentCostId { get; set; }
        public float ShipmentPrice { get; set; }
        /// <summary>
        /// This is a decimal while the other amounts on the bill are floats, so any sum with Total
        /// or ShipmentPrice needs an explicit conversion between the two types.
        /// </summary>
        public decimal AdditionalExpenses { get; set; }
        /// <summary>
        /// The list starts empty, so a bill created without items still has a non-null list to loop
        /// over. The _Delete list below has no initializer and is null until it is assigned.
        /// </summary>
        public List<SalesBillItemViewModel> SalesBillItem { get; set; } = new();
        public List<int>? SalesBillItem_Delete { get; set; }
    }

    public class SalesBillItemViewModel
    {
        public int? SalesBillItemId { get; set; }
        public int SalesBillId { get; set; }
        public int ProductId { get; set; }
        public string? ProductName { get; set; }
        public int ProductCode { get; set; }
        public int ProductUnitId { get; set; }
        public string? UnitName { get; set; }
        public string? Color { get; set; }
        /// <summary>
        /// Count is a float, so an item line can hold a fractional quantity such as 2.5.
        /// </summary>
        public float Count { get; set; }
        public float ItemPrice { get; set; }
        public float ItemDiscount { get; set; }
        public float ItemDiscountPercentage { get; set; }
        /// <summary>
        /// This flag sits beside both an absolute ItemDiscount and an ItemDiscountPercentage, so
        /// the bill line carries both forms together.
        /// </summary>
        public bool IsPercentage { get; set; }
        public float ItemVat { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string? Notes { get; set; }
    }

    public class SalesBillSearchModel
    {
        public List<int>? ClientStockList { get; set; }
        public int? CustomerId { get; set; }
        public int? SellerId { get; set; }
        public int? Code { get; set; }
        public string? Notes { get; set; }
        public DateTime? ReleaseDateFrom { get; set; }
        public DateTime? ReleaseDateTo { get; set; }
        /// <summary>
        /// Skip and Take have no initializers, so both start at 0. Unlike the supplier search
        /// models, Take has no default of 20 here.
        /// </summary>
        public int Skip { get; set; }
        public int Take { get; set; }
    }

    public class ReturnedSalesBillViewModel : ICodeInterface
    {
        public int? ReturnedSalesBillId { get; set; }
        public int? Code { get; set; }
        public int SalesBillId { get; set; }
        /// <summary>
        /// The parent bill's code is stored as a plain int next to its id, alongside the customer
        /// name, so a returned bill can be shown without looking up the sales bill.
        /// </summary>
        public int SalesBillCode { get; set; }
        public string? CustomerName { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string? Notes { get; set; }
        public float Total { get; set; }
        public float ItemsCount { get; set; }
        /// <summary>
        /// This list starts empty, the same as SalesBillItem, and its _Delete companion stays null
        /// until set.
        /// </summary>
        public List<ReturnedSalesBillItemViewModel> ReturnedSalesBillItem { get; set; } = new();
        public List<int>? ReturnedSalesBillItem_Delete { get; set; }
    }

    public class ReturnedSalesBillItemViewModel
    {
        public int? ReturnedSalesBillItemId { get; set; }
        public int? Code { get; set; }
        public int ReturnedSalesBillId { get; set; }
        /// <summary>
        /// Each returned line names the sales bill item it comes from by a required int id.
        /// </summary>
        public int SalesBillItemId { get; set; }
        public int ProductId { get; set; }
        public string? ProductName { get; set; }
        public string? ProductUnitName { get; set; }
        public float Count { get; set; }
        public float ItemPrice { get; set; }
        public string? Notes { get; set; }
    }

    public class ReturnedSalesBillSearchModel
    {
        /// <summary>
        /// The only filter is the parent sales bill id; when it is null, no value is given.
        /// </summary>
        public int? SalesBillId { get; set; }
    }
}
