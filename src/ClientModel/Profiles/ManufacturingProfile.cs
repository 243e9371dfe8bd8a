/*
 * Maps a manufacturing record and its input and output lines both ways; the line maps are what
 * AutoMapper uses for the nested input and output lists.
 */
using AutoMapper;
using ClientModel.ManufacturingSection;
using Model.ManufacturingSection;

namespace ClientModel.Profiles
{
    public class ManufacturingProfile : Profile
    {
        public ManufacturingProfile()
        {
            CreateMap<Manufacturing, ManufacturingViewModel>().ReverseMap();
            CreateMap<ManufacturingInput, ManufacturingInputViewModel>().ReverseMap();
            CreateMap<ManufacturingOutput, ManufacturingOutputViewModel>().ReverseMap();
        }
    }
}
