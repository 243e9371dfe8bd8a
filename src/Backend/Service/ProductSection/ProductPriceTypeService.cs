using ClientModel.ProductSection;
using Core.Database.Stored_Procedures;
using Core.Services;
using Core.Services.Interfaces;
using Model;
using ClientService.DTOModels.ProductSection;
using Model.ProductSection;
using Mongo;
using MongoDB.Driver;
using static Core.Database.Types.CrudOptions;
using ClientModel.ProductSection.ProductCategoryEntity;
using AutoMapper;

namespace ClientService.ProductSection
{
    public class ProductPriceTypeService : BaseBusinessService<ProductPriceType, ProductPriceTypeViewModel>, IProductPriceTypeService
    {
        public ProductPriceTypeService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }
    }
}
