/*
 * Product sets on SqlContext, plus the mapping that binds SV_ProductWithVat to its database view.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Model.ProductSection;

namespace Model
{
    public partial class SqlContext
    {
        public DbSet<Product> Products { get; set; }
        public DbSet<ProductUnit> ProductUnits { get; set; }
        public DbSet<ProductPrice> ProductPrices { get; set; }
        public DbSet<Unit> Units { get; set; }
        public DbSet<ProductPriceType> ProductPriceTypes { get; set; }
        public DbSet<ProductCategory> ProductCategories { get; set; }
        public DbSet<Manufacturer> Manufacturers { get; set; }
        public DbSet<SV_ProductWithVat> SV_ProductWithVat { get; set; }
    }

    public class SV_ProductWithVatConfiguration : IEntityTypeConfiguration<SV_ProductWithVat>
    {
        /// <summary>
        /// HasNoKey keeps the rows untracked and read-only. ToView maps the type to an existing
        /// view, so migrations create no table for it.
        /// </summary>
        public void Configure(EntityTypeBuilder<SV_ProductWithVat> builder) => builder.HasNoKey().ToView("SV_ProductWithVat");
    }
}
