/*
 * Lists the lockers linked to one user of one client by reading the user-locker link rows through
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
    public class ClientLockerService : BaseService, IClientLockerService
    {
        public ClientLockerService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }

        public async Task<dynamic> GetUserLockers(int clientId, string clientUserId)
        {
            // The client filter goes through the locker's ClientId, and soft-deleted links are
            // dropped; AsNoTracking fits because nothing is saved.
            var query = db.ClientUserClientLockers.Include(s => s.ClientLocker).AsNoTracking().Where(s => s.ClientLocker.ClientId == clientId && s.ClientUserId == clientUserId && s.IsDeleted == false);
            var result = await query.Select(s => new
            {
                s.ClientLockerId,
                s.ClientLocker.Code,
                s.ClientLocker.Name,
                s.ClientLocker.ClientBranchId
            }).ToListAsync();
            // Each entry carries the locker's ClientBranchId, so callers can group lockers under
            // branches.
            return result;
        }
    }
}
