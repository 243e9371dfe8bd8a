/*
 * The shared shape of the segments' assays and of the rows their views return. BaseAssay is
 * inherited by the four assay entities, and each adds its own id, price list and item sets.
 * SV_Assay is the base of the four keyless view rows: it repeats the assay's fields flat and adds
 * the customer and seller names. SV_AssayConfiguration maps all four rows to their views in one
 * class.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Model.CustomerSection;
using Model.EldalioSection.HandlerSegment.SqlView;
using Model.EldalioSection.RSSegment.SqlView;
using Model.EldalioSection.SecuritSegment.SqlView;
using Model.EldalioSection.UPVCSegment.SqlView;
using Model.SellerSection;

namespace Model.EldalioSection
{
    // What every segment's assay (a priced quotation for a customer) holds besides its items.
    public abstract class BaseAssay : BaseClientEntity
    {
        public int ClientBranchId { get; set; }
        public int CustomerId { get; set; }
        public Customer? Customer { get; set; }
        public int? SellerId { get; set; }
        public Seller? Seller { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string? Notes { get; set; }
        public decimal ProfitRatio { get; set; }
        public decimal TotalProductCost { get; set; }
        public decimal TotalExpenses { get; set; }
    }

    // A row of an SV_*Assay view: the assay, its customer and seller; Notes is the notes' shadow text.
    public abstract class SV_Assay
    {
        /// <summary>
        /// ClientId is declared on the view row itself because SV_Assay has no base class.
        /// </summary>
        public int ClientId { get; set; }
        public int Code { get; set; }
        public int ClientBranchId { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string? Notes { get; set; }
        public int CustomerId { get; set; }
        public string? CustomerName { get; set; }
        public int? SellerId { get; set; }
        public string? SellerName { get; set; }
        public decimal ProfitRatio { get; set; }
        public decimal TotalProductCost { get; set; }
        public decimal TotalExpenses { get; set; }
    }

    /// <summary>
    /// One class configures all four view types. Each Configure overload marks its type keyless and
    /// binds it to its view, so EF can read these rows but never tracks, updates or deletes them.
    /// </summary>
    public class SV_AssayConfiguration : IEntityTypeConfiguration<SV_HandlerAssay>, IEntityTypeConfiguration<SV_RSAssay>,
        IEntityTypeConfiguration<SV_SecuritAssay>, IEntityTypeConfiguration<SV_UPVCAssay>
    {
        public void Configure(EntityTypeBuilder<SV_HandlerAssay> builder) => builder.HasNoKey().ToView("SV_HandlerAssay");
        public void Configure(EntityTypeBuilder<SV_RSAssay> builder) => builder.HasNoKey().ToView("SV_RSAssay");
        public void Configure(EntityTypeBuilder<SV_SecuritAssay> builder) => builder.HasNoKey().ToView("SV_SecuritAssay");
        public void Configure(EntityTypeBuilder<SV_UPVCAssay> builder) => builder.HasNoKey().ToView("SV_UPVCAssay");
    }
}
