/*
 * Maps sellers both ways between the entity and SellerViewModel.
 */
using AutoMapper;
using ClientModel.SellerSection;
using Model.SellerSection;

namespace ClientModel.Profiles
{
    public class SellerProfile : Profile
    {
        public SellerProfile()
        {
            CreateMap<Seller, SellerViewModel>().ReverseMap();
        }
    }
}
