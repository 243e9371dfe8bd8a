/*
 * A customer of a client, and the link rows that tie it to product price types, each holding the
 * customer id and a required ProductPriceType navigation.
 */
using Model.ProductSection;

namespace Model.CustomerSection
{
    public class Customer : BaseClientEntity
    {
        public int CustomerId { get; set; }
        public string Name { get; set; } = "";
        public string? Mobile { get; set; }
        public string? Email { get; set; }
        public string? Notes { get; set; }
        public int? GenderId { get; set; }
        public float PreviousDebt { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new customer can take links without a null check.
        /// </summary>
        public ICollection<CustomerProductPriceType> CustomerProductPriceType { get; set; } = new List<CustomerProductPriceType>();
    }

    public class CustomerProductPriceType
    {
        public int CustomerProductPriceTypeId { get; set; }
        public int CustomerId { get; set; }
        public int ProductPriceTypeId { get; set; }
        public ProductPriceType ProductPriceType { get; set; } = null!;
    }
}
