/*
 * View models for products: a product with its units and price rows, a flat search result, a
 * per-unit price sheet, the search model, and the lookups for units, price types, manufacturers
 * and categories. ProductProfile maps most of them both ways, while ProductSimpleModel is only
 * filled from the SV_ProductWithVat view. Prices are tied to a product unit through ProductUnitId,
 * so each unit can carry its own set of prices per price type.
 */
using Core.Interface;

namespace ClientModel.ProductSection
{
    public class ProductViewModel : ICodeInterface
    {
        public int? ProductId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
        public string? BarCode { get; set; }
        public int? ProductCategoryId { get; set; }
        public float? PurchasePrice { get; set; }
        public float Vat { get; set; }
        public bool IsLock { get; set; }
        public List<ProductUnitViewModel>? ProductUnit { get; set; }
        public List<int>? ProductUnit_Delete { get; set; }
        public List<ProductPriceViewModel>? ProductPrice { get; set; }
        public List<int>? ProductPrice_Delete { get; set; }
    }

    public class ProductUnitViewModel
    {
        public int ProductUnitId { get; set; }
        public int? Code { get; set; }
        public int UnitId { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// Nullable double, so a unit line may carry no conversion factor at all.
        /// </summary>
        public double? ConversionFactor { get; set; }
    }

    public class ProductPriceViewModel
    {
        public int? ProductPriceId { get; set; }
        public int ProductUnitId { get; set; }
        public int ProductPriceTypeId { get; set; }
        /// <summary>
        /// Cost and SellingCommission are decimal, while PurchasePrice and Vat on the product are
        /// float.
        /// </summary>
        public decimal Cost { get; set; }
        public decimal SellingCommission { get; set; }
        public string? Color { get; set; }
    }

    // A product found by SearchByTrem (SV_ProductWithVat) with its units and, if asked, its prices.
    public class ProductSimpleModel
    {
        public int ProductId { get; set; }
        public int Code { get; set; }
        public string Name { get; set; } = "";
        public string? BarCode { get; set; }
        public float Vat { get; set; }
        public int? ProductCategoryId { get; set; }
        public string? ProductCategory { get; set; }
        /// <summary>
        /// Units and Prices are typed as object, so their shape is whatever the search code assigns
        /// to them.
        /// </summary>
        public object? Units { get; set; }
        public object? Prices { get; set; }
    }

    // The price sheet of one product: its units, each with its prices.
    public class ProductSheetViewModel
    {
        public int ProductId { get; set; }
        /// <summary>
        /// Starts as an empty list, so a sheet for a product with no units still has a list, just
        /// an empty one.
        /// </summary>
        public List<ProductSheetUnitViewModel> ProductUnit { get; set; } = new();
    }

    public class ProductSheetUnitViewModel
    {
        public int ProductUnitId { get; set; }
        public List<ProductPriceViewModel> ProductPrice { get; set; } = new();
    }

    /// <summary>
    /// Carries both Skip/Take and Page/RecordPerPage, each pair defaulting to the first 20 rows;
    /// which pair a query reads is up to the code that uses it.
    /// </summary>
    public class ProductSearchModel
    {
        public string? ProductName { get; set; }
        public string? BarCode { get; set; }
        public int? Code { get; set; }
        public int? ProductCategoryId { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; } = 20;
        public int Page { get; set; } = 1;
        public int RecordPerPage { get; set; } = 20;
    }

    public class UnitViewModel : ICodeInterface
    {
        public int UnitId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class ProductPriceTypeViewModel : ICodeInterface
    {
        public int ProductPriceTypeId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class ManufacturerViewModel : ICodeInterface
    {
        public int ManufacturerId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }

    public class ProductCategoryViewModel : ICodeInterface
    {
        public int ProductCategoryId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
    }
}
