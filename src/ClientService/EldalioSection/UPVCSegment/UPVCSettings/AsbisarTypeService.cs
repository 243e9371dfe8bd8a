/*
 * Exposes AsbisarType records and view models through the shared BaseBusinessService operations,
 * adding nothing of its own.
 */
using AutoMapper;
using ClientModel.EldalioSection.UPVCSegment.UPVCSettings;
using Core;
using Model;
using Model.EldalioSection.UPVCSegment.UPVCSettings;
using Mongo;
using MongoDB.Driver;

namespace ClientService.EldalioSection.UPVCSegment.UPVCSettings
{
    public class AsbisarTypeService : BaseBusinessService<AsbisarType, AsbisarTypeViewModel>, IAsbisarTypeService
    {
        public AsbisarTypeService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {

        }
    }
}
