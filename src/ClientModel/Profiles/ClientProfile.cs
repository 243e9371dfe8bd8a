/*
 * AutoMapper maps between client entities and their view models. Currency, money transaction and
 * transaction category go both ways, while Client maps only from the entity to ClientViewModel.
 */
using AutoMapper;
using Core.Model.ClientSection;
using ClientModel.ClientSection;
using Model.ClientSection;

namespace ClientModel.Profiles
{
    public class ClientProfile : Profile
    {
        public ClientProfile()
        {
            CreateMap<ClientCurrency, ClientCurrencyViewModel>().ReverseMap();
            CreateMap<Client, ClientViewModel>();
            CreateMap<ClientMoneyTransaction, ClientMoneyTransactionViewModel>().ReverseMap();
            CreateMap<ClientMoneyTransactionCategory, ClientMoneyTransactionCategoryViewModel>().ReverseMap();
        }
    }
}
