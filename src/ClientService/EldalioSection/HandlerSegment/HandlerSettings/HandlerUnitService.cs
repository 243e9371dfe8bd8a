/*
 * Exposes HandlerUnit records through the inherited BaseBusinessService behaviour, mapped to
 * HandlerUnitViewModel. It adds no members beyond a constructor that forwards the SQL context, the
 * mapper, and the Mongo settings and client to the base.
 */
using AutoMapper;
using ClientModel.EldalioSection.HandlerSegment.HandlerSettings;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.EldalioSection.HandlerSegment.HandlerSettings;
using MongoDB.Driver;
using Mongo;

namespace ClientService.EldalioSection.HandlerSegment.HandlerSettings
{
    public class HandlerUnitService : BaseBusinessService<HandlerUnit, HandlerUnitViewModel>, IHandlerUnitService
    {
        public HandlerUnitService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }
 
    }
  
}
