/*
 * AutoMapper maps for the four Eldalio segments, Handler, RS, Securit and UPVC, plus the assay
 * status. Each segment has a price list with its items, a set of settings lookups, and an assay
 * with its items. Handler and Securit also have product-level price list items and product assays.
 * Every table type maps both ways through ReverseMap, while every SV_ view type gets only a map
 * from the view to its view model.
 */
using AutoMapper;
using ClientModel.EldalioSection;
using ClientModel.EldalioSection.HandlerSegment.Assay;
using ClientModel.EldalioSection.HandlerSegment.HandlerSettings;
using ClientModel.EldalioSection.HandlerSegment.PriceList;
using ClientModel.EldalioSection.HandlerSegment.SqlView;
using ClientModel.EldalioSection.RSSegment.Assay;
using ClientModel.EldalioSection.RSSegment.PriceList;
using ClientModel.EldalioSection.RSSegment.RSSettings;
using ClientModel.EldalioSection.RSSegment.SqlView;
using ClientModel.EldalioSection.SecuritSegment.Assay;
using ClientModel.EldalioSection.SecuritSegment.PriceList;
using ClientModel.EldalioSection.SecuritSegment.SecuritSettings;
using ClientModel.EldalioSection.SecuritSegment.SqlView;
using ClientModel.EldalioSection.UPVCSegment.Assay;
using ClientModel.EldalioSection.UPVCSegment.PriceList;
using ClientModel.EldalioSection.UPVCSegment.SqlView;
using ClientModel.EldalioSection.UPVCSegment.UPVCSettings;
using Model.EldalioSection;
using Model.EldalioSection.HandlerSegment.Assay;
using Model.EldalioSection.HandlerSegment.HandlerSettings;
using Model.EldalioSection.HandlerSegment.PriceList;
using Model.EldalioSection.HandlerSegment.SqlView;
using Model.EldalioSection.RSSegment.Assay;
using Model.EldalioSection.RSSegment.PriceList;
using Model.EldalioSection.RSSegment.RSSettings;
using Model.EldalioSection.RSSegment.SqlView;
using Model.EldalioSection.SecuritSegment.Assay;
using Model.EldalioSection.SecuritSegment.PriceList;
using Model.EldalioSection.SecuritSegment.SecuritSettings;
using Model.EldalioSection.SecuritSegment.SqlView;
using Model.EldalioSection.UPVCSegment.Assay;
using Model.EldalioSection.UPVCSegment.PriceList;
using Model.EldalioSection.UPVCSegment.SqlView;
using Model.EldalioSection.UPVCSegment.UPVCSettings;

namespace ClientModel.Profiles
{
    public class EldalioProfile : Profile
    {
        public EldalioProfile()
        {
            CreateMap<AssayStatus, AssayStatusViewModel>().ReverseMap();

            // Mapping the item types alongside the list lets AutoMapper convert a nested item
            // collection on a price list with these same maps.
            CreateMap<HandlerPriceList, HandlerPriceListViewModel>().ReverseMap();
            CreateMap<HandlerPriceListItem, HandlerPriceListItemViewModel>().ReverseMap();
            CreateMap<HandlerProductPriceListItem, HandlerProductPriceListItemViewModel>().ReverseMap();
            // SV_HandlerPriceList has no reverse map, so mapping its view model back to the view
            // type would fail for lack of a configured map.
            CreateMap<SV_HandlerPriceList, SV_HandlerPriceListViewModel>();
            CreateMap<HandlerUnit, HandlerUnitViewModel>().ReverseMap();

            // RS has no product-level price list item, only the list, its items, and settings
            // lookups for units, unit types, motor, remote and upload types.
            CreateMap<RSPriceList, RSPriceListViewModel>().ReverseMap();
            CreateMap<RSPriceListItem, RSPriceListItemViewModel>().ReverseMap();
            CreateMap<SV_RSPriceList, SV_RSPriceListViewModel>();
            CreateMap<RSUnit, RSUnitViewModel>().ReverseMap();
            CreateMap<RSUnitType, RSUnitTypeViewModel>().ReverseMap();
            CreateMap<RSMotorType, RSMotorTypeViewModel>().ReverseMap();
            CreateMap<RSRemoteType, RSRemoteTypeViewModel>().ReverseMap();
            CreateMap<RSUploadType, RSUploadTypeViewModel>().ReverseMap();

            // Securit follows the Handler layout, with product-level items, and adds its own unit,
            // unit type, color and glass type lookups.
            CreateMap<SecuritPriceList, SecuritPriceListViewModel>().ReverseMap();
            CreateMap<SecuritPriceListItem, SecuritPriceListItemViewModel>().ReverseMap();
            CreateMap<SecuritProductPriceListItem, SecuritProductPriceListItemViewModel>().ReverseMap();
            CreateMap<SV_SecuritPriceList, SV_SecuritPriceListViewModel>();
            CreateMap<SecuritUnit, SecuritUnitViewModel>().ReverseMap();
            CreateMap<SecuritUnitType, SecuritUnitTypeViewModel>().ReverseMap();
            CreateMap<SecuritColor, SecuritColorViewModel>().ReverseMap();
            CreateMap<SecuritGlassType, SecuritGlassTypeViewModel>().ReverseMap();
            // AccessoriesStairs sits with the Securit lookups and maps both ways like them.
            CreateMap<AccessoriesStairs, AccessoriesStairsViewModel>().ReverseMap();

            // UPVC follows the RS layout without product-level items, with lookups for units, unit
            // types, colors and glass types plus SilkType and AsbisarType.
            CreateMap<UPVCPriceList, UPVCPriceListViewModel>().ReverseMap();
            CreateMap<UPVCPriceListItem, UPVCPriceListItemViewModel>().ReverseMap();
            CreateMap<SV_UPVCPriceList, SV_UPVCPriceListViewModel>();
            CreateMap<UPVCUnit, UPVCUnitViewModel>().ReverseMap();
            CreateMap<UPVCUnitType, UPVCUnitTypeViewModel>().ReverseMap();
            CreateMap<UPVCUnitColor, UPVCUnitColorViewModel>().ReverseMap();
            CreateMap<UPVCGlassType, UPVCGlassTypeViewModel>().ReverseMap();
            CreateMap<SilkType, SilkTypeViewModel>().ReverseMap();
            CreateMap<AsbisarType, AsbisarTypeViewModel>().ReverseMap();

            // Assays repeat the price list pattern per segment: assay and item both ways, product
            // assays only for Handler and Securit, and a one-way SV_ map for each segment.
            CreateMap<HandlerAssay, HandlerAssayViewModel>().ReverseMap();
            CreateMap<HandlerAssayItem, HandlerAssayItemViewModel>().ReverseMap();
            CreateMap<HandlerProductAssay, HandlerProductAssayViewModel>().ReverseMap();
            CreateMap<SV_HandlerAssay, SV_HandlerAssayViewModel>();
            CreateMap<RSAssay, RSAssayViewModel>().ReverseMap();
            CreateMap<RSAssayItem, RSAssayItemViewModel>().ReverseMap();
            CreateMap<SV_RSAssay, SV_RSAssayViewModel>();
            CreateMap<SecuritAssay, SecuritAssayViewModel>().ReverseMap();
            CreateMap<SecuritAssayItem, SecuritAssayItemViewModel>().ReverseMap();
            CreateMap<SecuritProductAssay, SecuritProductAssayViewModel>().ReverseMap();
            CreateMap<SV_SecuritAssay, SV_SecuritAssayViewModel>();
            CreateMap<UPVCAssay, UPVCAssayViewModel>().ReverseMap();
            CreateMap<UPVCAssayItem, UPVCAssayItemViewModel>().ReverseMap();
            CreateMap<SV_UPVCAssay, SV_UPVCAssayViewModel>();
        }
    }
}
