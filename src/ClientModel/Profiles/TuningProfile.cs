/*
 * AutoMapper maps for the place lookups (country, state, town, township) and HeardAboutUs, each
 * both ways between entity and view model.
 */
using AutoMapper;
using ClientModel.TuningSection;
using Model.TuningSection;

namespace ClientModel.Profiles
{
    public class TuningProfile : Profile
    {
        public TuningProfile()
        {
            CreateMap<Country, CountryViewModel>().ReverseMap();
            CreateMap<State, StateViewModel>().ReverseMap();
            CreateMap<Town, TownViewModel>().ReverseMap();
            CreateMap<Township, TownshipViewModel>().ReverseMap();
            CreateMap<HeardAboutUs, HeardAboutUsViewModel>().ReverseMap();
        }
    }
}
