/*
 * AutoMapper maps for suppliers, supplier companies, supplier money transactions and supplier bank
 * checks, each both ways between entity and view model.
 */
using AutoMapper;
using ClientModel.SupplierSection;
using Model.SupplierSection;

namespace ClientModel.Profiles
{
    public class SupplierProfile : Profile
    {
        public SupplierProfile()
        {
            CreateMap<Supplier, SupplierViewModel>().ReverseMap();
            CreateMap<SupplierCompany, SupplierCompanyViewModel>().ReverseMap();
            CreateMap<SupplierMoneyTransaction, SupplierMoneyTransactionViewModel>().ReverseMap();
            CreateMap<SupplierBankCheck, SupplierBankCheckViewModel>().ReverseMap();
        }
    }
}
