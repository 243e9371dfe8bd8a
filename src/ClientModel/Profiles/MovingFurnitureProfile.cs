/*
 * AutoMapper maps for moving-furniture requests, their items, price lists and lookups. The request
 * maps are written out in each direction. The entity-to-view-model map flattens link rows into id
 * lists and sums the payments. The view-model-to-entity map rebuilds the link rows from those ids
 * through the int-to-link maps below.
 */
using AutoMapper;
using ClientModel.MovingFurnitureSection;
using ClientModel.MovingFurnitureSection.Lookup;
using ClientModel.ShipmentSection;
using Model.MovingFurnitureSection;
using Model.MovingFurnitureSection.Lookup;
using Model.ShipmentSection;

namespace ClientModel.Profiles
{
    public class MovingFurnitureProfile : Profile
    {
        public MovingFurnitureProfile()
        {
            // The link lists travel as id lists; the items are written by the service itself.
            CreateMap<MovingFurniture, MovingFurnitureViewModel>()
                .ForMember(d => d.WorkerList, o => o.MapFrom(s => s.MovingFurnitureWorker.Select(w => w.WorkerId)))
                .ForMember(d => d.MachineList, o => o.MapFrom(s => s.MovingFurnitureMachine.Select(w => w.MachineId)))
                .ForMember(d => d.AdditionalCostList, o => o.MapFrom(s => s.MovingFurnitureAdditionalCost.Select(w => w.AdditionalCostId)))
                .ForMember(d => d.ShipmentCostList, o => o.MapFrom(s => s.MovingFurnitureShipmentCost.Select(w => w.ShipmentCostId)))
                .ForMember(d => d.TotalPay, o => o.MapFrom(s => s.MovingFurniturePayment.Sum(p => p.Paid)));
            // A null id list is replaced by an empty one, so WorkerList [3, 7] yields two
            // MovingFurnitureWorker rows with WorkerId 3 and 7, and null yields none.
            CreateMap<MovingFurnitureViewModel, MovingFurniture>()
                .ForMember(d => d.MovingFurnitureItem, o => o.Ignore())
                .ForMember(d => d.MovingFurnitureWorker, o => o.MapFrom(s => s.WorkerList ?? new List<int>()))
                .ForMember(d => d.MovingFurnitureMachine, o => o.MapFrom(s => s.MachineList ?? new List<int>()))
                .ForMember(d => d.MovingFurnitureAdditionalCost, o => o.MapFrom(s => s.AdditionalCostList ?? new List<int>()))
                .ForMember(d => d.MovingFurnitureShipmentCost, o => o.MapFrom(s => s.ShipmentCostList ?? new List<int>()));
            // Each int becomes a new link row; only the id member gets an explicit rule in these
            // maps.
            CreateMap<int, MovingFurnitureWorker>().ForMember(d => d.WorkerId, o => o.MapFrom(s => s));
            CreateMap<int, MovingFurnitureMachine>().ForMember(d => d.MachineId, o => o.MapFrom(s => s));
            CreateMap<int, MovingFurnitureAdditionalCost>().ForMember(d => d.AdditionalCostId, o => o.MapFrom(s => s));
            CreateMap<int, MovingFurnitureShipmentCost>().ForMember(d => d.ShipmentCostId, o => o.MapFrom(s => s));
            CreateMap<MovingFurnitureItem, MovingFurnitureItemViewModel>();
            // FurnitureType is ignored, so the entity gets only FurnitureTypeId from the view
            // model, never a FurnitureType object.
            CreateMap<MovingFurnitureItemViewModel, MovingFurnitureItem>().ForMember(d => d.FurnitureType, o => o.Ignore());
            CreateMap<MovingFurniturePriceList, MovingFurniturePriceListViewModel>().ReverseMap();
            CreateMap<MovingFurniturePriceListItem, MovingFurniturePriceListItemViewModel>().ReverseMap();

            CreateMap<Worker, WorkerViewModel>().ReverseMap();
            CreateMap<Machine, MachineViewModel>().ReverseMap();
            CreateMap<FurnitureType, FurnitureTypeViewModel>().ReverseMap();
            CreateMap<MovingFurnitureStatus, MovingFurnitureStatusViewModel>();
            CreateMap<ShipmentCost, ShipmentCostViewModel>().ReverseMap();
            CreateMap<AdditionalCost, ClientModel.ShipmentSection.AdditionalCostViewModel>().ReverseMap();
            // The Lookup subclass gets its own map, since AutoMapper looks maps up by the exact
            // source and destination types.
            CreateMap<AdditionalCost, ClientModel.MovingFurnitureSection.Lookup.AdditionalCostViewModel>().ReverseMap();
        }
    }
}
