using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Model.StockTransactionSection.Sales
{
    /// <summary>
    /// SalesBill is required. The null! only quiets nullable warnings until EF fills it.
    /// </summary>
    public class ReturnedSalesBill : BaseClientEntity
    {
        public int ReturnedSalesBillId { get; set; }
        public int SalesBillId { get; set; }
        public SalesBill SalesBill { get; set; } = null!;
        public DateTime ReleaseDate { get; set; }
        public float Total { get; set; }
        public string? Notes { get; set; }
        public ICollection<ReturnedSalesBillItem> ReturnedSalesBillItem { get; set; } = new List<ReturnedSalesBillItem>();
    }

    public class ReturnedSalesBillItem : BaseClientEntity
    {
        public int ReturnedSalesBillItemId { get; set; }
        public int ReturnedSalesBillId { get; set; }
        public ReturnedSalesBill? ReturnedSalesBill { get; set; }
        public int SalesBillItemId { get; set; }
        public SalesBillItem SalesBillItem { get; set; } = null!;
        public float Count { get; set; }
        public float ItemPrice { get; set; }
        public string? Notes { get; set; }
    }

    // A returned item is also reached from the sales bill through the item it returns; the database cascades
    // that way only (a second cascade path is refused), and its returned bill deletes it through the context.
    public class ReturnedSalesBillItemConfiguration : IEntityTypeConfiguration<ReturnedSalesBillItem>
    {
        /// <summary>
        /// ClientCascade: only loaded items go with their returned bill. Items that are not loaded
        /// make the database refuse the delete.
        /// </summary>
        public void Configure(EntityTypeBuilder<ReturnedSalesBillItem> builder)
        {
            builder.HasOne(s => s.ReturnedSalesBill).WithMany(s => s.ReturnedSalesBillItem).OnDelete(DeleteBehavior.ClientCascade);
        }
    }
}
