/*
 * Returns the townships of one town, filtered on TownId and mapped to TownshipViewModel. This
 * completes the country, state, town and township chain that these lookup services follow.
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
    public class TownshipService : BaseService, ITownshipService
    {
        public TownshipService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient) { }
        public async Task<List<TownshipViewModel>> GetAll(int townId, int clientId, string clientUserId)
        {
            return Mapper.Map<List<TownshipViewModel>>(await db.Townships.Where(x => x.TownId == townId).ToListAsync());
        }
    }
}
