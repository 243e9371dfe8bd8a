/*
 * AutoMapper maps for products, their units and prices, and the unit, price type, manufacturer and
 * category lookups, all both ways. A one-way map fills ProductSimpleModel from the
 * SV_ProductWithVat view.
 */
using AutoMapper;
using ClientModel.ProductSection;
using Model.ProductSection;

namespace ClientModel.Profiles
{
    public class ProductProfile : Profile
    {
        public ProductProfile()
        {
            CreateMap<Product, ProductViewModel>().ReverseMap();
            CreateMap<ProductUnit, ProductUnitViewModel>().ReverseMap();
            CreateMap<ProductPrice, ProductPriceViewModel>().ReverseMap();
            CreateMap<SV_ProductWithVat, ProductSimpleModel>();
            CreateMap<Unit, UnitViewModel>().ReverseMap();
            CreateMap<ProductPriceType, ProductPriceTypeViewModel>().ReverseMap();
            CreateMap<Manufacturer, ManufacturerViewModel>().ReverseMap();
            CreateMap<ProductCategory, ProductCategoryViewModel>().ReverseMap();
        }
    }
}
