/*
 * Holds the filter and paging values for the stock transaction report: lists of stocks,
 * categories, products and log types, a single product by id or name, a date range and an expiry
 * date.
 */
namespace ClientModel.StockTransactionSection
{
    public class StockTransactionReportSearchModel
    {
        public List<int>? ClientStockList { get; set; }
        public List<int>? ProductCategoryList { get; set; }
        public List<int>? ProductList { get; set; }
        public List<string>? LogTypeList { get; set; }
        public int? ProductId { get; set; }
        public string? ProductName { get; set; }
        public DateTime? DateFrom { get; set; }
        public DateTime? DateTo { get; set; }
        public DateTime? ExpirationDate { get; set; }
        /// <summary>
        /// Paging here is by page number rather than Skip/Take. It starts at page 1 with 50 records
        /// per page.
        /// </summary>
        public int Page { get; set; } = 1;
        public int RecordPerPage { get; set; } = 50;
    }
}
