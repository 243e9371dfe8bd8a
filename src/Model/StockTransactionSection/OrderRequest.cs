/*
 * Order requests: a dated header with notes and item lines, where each line names a product, one
 * of its units and a count. The lines pair with the header through OrderRequestId.
 */
namespace Model.StockTransactionSection
{
    public class OrderRequest : BaseClientEntity
    {
        public int OrderRequestId { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string? Notes { get; set; }
        public ICollection<OrderRequestItem> OrderRequestItem { get; set; } = new List<OrderRequestItem>();
    }

    public class OrderRequestItem : BaseClientEntity
    {
        public int OrderRequestItemId { get; set; }
        public int OrderRequestId { get; set; }
        public OrderRequest? OrderRequest { get; set; }
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        /// <summary>
        /// A float, so fractional counts are allowed.
        /// </summary>
        public float Count { get; set; }
        public string? Notes { get; set; }
    }
}
