/*
 * Shapes a customer's precalculated totals and balance as a MongoDB document for one client. The
 * customer's own fields are embedded in it as a CustomerMongo subdocument under "customer". Each
 * property is stored under the camel-case name given in its BsonElement attribute, so a C#
 * property can be renamed freely, but changing an attribute's name leaves existing documents'
 * fields unmatched.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Mongo.Precalculated.Customer
{
    // The customer as it is copied into the precalculated documents.
    public class CustomerMongo
    {
        [BsonElement("customerId")]
        public int CustomerId { get; set; }
        [BsonElement("name")]
        public string Name { get; set; } = "";
        [BsonElement("code")]
        public int Code { get; set; }
        [BsonElement("mobile")]
        public string? Mobile { get; set; }
        [BsonElement("email")]
        public string? Email { get; set; }
        [BsonElement("genderId")]
        public int? GenderId { get; set; }
    }

    // A customer's totals and balance.
    public class CustomerStatistics
    {
        /// <summary>
        /// This maps to Mongo's _id; an ObjectId left empty on insert is generated by the driver.
        /// </summary>
        [BsonId]
        public ObjectId StatisticsId { get; set; }
        [BsonElement("clientId")]
        public int ClientId { get; set; }
        [BsonElement("customer")]
        public CustomerMongo Customer { get; set; } = new();
        [BsonElement("previousDebt")]
        public float PreviousDebt { get; set; }
        [BsonElement("totalPayCash")]
        public float TotalPayCash { get; set; }
        [BsonElement("totalPayVisa")]
        public float TotalPayVisa { get; set; }
        [BsonElement("salesBillCount")]
        public int SalesBillCount { get; set; }
        [BsonElement("salesBillTotal")]
        public float SalesBillTotal { get; set; }
        [BsonElement("totalReturned")]
        public float TotalReturned { get; set; }
        [BsonElement("totalBankCheck")]
        public float TotalBankCheck { get; set; }
        [BsonElement("balance")]
        public float Balance { get; set; }
        [BsonElement("balanceByWords")]
        public string? BalanceByWords { get; set; }
    }
}
