/*
 * Serves furniture type lookups through BaseBusinessService, mapping FurnitureType entities to
 * FurnitureTypeViewModel. The constructor only forwards the SQL context, mapper and Mongo
 * settings.
 */
using AutoMapper;
using ClientModel.MovingFurnitureSection.Lookup;
using Mongo;
using MongoDB.Driver;

namespace ClientService.MovingFurnitureSection.Lookup
{
    public class FurnitureTypeService : BaseBusinessService<Model.MovingFurnitureSection.Lookup.FurnitureType, FurnitureTypeViewModel>, IFurnitureTypeService
    {
        public FurnitureTypeService(Model.SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient)
             : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }
    }
}
