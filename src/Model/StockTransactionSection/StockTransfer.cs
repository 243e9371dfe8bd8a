/*
 * Stock moved between two stocks of a client: a StockTransfer header carries the source and
 * destination stock ids, a date and notes, and owns StockTransferItem lines. Each line refers back
 * by StockTransferId and gives a product, a unit, a count and an optional expiry. The item list
 * starts empty rather than null.
 */
using Core.Interface;
using Model.ClientSection;

namespace Model.StockTransactionSection
{
    public class StockTransfer : BaseClientEntity
    {
        public int StockTransferId { get; set; }
        public int FromClientStockId { get; set; }
        public ClientStock? FromClientStock { get; set; }
        public int ToClientStockId { get; set; }
        public ClientStock? ToClientStock { get; set; }
        public DateTime TransferDate { get; set; }
        public string? Notes { get; set; }
        public ICollection<StockTransferItem> StockTransferItem { get; set; } = new List<StockTransferItem>();
    }

    public class StockTransferItem : BaseClientEntity, IStockItemInterface
    {
        public int StockTransferItemId { get; set; }
        public int StockTransferId { get; set; }
        public StockTransfer? StockTransfer { get; set; }
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        public float Count { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string? Notes { get; set; }
    }
}
