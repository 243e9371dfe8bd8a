/*
 * AutoMapper maps for customers, their money transactions and bank checks, each both ways, plus a
 * one-way map from Customer to the CustomerMongo precalculated copy.
 */
using AutoMapper;
using ClientModel.CustomerSection;
using Model.CustomerSection;
using Mongo.Precalculated.Customer;

namespace ClientModel.Profiles
{
    public class CustomerProfile : Profile
    {
        public CustomerProfile()
        {
            CreateMap<Customer, CustomerViewModel>().ReverseMap();
            CreateMap<Customer, CustomerMongo>();
            CreateMap<CustomerMoneyTransaction, CustomerMoneyTransactionViewModel>().ReverseMap();
            CreateMap<CustomerBankCheck, CustomerBankCheckViewModel>().ReverseMap();
        }
    }
}
