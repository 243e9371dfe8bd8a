/*
 * Plain IStockItemInterface implementation carrying one stock line's product, unit, count, expiry
 * and notes.
 */
using Core.Interface;

namespace Core.Model
{
    public class StockItemModel : IStockItemInterface
    {
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        public float Count { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string? Notes { get; set; }
    }
}
