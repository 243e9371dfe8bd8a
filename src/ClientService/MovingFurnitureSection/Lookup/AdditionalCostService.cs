/*
 * Serves additional cost lookups through BaseBusinessService, mapping the AdditionalCost entity
 * from the ShipmentSection model namespace to AdditionalCostViewModel. The class adds no members.
 */
using AutoMapper;
using ClientModel.MovingFurnitureSection.Lookup;
using Mongo;
using MongoDB.Driver;

namespace ClientService.MovingFurnitureSection.Lookup
{
    public class AdditionalCostService : BaseBusinessService<Model.ShipmentSection.AdditionalCost, AdditionalCostViewModel>, IAdditionalCostService
    {
        public AdditionalCostService(Model.SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient)
             : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }

    
    }
}
