/*
 * Exposes ProductPriceType records as ProductPriceTypeViewModel objects through the generic base
 * business service, adding no members of its own.
 */
using ClientModel.ProductSection;
using Model;
using Model.ProductSection;
using Mongo;
using MongoDB.Driver;
using AutoMapper;

namespace ClientService.ProductSection
{
    public class ProductPriceTypeService : BaseBusinessService<ProductPriceType, ProductPriceTypeViewModel>, IProductPriceTypeService
    {
        /// <summary>
        /// Passes all four dependencies unchanged to the base constructor; nothing is stored here.
        /// </summary>
        public ProductPriceTypeService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }
    }
}
