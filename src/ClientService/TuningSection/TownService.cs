/*
 * Returns the towns of one state, filtered on StateId and mapped to TownViewModel. A stateId with
 * no towns yields an empty list.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Model;
using ClientModel.TuningSection;
using Core.Interface;
using Mongo;
using MongoDB.Driver;
using Microsoft.Extensions.Options;

namespace ClientService.TuningSection
{
    public class TownService : BaseService, ITownService
    {
        public TownService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient) { }
        public async Task<List<TownViewModel>> GetAll(int stateId, int clientId, string clientUserId)
        {
            return Mapper.Map<List<TownViewModel>>(await db.Towns.Where(x => x.StateId == stateId).ToListAsync());
        }
    }
}
