/*
 * Reads client data from SqlContext: GetById maps the matching Client row to ClientViewModel
 * through AutoMapper, or returns null when none matches, and GetClientConfiguration returns the
 * client's configuration rows.
 */
using AutoMapper;
using Core.Enum.Table;
using Core.Model.ClientSection;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.ClientSection;
using Mongo;
using MongoDB.Driver;

namespace ClientService.ClientSection
{
    public class ClientService : BaseService, IClientService
    {
        public ClientService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }

        public async Task<ClientViewModel?> GetById(int clientId)
        {
            Client? model = await db.Clients.FirstOrDefaultAsync(s=>s.ClientId == clientId);
            return model == null ? null : Mapper.Map<ClientViewModel>(model);
        }
        public async Task<object> GetClientConfiguration(int clientId)
        {
            // Rows are projected to anonymous objects holding only ClientConfigurationTypeId and
            // Json; no match yields an empty list.
            return await db.ClientConfigurations.Where(s => s.ClientId == clientId).Select(s => new { s.ClientConfigurationTypeId, s.Json }).ToListAsync();
        }
    }
}
