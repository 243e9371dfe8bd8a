/*
 * Binds the Manufacturer entity to ManufacturerViewModel through the shared business-service base,
 * adding no members of its own.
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
/// All four dependencies are passed unchanged to the base constructor.
/// </summary>
public class ManufacturerService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings,
    IMongoClient mongoClient)
    : BaseBusinessService<Manufacturer, ManufacturerViewModel>(db, mapper, mongoDBSettings, mongoClient),
        IManufacturerService
{
}
