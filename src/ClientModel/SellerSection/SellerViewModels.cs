/*
 * View models for sellers: the seller record, its paged search, a search over selling commissions
 * by date range, branches, seller and price types, and the rows of an uploaded commission sheet.
 */
using Core.Interface;

namespace ClientModel.SellerSection
{
    public class SellerViewModel : ICodeInterface
    {
        public int SellerId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
        public string? Mobile { get; set; }
        public string? Email { get; set; }
        public int? GenderId { get; set; }
        public string? Notes { get; set; }
    }

    public class SellerSearchModel
    {
        public string? SellerName { get; set; }
        public string? Mobile { get; set; }
        public string? Email { get; set; }
        public int? Code { get; set; }
        public int? GenderId { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; } = 20;
    }

    public class SellingCommissionSearchModel
    {
        /// <summary>
        /// Both bounds are nullable with no default, so a new search carries no date range.
        /// </summary>
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public List<int>? ClientBranchList { get; set; }
        public int? SellerId { get; set; }
        public List<int>? ProductPriceTypeList { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; } = 20;
    }

    // One row of an uploaded selling commission sheet: a product's barcode and its commission per price type.
    public class SellingCommissionExcelModel
    {
        public string ProductBarCode { get; set; } = "";
        public List<SellingCommissionExcelItemModel> List { get; set; } = new();
    }

    public class SellingCommissionExcelItemModel
    {
        /// <summary>
        /// Names the price type by a code rather than by ProductPriceTypeId as
        /// ProductPriceViewModel does; the commission is decimal like the stored price rows.
        /// </summary>
        public int ProductPriceTypeCode { get; set; }
        public decimal SellingCommission { get; set; }
    }
}
