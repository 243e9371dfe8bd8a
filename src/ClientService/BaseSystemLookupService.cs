/*
 * Generic read-only lookup service where T1 is the entity stored in SQL and T2 the view model it
 * maps to. GetAll loads every T1 row untracked and returns them mapped to a list of T2.
 */
using AutoMapper;
using Core.Interface;
using Microsoft.EntityFrameworkCore;
using Model;
using Mongo;
using MongoDB.Driver;

namespace ClientService
{
    public class BaseSystemLookupService<T1, T2> : BaseService, IBaseSystemLookupService<T1, T2> where T1 : class where T2 : class
    {
        private readonly DbSet<T1> dbSet;
        public BaseSystemLookupService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
            dbSet = db.Set<T1>();
        }
        public virtual async Task<List<T2>> GetAll()
        {
            return Mapper.Map<List<T2>>(await dbSet.AsNoTracking().ToListAsync());
        }
    }
}
