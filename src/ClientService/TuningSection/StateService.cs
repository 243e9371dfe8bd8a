/*
 * Returns the states of one country, mapped to StateViewModel, using only the SQL context and
 * mapper inherited from the base service.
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
    public class StateService : BaseService, IStateService
    {
        public StateService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient) { }
        public async Task<List<StateViewModel>> GetAll(int countryId, int clientId, string clientUserId)
        {
            // A countryId with no matching states yields an empty list.
            return Mapper.Map<List<StateViewModel>>(await db.States.Where(x => x.CountryId == countryId).ToListAsync());
        }
    }
}
