/*
 * AutoMapper maps for client users, their refresh tokens and client modules, each defined only
 * from the entity to the view model or DTO.
 */
using AutoMapper;
using ClientModel.ClientUserSection;
using ClientModel.ClientUserSection.ViewModels;
using Model.ClientUserSection;

namespace ClientModel.Profiles
{
    public class ClientUserProfile : Profile
    {
        public ClientUserProfile()
        {
            CreateMap<ClientUser, ClientUserViewModel>();
            CreateMap<ClientUserRefreshToken, RefreshTokenDto>();
            CreateMap<ClientModule, ClientUserClientModuleViewModel>();
        }
    }
}
