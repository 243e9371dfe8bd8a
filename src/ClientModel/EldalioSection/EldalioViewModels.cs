using Core.Interface;

namespace ClientModel.EldalioSection
{
    public class AssayStatusViewModel : ICodeInterface
    {
        public int AssayStatusId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    // What the price lists' Search filters on: Notes through its shadow text.
    public abstract class PriceListSearchModel
    {
        public string? Notes { get; set; }
        public int? Code { get; set; }
        public int? SupplierCompanyId { get; set; }
        public int? SupplierId { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
    }

    // A row of an SV_*PriceList(s) view.
    public abstract class SV_PriceListViewModel
    {
        public int Code { get; set; }
        public DateTime CreatedDate { get; set; }
        public string? Notes { get; set; }
        public int SupplierId { get; set; }
        public int SupplierCode { get; set; }
        public string? SupplierName { get; set; }
        public string? Position { get; set; }
        public int? SupplierCompanyId { get; set; }
        public string? SupplierCompanyName { get; set; }
    }
}

namespace ClientModel.EldalioSection
{
    // What every assay's view model holds besides its items.
    public abstract class BaseAssayViewModel : Core.Interface.ICodeInterface
    {
        public int? Code { get; set; }
        public int ClientBranchId { get; set; }
        public int CustomerId { get; set; }
        public int? SellerId { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string? Notes { get; set; }
        public decimal? ProfitRatio { get; set; }
        public decimal TotalProductCost { get; set; }
        public decimal TotalExpenses { get; set; }
    }

    // What the assays' Search filters on: Notes through its shadow text.
    public abstract class AssaySearchModel
    {
        public string? Notes { get; set; }
        public int? Code { get; set; }
        public int? ClientBranchId { get; set; }
        public int? CustomerId { get; set; }
        public int? SellerId { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
    }

    // A row of an SV_*Assay view.
    public abstract class SV_AssayViewModel
    {
        public int Code { get; set; }
        public int ClientBranchId { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string? Notes { get; set; }
        public int CustomerId { get; set; }
        public string? CustomerName { get; set; }
        public int? SellerId { get; set; }
        public string? SellerName { get; set; }
        public decimal ProfitRatio { get; set; }
        public decimal TotalProductCost { get; set; }
        public decimal TotalExpenses { get; set; }
    }

    // A product line of a Handler or Securit assay.
    public abstract class ProductAssayViewModel
    {
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        public float Count { get; set; }
        public string? Notes { get; set; }
        public float? ListUnitPrice { get; set; }
        public decimal? UnitCost { get; set; }
        public string? PriceBreakdown { get; set; }
    }

    // What a form photo read by the vision API gives: the customer and the assay's lines.
    public abstract class AssayFormParseResult<TItem>
    {
        public string? CustomerName { get; set; }
        public string? Address { get; set; }
        public string? Phone { get; set; }
        public string? SuggestedNotes { get; set; }
        public List<TItem> Items { get; set; } = new();
        public List<string> Warnings { get; set; } = new();
    }
}
