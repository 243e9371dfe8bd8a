/*
 * Assay sets on SqlContext for the Handler, RS, Securit and UPVC segments: each segment has its
 * assays and an SV_ set, Handler, RS and Securit also have item sets, and Handler and Securit have
 * per-product assay sets. The UPVC item set is declared in SqlContext.EldalioSection.cs. Because
 * both are parts of one partial class, the model comes out the same.
 */
using Microsoft.EntityFrameworkCore;
using Model.EldalioSection.HandlerSegment.Assay;
using Model.EldalioSection.HandlerSegment.SqlView;
using Model.EldalioSection.RSSegment.Assay;
using Model.EldalioSection.RSSegment.SqlView;
using Model.EldalioSection.SecuritSegment.Assay;
using Model.EldalioSection.SecuritSegment.SqlView;
using Model.EldalioSection.UPVCSegment.Assay;
using Model.EldalioSection.UPVCSegment.SqlView;

namespace Model
{
    public partial class SqlContext
    {
        /// <summary>
        /// Property names keep their spelling (HandlerAssaies, RSAssaies and so on), and code must
        /// use them as written.
        /// </summary>
        public DbSet<HandlerAssay> HandlerAssaies { get; set; }
        public DbSet<HandlerAssayItem> HandlerAssayItems { get; set; }
        public DbSet<HandlerProductAssay> HandlerProductAssaies { get; set; }
        public DbSet<SV_HandlerAssay> SV_HandlerAssay { get; set; }

        public DbSet<RSAssay> RSAssaies { get; set; }
        public DbSet<RSAssayItem> RSAssayItems { get; set; }
        public DbSet<SV_RSAssay> SV_RSAssay { get; set; }

        public DbSet<SecuritAssay> SecuritAssaies { get; set; }
        public DbSet<SecuritAssayItem> SecuritAssayItems { get; set; }
        public DbSet<SecuritProductAssay> SecuritProductAssaies { get; set; }
        public DbSet<SV_SecuritAssay> SV_SecuritAssay { get; set; }

        public DbSet<UPVCAssay> UPVCAssaies { get; set; }
        public DbSet<SV_UPVCAssay> SV_UPVCAssay { get; set; }
    }
}
