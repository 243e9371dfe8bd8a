/*
 * Binds ShipmentCost and ShipmentCostViewModel to the generic base business service and exposes it
 * as IShipmentCostService.
 */
using AutoMapper;
using ClientModel.ShipmentSection;
using Model;
using Model.ShipmentSection;
using MongoDB.Driver;
using Mongo;

namespace ClientService.ShipmentCostSection
{
    public class ShipmentCostService : BaseBusinessService<ShipmentCost, ShipmentCostViewModel>, IShipmentCostService
    {
        /// <summary>
        /// Forwards the SQL context, the mapper and both Mongo dependencies to the base constructor
        /// without change.
        /// </summary>
        public ShipmentCostService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }
    }
}
