/*
 * MongoDB balance documents, each holding one stock's quantity of one product. The stock, product
 * and category names sit beside their ids, with an embedded list of counts per unit and the
 * creation and modification times.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Mongo.Precalculated.StockTransaction
{
    // Quantity (in the product's smallest unit) held per client, stock, product and expiry date.
    public class StockTransactionStatistics
    {
        [BsonId]
        public ObjectId Id { get; set; }
        [BsonElement("clientId")]
        public int ClientId { get; set; }
        [BsonElement("clientStockId")]
        public int ClientStockId { get; set; }
        [BsonElement("clientStockName")]
        public string? ClientStockName { get; set; }
        [BsonElement("productId")]
        public int ProductId { get; set; }
        [BsonElement("productName")]
        public string? ProductName { get; set; }
        [BsonElement("productCategoryId")]
        public int? ProductCategoryId { get; set; }
        [BsonElement("productCategoryName")]
        public string? ProductCategoryName { get; set; }
        /// <summary>
        /// A null expiry date is a key value of its own, so stock with no expiry is counted apart
        /// from dated stock.
        /// </summary>
        [BsonElement("expirationDate")]
        public DateTime? ExpirationDate { get; set; }
        [BsonElement("quantity")]
        public double Quantity { get; set; }
        /// <summary>
        /// The units are embedded in the document; each unit's count is a decimal, while Quantity
        /// is a double.
        /// </summary>
        [BsonElement("units")]
        public ICollection<StockTransactionStatisticsUnit> Units { get; set; } = new List<StockTransactionStatisticsUnit>();
        [BsonElement("createdDate")]
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// ModifiedDate is nullable, unlike CreatedDate.
        /// </summary>
        [BsonElement("modifiedDate")]
        public DateTime? ModifiedDate { get; set; }
    }

    public class StockTransactionStatisticsUnit
    {
        [BsonElement("unitId")]
        public int UnitId { get; set; }
        [BsonElement("unitName")]
        public string? UnitName { get; set; }
        [BsonElement("count")]
        public decimal Count { get; set; }
    }
}
