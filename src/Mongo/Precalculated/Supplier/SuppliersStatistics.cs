/*
 * Precalculated supplier figures in MongoDB. The supplier's name, code, contact details and
 * company are stored beside float totals for money in, money out and bank cheques, a balance, and
 * that balance written in words. The namespace is Mongo.Precalculated, not a Supplier
 * sub-namespace like its neighbours.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Mongo.Precalculated
{
    // A supplier's totals and balance.
    public class SuppliersStatistics
    {
        [BsonId]
        public ObjectId StatisticsId { get; set; }
        [BsonElement("clientId")]
        public int ClientId { get; set; }
        [BsonElement("supplierId")]
        public int SupplierId { get; set; }
        /// <summary>
        /// Name is stored under "supplierName", not "name".
        /// </summary>
        [BsonElement("supplierName")]
        public string Name { get; set; } = "";
        [BsonElement("code")]
        public int Code { get; set; }
        [BsonElement("mobile")]
        public string? Mobile { get; set; }
        [BsonElement("email")]
        public string? Email { get; set; }
        [BsonElement("supplierCompanyId")]
        public int? SupplierCompanyId { get; set; }
        [BsonElement("companyName")]
        public string? CompanyName { get; set; }
        [BsonElement("totalIn")]
        public float TotalIn { get; set; }
        [BsonElement("totalOut")]
        public float TotalOut { get; set; }
        [BsonElement("totalBankCheck")]
        public float TotalBankCheck { get; set; }
        [BsonElement("balance")]
        public float Balance { get; set; }
        /// <summary>
        /// Kept as a separate string; nothing here keeps it in step with Balance.
        /// </summary>
        [BsonElement("balanceByWords")]
        public string? BalanceByWords { get; set; }
    }
}
