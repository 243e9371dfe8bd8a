/*
 * Provides the SecuritUnit service on top of BaseBusinessService and adds one operation that
 * records where a unit's image is stored. It finds the row through the db context from the base,
 * overwrites its two path fields and saves, passing any exception to the inherited LogError.
 */
using AutoMapper;
using ClientModel;
using ClientModel.EldalioSection.SecuritSegment.SecuritSettings;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Microsoft.VisualBasic;
using Model;
using Model.EldalioSection.SecuritSegment.SecuritSettings;
using Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ClientService.EldalioSection.SecuritSegment.SecuritSettings
{
    public class SecuritUnitService : 
        BaseBusinessService<SecuritUnit, SecuritUnitViewModel>, 
        ISecuritUnitService
    {
        public SecuritUnitService(
            SqlContext db, 
            IMapper mapper,
            IMongoDatabaseSettings mongoDBSettings,
            IMongoClient mongoClient
        ) : base(db, mapper, mongoDBSettings, mongoClient)
        {

        }
        /// <summary>
        /// Gives a three-way result: null when no unit has this id, true after the save, false when
        /// an exception was caught and logged.
        /// </summary>
        public async Task<bool?> UpdateSecuritUnitImage(
            int id, string azurePath, 
            string path, int clientId, string clientUserId)
        {
            try
            {
                var data = await
                    db.SecuritUnits
                    .FirstOrDefaultAsync(s => s.SecuritUnitId == id);
                // Not-found returns null, which keeps it distinct from the false of a caught
                // exception.
                if (data == null) return null;
                data.AzurePath = azurePath;
                data.Path = path;
                // Both path fields are written by this one SaveChangesAsync call.
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception e)
            {
                // The route label, client, user and unit ids go to LogError, and the method then
                // returns false instead of rethrowing.
                await LogError(e, "SecuritUnit/UpdateSecuritUnitImage",
                    clientId, clientUserId, id);
                return false;
            }
        }
    }
}
