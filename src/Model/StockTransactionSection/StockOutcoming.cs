/*
 * Stock leaving a client stock: a StockOutcoming header names the stock, the date, an optional
 * classification and notes, and owns its StockOutcomingItem lines. Each line points back through
 * StockOutcomingId and gives a product, a unit, a count and an optional expiry. The item list
 * starts empty, so a new header never has a null collection.
 */
using Core.Interface;
using Model.ClientSection;

namespace Model.StockTransactionSection
{
    public class StockOutcoming : BaseClientEntity
    {
        public int StockOutcomingId { get; set; }
        public int ClientStockId { get; set; }
        public ClientStock? ClientStock { get; set; }
        public DateTime OutcomingDate { get; set; }
        public int? StockDocumentClassificationId { get; set; }
        public StockDocumentClassification? StockDocumentClassification { get; set; }
        public string? Notes { get; set; }
        public ICollection<StockOutcomingItem> StockOutcomingItem { get; set; } = new List<StockOutcomingItem>();
    }

    public class StockOutcomingItem : BaseClientEntity, IStockItemInterface
    {
        public int StockOutcomingItemId { get; set; }
        public int StockOutcomingId { get; set; }
        public StockOutcoming? StockOutcoming { get; set; }
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        /// <summary>
        /// Count is a float in the unit named by ProductUnitId; nothing here converts it to another
        /// unit.
        /// </summary>
        public float Count { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string? Notes { get; set; }
    }
}
