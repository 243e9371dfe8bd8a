/*
 * Price-list and settings sets on SqlContext for four segments (Handler, RS, Securit and UPVC),
 * plus the shared AssayStatus lookup. Each segment has a price list with its items, an SV_ set and
 * a unit set. The rest are that segment's own types: unit, motor, remote and upload types for RS;
 * unit types, colors and glass types for Securit; and unit types, colors, glass types, silk and
 * asbisar types for UPVC. All of these sets belong to the single SqlContext model along with the
 * other partial files.
 */
using Microsoft.EntityFrameworkCore;
using Model.EldalioSection;
using Model.EldalioSection.HandlerSegment.HandlerSettings;
using Model.EldalioSection.HandlerSegment.PriceList;
using Model.EldalioSection.HandlerSegment.SqlView;
using Model.EldalioSection.RSSegment.PriceList;
using Model.EldalioSection.RSSegment.RSSettings;
using Model.EldalioSection.RSSegment.SqlView;
using Model.EldalioSection.SecuritSegment.PriceList;
using Model.EldalioSection.SecuritSegment.SecuritSettings;
using Model.EldalioSection.SecuritSegment.SqlView;
using Model.EldalioSection.UPVCSegment.Assay;
using Model.EldalioSection.UPVCSegment.PriceList;
using Model.EldalioSection.UPVCSegment.SqlView;
using Model.EldalioSection.UPVCSegment.UPVCSettings;

namespace Model
{
    public partial class SqlContext
    {
        /// <summary>
        /// The only set here that isn't tied to one segment.
        /// </summary>
        public DbSet<AssayStatus> AssayStatuses { get; set; }

        public DbSet<HandlerPriceList> HandlerPriceLists { get; set; }
        public DbSet<HandlerPriceListItem> HandlerPriceListItems { get; set; }
        /// <summary>
        /// Only the Handler and Securit segments have per-product price list items.
        /// </summary>
        public DbSet<HandlerProductPriceListItem> HandlerProductPriceListItems { get; set; }
        public DbSet<SV_HandlerPriceList> SV_HandlerPriceLists { get; set; }
        public DbSet<HandlerUnit> HandlerUnits { get; set; }

        public DbSet<RSPriceList> RSPriceLists { get; set; }
        public DbSet<RSPriceListItem> RSPriceListItems { get; set; }
        public DbSet<SV_RSPriceList> SV_RSPriceLists { get; set; }
        public DbSet<RSUnit> RSUnits { get; set; }
        public DbSet<RSUnitType> RSUnitTypes { get; set; }
        public DbSet<RSMotorType> RSMotorTypes { get; set; }
        public DbSet<RSRemoteType> RSRemoteTypes { get; set; }
        public DbSet<RSUploadType> RSUploadTypes { get; set; }

        public DbSet<SecuritPriceList> SecuritPriceLists { get; set; }
        public DbSet<SecuritPriceListItem> SecuritPriceListItems { get; set; }
        public DbSet<SecuritProductPriceListItem> SecuritProductPriceListItems { get; set; }
        public DbSet<SV_SecuritPriceList> SV_SecuritPriceLists { get; set; }
        public DbSet<SecuritUnit> SecuritUnits { get; set; }
        public DbSet<SecuritUnitType> SecuritUnitTypes { get; set; }
        public DbSet<SecuritColor> SecuritColors { get; set; }
        public DbSet<SecuritGlassType> SecuritGlassTypes { get; set; }
        /// <summary>
        /// The property name is spelled AccessoriesStairss, and code must use it as written.
        /// </summary>
        public DbSet<AccessoriesStairs> AccessoriesStairss { get; set; }

        public DbSet<UPVCPriceList> UPVCPriceLists { get; set; }
        public DbSet<UPVCPriceListItem> UPVCPriceListItems { get; set; }
        /// <summary>
        /// Singular, unlike SV_RSPriceLists and SV_SecuritPriceLists, so callers must use this
        /// exact name.
        /// </summary>
        public DbSet<SV_UPVCPriceList> SV_UPVCPriceList { get; set; }
        public DbSet<UPVCUnit> UPVCUnits { get; set; }
        public DbSet<UPVCUnitType> UPVCUnitTypes { get; set; }
        public DbSet<UPVCUnitColor> UPVCUnitColors { get; set; }
        public DbSet<UPVCGlassType> UPVCGlassTypes { get; set; }
        public DbSet<SilkType> SilkTypes { get; set; }
        public DbSet<AsbisarType> AsbisarTypes { get; set; }
        /// <summary>
        /// An assay type from the UPVCSegment.Assay namespace, declared here rather than beside
        /// UPVCAssaies. Since both files are parts of one partial class, which file holds it
        /// changes nothing in the model.
        /// </summary>
        public DbSet<UPVCAssayItem> UPVCAssayItems { get; set; }
    }
}
