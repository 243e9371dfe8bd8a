/*
 * Lists the stocks assigned to one user of a client, read without change tracking.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Model;
using Mongo;
using MongoDB.Driver;

namespace ClientService.ClientSection
{
    public class ClientStockService : BaseService, IClientStockService
    {
        public ClientStockService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }
        public async Task<object> GetUserStocks(int clientId, string clientUserId)
        {
            // Link rows marked IsDeleted and stocks of other clients are filtered out; each result
            // carries the stock id, Code, Name and ClientBranchId.
            return await db.ClientUserClientStocks.AsNoTracking().Include(s => s.ClientStock).Where(s => s.ClientStock.ClientId == clientId && s.ClientUserId == clientUserId && s.IsDeleted == false).Select(s => new { s.ClientStockId, s.ClientStock.Code, s.ClientStock.Name, s.ClientStock.ClientBranchId }).ToListAsync();
        }
    }
}
