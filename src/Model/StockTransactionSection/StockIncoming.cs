/*
 * A stock receipt: a dated header on one client stock, optionally classified, with lines that each
 * give a product, a unit, a count and an optional expiration date. The lines implement
 * IStockItemInterface, as sales bill items do.
 */
using Core.Interface;
using Model.ClientSection;

namespace Model.StockTransactionSection
{
    public class StockIncoming : BaseClientEntity
    {
        public int StockIncomingId { get; set; }
        /// <summary>
        /// int rather than int?, so a stock is required even though the navigation is nullable.
        /// </summary>
        public int ClientStockId { get; set; }
        public ClientStock? ClientStock { get; set; }
        public DateTime IncomingDate { get; set; }
        public int? StockDocumentClassificationId { get; set; }
        public StockDocumentClassification? StockDocumentClassification { get; set; }
        public string? Notes { get; set; }
        public ICollection<StockIncomingItem> StockIncomingItem { get; set; } = new List<StockIncomingItem>();
    }

    public class StockIncomingItem : BaseClientEntity, IStockItemInterface
    {
        public int StockIncomingItemId { get; set; }
        public int StockIncomingId { get; set; }
        public StockIncoming? StockIncoming { get; set; }
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        /// <summary>
        /// A float, so fractional counts are allowed.
        /// </summary>
        public float Count { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string? Notes { get; set; }
    }
}
