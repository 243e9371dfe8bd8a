/*
 * Pairs the ProductCategory entity with ProductCategoryViewModel through the shared
 * business-service base; every IProductCategoryService member comes from inheritance.
 */
using AutoMapper;
using ClientModel.ProductSection;
using ClientService;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.ProductSection;
using Mongo;
using MongoDB.Bson;
using MongoDB.Driver;

namespace ClientService.ProductSection;

/// <summary>
/// Each dependency goes straight to the base constructor.
/// </summary>
public class ProductCategoryService(
    SqlContext db,
    IMapper mapper,
    IMongoDatabaseSettings mongoDBSettings,
    IMongoClient mongoClient
)
    : BaseBusinessService<ProductCategory, ProductCategoryViewModel>(db, mapper, mongoDBSettings, mongoClient),
        IProductCategoryService
{
}
