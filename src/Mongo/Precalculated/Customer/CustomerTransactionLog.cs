/*
 * Customer account statement lines stored in MongoDB. Each CustomerTransactionLog records one
 * document of a kind from CustomerTransactionLogTypeEnum, with credit, debit, balance and date,
 * and embeds the customer and the product lines involved. Type is a free string, so a value
 * outside the constants is still stored.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Mongo.Precalculated.Customer
{
    // The document kinds of a customer's account; a log line's Type.
    public static class CustomerTransactionLogTypeEnum
    {
        public const string SalesBill = "SalesBill";
        public const string ReturnedSalesBill = "ReturnedSalesBill";
        public const string CustomerBankCheck = "CustomerBankCheck";
        public const string CashPayment = "CashPayment";
        public const string VisaPayment = "VisaPayment";
    }

    // One line of a customer's account statement (Id is the document's id, Type its kind).
    public class CustomerTransactionLog
    {
        [BsonId]
        public ObjectId CustomerTransactionLogId { get; set; }
        /// <summary>
        /// This int is stored as "id", apart from the ObjectId _id above; together with Type it
        /// names the source document.
        /// </summary>
        [BsonElement("id")]
        public int Id { get; set; }
        [BsonElement("type")]
        public string Type { get; set; } = "";
        [BsonElement("code")]
        public int Code { get; set; }
        [BsonElement("clientId")]
        public int ClientId { get; set; }
        /// <summary>
        /// The customer is embedded as a subdocument and starts as a new instance, so a freshly
        /// built log never has a null customer.
        /// </summary>
        [BsonElement("customer")]
        public CustomerMongo Customer { get; set; } = new();
        /// <summary>
        /// Credit, Debit and Balance are floats, so large sums are subject to single-precision
        /// rounding.
        /// </summary>
        [BsonElement("credit")]
        public float Credit { get; set; }
        [BsonElement("debit")]
        public float Debit { get; set; }
        [BsonElement("balance")]
        public float Balance { get; set; }
        [BsonElement("date")]
        public DateTime Date { get; set; }
        [BsonElement("notes")]
        public string? Notes { get; set; }
        /// <summary>
        /// Product lines are embedded in this same document; the list starts empty rather than
        /// null.
        /// </summary>
        [BsonElement("products")]
        public List<CustomerTransactionProductLog> Products { get; set; } = new();
    }

    public class CustomerTransactionProductLog
    {
        [BsonElement("productId")]
        public int ProductId { get; set; }
        [BsonElement("productUnitId")]
        public int ProductUnitId { get; set; }
        [BsonElement("productCategoryId")]
        public int? ProductCategoryId { get; set; }
        [BsonElement("productCategoryName")]
        public string? ProductCategoryName { get; set; }
        [BsonElement("barCode")]
        public string? BarCode { get; set; }
        [BsonElement("code")]
        public int Code { get; set; }
        [BsonElement("name")]
        public string Name { get; set; } = "";
        [BsonElement("unitName")]
        public string? UnitName { get; set; }
        /// <summary>
        /// Count, price, discount and VAT are stored per line as given; nothing here multiplies
        /// them into a line total.
        /// </summary>
        [BsonElement("count")]
        public float Count { get; set; }
        [BsonElement("itemPrice")]
        public float ItemPrice { get; set; }
        [BsonElement("itemDiscount")]
        public float ItemDiscount { get; set; }
        [BsonElement("itemVat")]
        public float ItemVat { get; set; }
        [BsonElement("expirationDate")]
        public DateTime? ExpirationDate { get; set; }
        [BsonElement("notes")]
        public string? Notes { get; set; }
    }
}
