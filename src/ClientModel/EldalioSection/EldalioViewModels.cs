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
