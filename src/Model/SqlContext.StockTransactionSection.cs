/*
 * Stock document sets on SqlContext: incomings, outcomings and transfers, each with its items,
 * plus order requests with their items and the classification lookup that documents can refer to.
 */
using Microsoft.EntityFrameworkCore;
using Model.StockTransactionSection;

namespace Model
{
    public partial class SqlContext
    {
        public DbSet<StockIncoming> StockIncomings { get; set; }
        public DbSet<StockIncomingItem> StockIncomingItems { get; set; }
        public DbSet<StockOutcoming> StockOutcomings { get; set; }
        public DbSet<StockOutcomingItem> StockOutcomingItems { get; set; }
        public DbSet<StockTransfer> StockTransfers { get; set; }
        public DbSet<StockTransferItem> StockTransferItems { get; set; }
        public DbSet<OrderRequest> OrderRequests { get; set; }
        public DbSet<OrderRequestItem> OrderRequestItems { get; set; }
        /// <summary>
        /// StockIncoming can point to one of these through its optional
        /// StockDocumentClassificationId.
        /// </summary>
        public DbSet<StockDocumentClassification> StockDocumentClassifications { get; set; }
    }
}
