/*
 * Stock movement history in MongoDB. Each StockTransactionLog is one product line of a document,
 * tagged with a StockTransactionLogTypeEnum value and the document's id. It holds the product,
 * unit and stock, with their names stored beside their ids, and the quantity, expiry and date.
 * Type is a plain string compared by value.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Mongo.Precalculated.StockTransaction
{
    // The document kinds that move stock; a log line's Type.
    public static class StockTransactionLogTypeEnum
    {
        public const string StockIncoming = "StockIncoming";
        public const string StockOutcoming = "StockOutcoming";
        /// <summary>
        /// A transfer has separate From and To kinds, so it can be logged both against the stock it
        /// leaves and against the stock it enters.
        /// </summary>
        public const string StockTransferFrom = "StockTransferFrom";
        public const string StockTransferTo = "StockTransferTo";
        public const string SalesBill = "SalesBill";
        public const string ReturnedSalesBill = "ReturnedSalesBill";
        public const string PurchaseInvoice = "PurchaseInvoice";
        public const string ReturnedPurchaseInvoice = "ReturnedPurchaseInvoice";
        public const string HandlerAssay = "HandlerAssay";
        public const string SecuritAssay = "SecuritAssay";
    }

    // One product line of a stock document (Id is the document's id, Type its kind).
    public class StockTransactionLog
    {
        [BsonId]
        public ObjectId LogId { get; set; }
        [BsonElement("clientId")]
        public int ClientId { get; set; }
        [BsonElement("type")]
        public string Type { get; set; } = "";
        /// <summary>
        /// The source document's int id, stored as "id" and distinct from the ObjectId _id held in
        /// LogId.
        /// </summary>
        [BsonElement("id")]
        public int Id { get; set; }
        [BsonElement("productId")]
        public int ProductId { get; set; }
        [BsonElement("productName")]
        public string? ProductName { get; set; }
        [BsonElement("productUnitId")]
        public int ProductUnitId { get; set; }
        [BsonElement("unitName")]
        public string? UnitName { get; set; }
        [BsonElement("clientStockId")]
        public int ClientStockId { get; set; }
        [BsonElement("stockName")]
        public string? StockName { get; set; }
        /// <summary>
        /// Quantity is a double here, while the SQL item lines keep Count as a float.
        /// </summary>
        [BsonElement("quantity")]
        public double Quantity { get; set; }
        [BsonElement("expirationDate")]
        public DateTime? ExpirationDate { get; set; }
        [BsonElement("date")]
        public DateTime Date { get; set; }
        [BsonElement("notes")]
        public string? Notes { get; set; }
    }
}
