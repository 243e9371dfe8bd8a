/*
 * Serves UPVCUnit records through BaseBusinessService and adds one method that stores both image
 * path values on a unit owned by the client.
 */
using AutoMapper;
using ClientModel.EldalioSection.UPVCSegment.UPVCSettings;
using Core;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.EldalioSection.UPVCSegment.UPVCSettings;
using Mongo;
using MongoDB.Driver;
using System.Linq.Expressions;

namespace ClientService.EldalioSection.UPVCSegment.UPVCSettings
{
    public class UPVCUnitService : BaseBusinessService<UPVCUnit, UPVCUnitViewModel>, IUPVCUnitService
    {
        public UPVCUnitService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {

        }


        /// <summary>
        /// The result has three states: null when no unit with this id belongs to the client, true
        /// once both paths are saved, and false when an exception was logged.
        /// </summary>
        public async Task<bool?> UpdateUPVCUnitImage(int id, string azurePath, string path, int clientId, string clientUserId)
        {
            try
            {

                var q = await db.UPVCUnits.FirstOrDefaultAsync(s => s.ClientId == clientId && s.UPVCUnitId == id);

                if (q == null)
                    return null;

                q.AzurePath = azurePath;
                q.Path = path;
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                await LogError(ex, "UPVCUnit/UpdateUPVCUnitImage", clientId, clientUserId, id);
                return false;
            }

        }

    }
}
