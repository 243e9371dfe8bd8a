/*
 * Lists the branches linked to one user of one client by reading the user-branch link rows through
 * the SQL context held by BaseService; the Mongo arguments are only passed on to the base.
 */
using AutoMapper;
using Model;
using Model.ClientSection;
using Mongo;
using MongoDB.Driver;
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using ClientModel;
using Microsoft.EntityFrameworkCore;
using Core;

namespace ClientService.ClientSection
{
    public class ClientBranchService : BaseService, IClientBranchService
    {
        public ClientBranchService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }

        public async Task<dynamic> GetUserBranches(int clientId, string clientUserId)
        {
            // A row counts only if its branch belongs to clientId, it is linked to clientUserId
            // and the link itself is not flagged deleted.
            var query = db.ClientUserClientBranches.Include(s => s.ClientBranch).AsNoTracking().Where(s => s.ClientBranch.ClientId == clientId && s.ClientUserId == clientUserId && s.IsDeleted == false);
            var result = await query.Select(s => new
            {
                s.ClientBranch.Name,
                s.ClientBranch.Code,
                s.ClientBranch.IsMain,
                s.ClientBranchId
            }).ToListAsync();
            // The caller receives a list of anonymous objects typed as dynamic.
            return result;
        }
    }
}
