/*
 * A client's sellers. SalesBill links to them both through SellerId and through BasicEmployeeId.
 * GenderId has no navigation.
 */
namespace Model.SellerSection
{
    public class Seller : BaseClientEntity
    {
        public int SellerId { get; set; }
        public string Name { get; set; } = "";
        public string? Mobile { get; set; }
        public string? Email { get; set; }
        public int? GenderId { get; set; }
        public string? Notes { get; set; }
    }
}
