namespace Core.Interface
{
    // A product line that moves stock: what the stock log and statistics read from any document's items.
    public interface IStockItemInterface
    {
        int ProductId { get; set; }
        int ProductUnitId { get; set; }
        float Count { get; set; }
        DateTime? ExpirationDate { get; set; }
        string? Notes { get; set; }
    }
}
