/*
 * Binds AdditionalCost and AdditionalCostViewModel to the generic base business service and adds
 * no members of its own.
 */
using AutoMapper;
using ClientModel.ShipmentSection;
using Model;
using Model.ShipmentSection;
using MongoDB.Driver;
using Mongo;

namespace ClientService.AdditionalCostSection
{
    public class AdditionalCostService : BaseBusinessService<AdditionalCost, AdditionalCostViewModel>, IAdditionalCostService
    {
        /// <summary>
        /// Passes every dependency unchanged to the base constructor; the body stays empty.
        /// </summary>
        public AdditionalCostService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }
    }
}
