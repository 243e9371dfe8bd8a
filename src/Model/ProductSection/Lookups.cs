/*
 * Named per-client lookups used by products and bills, plus a keyless read model over the
 * SV_ProductWithVat database view.
 */
namespace Model.ProductSection
{
    public class Unit : BaseClientEntity
    {
        public int UnitId { get; set; }
        public string Name { get; set; } = "";
    }

    public class ProductPriceType : BaseClientEntity
    {
        public int ProductPriceTypeId { get; set; }
        public string Name { get; set; } = "";
    }

    public class ProductCategory : BaseClientEntity
    {
        public int ProductCategoryId { get; set; }
        public string Name { get; set; } = "";
    }

    public class Manufacturer : BaseClientEntity
    {
        public int ManufacturerId { get; set; }
        public string Name { get; set; } = "";
    }

    // The SV_ProductWithVat view (Views/SV_ProductWithVat.sql): products with their category's name and units count.
    public class SV_ProductWithVat
    {
        /// <summary>
        /// Keyless (see SV_ProductWithVatConfiguration), so rows are never tracked and can't be
        /// saved. ClientId is a plain column here, so each query must filter by client itself.
        /// </summary>
        public int ProductId { get; set; }
        public int ClientId { get; set; }
        /// <summary>
        /// Product has no Code property, so this value comes from the view alone.
        /// </summary>
        public int Code { get; set; }
        public string Name { get; set; } = "";
        public string? BarCode { get; set; }
        public float Vat { get; set; }
        public int? ProductCategoryId { get; set; }
        public string? ProductCategory { get; set; }
        public int UnitsCount { get; set; }
    }
}
