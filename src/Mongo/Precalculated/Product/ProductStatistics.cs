/*
 * Precalculated price figures per client and product, kept in MongoDB. ProductStatistics embeds
 * one PriceType for purchases and one for sales, each holding the minimum, average, maximum, first
 * and last price and a movement count. PriceLog is a plain record of one document's small-unit
 * price for a product on a date.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Mongo.Precalculated.Product
{
    // A product's precalculated purchase and sales prices (per small unit), kept in "ProductStatistics".
    public class ProductStatistics
    {
        [BsonId]
        public ObjectId Id { get; set; }
        [BsonElement("clientId")]
        public int ClientId { get; set; }
        [BsonElement("productId")]
        public int ProductId { get; set; }
        [BsonElement("name")]
        public string? Name { get; set; }
        [BsonElement("code")]
        public int Code { get; set; }
        [BsonElement("barCode")]
        public string? BarCode { get; set; }
        /// <summary>
        /// Unlike the fields above, the two price blocks and every PriceType member have no
        /// BsonElement, so they are stored under their C# property names.
        /// </summary>
        public PriceType PurchasePrice { get; set; } = new();
        public PriceType SalesPrice { get; set; } = new();
    }

    public class PriceType
    {
        public double Minimum { get; set; }
        public double Average { get; set; }
        public double Maximum { get; set; }
        public int MovementsNumber { get; set; }
        public double LastPrice { get; set; }
        public double FirstPrice { get; set; }
    }

    public class PriceLog
    {
        public int Id { get; set; }
        public int Code { get; set; }
        public double SmallUnitPrice { get; set; }
        public int ProductId { get; set; }
        public DateTime Date { get; set; }
    }
}
