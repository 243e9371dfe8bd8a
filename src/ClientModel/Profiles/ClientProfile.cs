using AutoMapper;
using ClientModel.ClientSection;
using Model.ClientSection;

namespace ClientModel.Profiles
{
    public class ClientProfile : Profile
    {
        public ClientProfile()
        {
            CreateMap<ClientCurrency, ClientCurrencyViewModel>().ReverseMap();
        }
    }
}
