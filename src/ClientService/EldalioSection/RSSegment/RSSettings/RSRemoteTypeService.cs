/*
 * Serves RSRemoteType records entirely through BaseBusinessService; it adds no members beyond the
 * constructor, which hands the SQL context, mapper and Mongo dependencies to the base.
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
    public class RSRemoteTypeService : BaseBusinessService<RSRemoteType, RSRemoteTypeViewModel>, IRSRemoteTypeService
    {
        public RSRemoteTypeService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : 
            base(db, mapper, mongoDBSettings, mongoClient)
        {
        }
    }
}
