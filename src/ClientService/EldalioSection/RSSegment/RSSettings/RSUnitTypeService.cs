/*
 * Provides RSUnitType records through the inherited BaseBusinessService operations, adding nothing
 * beyond a constructor that forwards the SQL context, mapper and Mongo dependencies.
 */
using AutoMapper;
using ClientModel.EldalioSection.RSSegment.RSSettings;
using Core.Model;
using Model;
using Model.EldalioSection.RSSegment.RSSettings;
using Mongo;
using MongoDB.Driver;

namespace ClientService.EldalioSection.RSSegment.RSSettings
{
    public class RSUnitTypeService : BaseBusinessService<RSUnitType, RSUnitTypeViewModel>, IRSUnitTypeService
    {
        public RSUnitTypeService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : 
            base(db, mapper, mongoDBSettings, mongoClient)
        {
        }
    }
}
