/*
 * Read-only rows of the four segments' price-list views, and the one class that maps them.
 * SV_PriceList declares the shared columns, and each segment subclass adds its own list id.
 * SV_PriceListConfiguration marks every subclass keyless and binds it to its view by name. Because
 * the types are keyless, EF can query them but never tracks, updates or deletes through them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Model.EldalioSection.HandlerSegment.SqlView;
using Model.EldalioSection.RSSegment.SqlView;
using Model.EldalioSection.SecuritSegment.SqlView;
using Model.EldalioSection.UPVCSegment.SqlView;

namespace Model.EldalioSection
{
    // The columns the SV_*PriceList(s) views give: the list, its notes' shadow text and its supplier.
    public abstract class SV_PriceList
    {
        /// <summary>
        /// Declared here because SV_PriceList has no base class.
        /// </summary>
        public int ClientId { get; set; }
        public int Code { get; set; }
        public DateTime CreatedDate { get; set; }
        /// <summary>
        /// Unlike SV_Assay, this row has both Notes and a separate SearchNotes column from the
        /// view.
        /// </summary>
        public string? Notes { get; set; }
        public string? SearchNotes { get; set; }
        public int SupplierId { get; set; }
        public int SupplierCode { get; set; }
        public string? SupplierName { get; set; }
        public string? Position { get; set; }
        /// <summary>
        /// Nullable, and so is the company name, so a row can come back with no company.
        /// </summary>
        public int? SupplierCompanyId { get; set; }
        public string? SupplierCompanyName { get; set; }
    }

    /// <summary>
    /// Each overload binds one type to the literal view name passed to ToView, which EF uses as is
    /// in the SQL it generates.
    /// </summary>
    public class SV_PriceListConfiguration : IEntityTypeConfiguration<SV_HandlerPriceList>, IEntityTypeConfiguration<SV_RSPriceList>,
        IEntityTypeConfiguration<SV_SecuritPriceList>, IEntityTypeConfiguration<SV_UPVCPriceList>
    {
        public void Configure(EntityTypeBuilder<SV_HandlerPriceList> builder) => builder.HasNoKey().ToView("SV_HandlerPriceLists");
        public void Configure(EntityTypeBuilder<SV_RSPriceList> builder) => builder.HasNoKey().ToView("SV_RSPriceLists");
        public void Configure(EntityTypeBuilder<SV_SecuritPriceList> builder) => builder.HasNoKey().ToView("SV_SecuritPriceLists");
        public void Configure(EntityTypeBuilder<SV_UPVCPriceList> builder) => builder.HasNoKey().ToView("SV_UPVCPriceList");
    }
}

namespace Model.EldalioSection.HandlerSegment.SqlView
{
    public class SV_HandlerPriceList : SV_PriceList
    {
        public int HandlerPriceListId { get; set; }
    }
}

namespace Model.EldalioSection.RSSegment.SqlView
{
    public class SV_RSPriceList : SV_PriceList
    {
        public int RSPriceListId { get; set; }
    }
}

namespace Model.EldalioSection.SecuritSegment.SqlView
{
    public class SV_SecuritPriceList : SV_PriceList
    {
        public int SecuritPriceListId { get; set; }
    }
}

namespace Model.EldalioSection.UPVCSegment.SqlView
{
    public class SV_UPVCPriceList : SV_PriceList
    {
        public int UPVCPriceListId { get; set; }
    }
}
