/*
 * Sets or clears the two image path columns of a UPVC assay item, scoped to a client, and saves
 * through the SQL context. Both methods catch any exception, log it through the inherited LogError
 * with the method name, client, user and input, then return a failure value instead of throwing.
 */
using AutoMapper;
using ClientModel.EldalioSection.UPVCSegment.PriceList;
using Core.Enum.Table;
using Core.Interface;
using Model;
using Model.EldalioSection.UPVCSegment.PriceList;
using MongoDB.Driver;
using Mongo;
using Model.EldalioSection.UPVCSegment.Assay;
using Microsoft.EntityFrameworkCore;

namespace ClientService.EldalioSection.UPVCSegment
{
    public class UPVCAssayItemImageService : BaseBusinessService<UPVCPriceList, UPVCPriceListViewModel>, IUPVCAssayItemImageService
    {

        public UPVCAssayItemImageService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }
        /// <summary>
        /// Returns the AzurePath held before clearing. Null means either a failure or that the item
        /// had no stored AzurePath.
        /// </summary>
        public async Task<string?> DeleteAssayItemImage(int assayItemId, int clientId, string clientUserId)
        {
            try
            {
                var item = await db.UPVCAssayItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.UPVCAssayItemId == assayItemId)
               ?? throw new Exception($"UPVCAssayItem with id {assayItemId} Not found");

                // Captured before the fields are nulled, since the assignments below would
                // otherwise lose it.
                var oldPath = item.AzurePath;

                item.ImagePath = null;
                item.AzurePath = null;
                await db.SaveChangesAsync();

                return oldPath;
            }
            catch (Exception e)
            {
                await LogError(e, $"{GetType().Name}/DeleteAssayItemImage", clientId, clientUserId, assayItemId);
                return null;
            }
        }

        public async Task<bool> UpdateAssayItemImage(string path, string azurePath, int assayItemId, int clientId, string clientUserId)
        {
            try
            {
                var item = await db.UPVCAssayItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.UPVCAssayItemId == assayItemId);
                // A missing item, whether a wrong id or one belonging to another client, becomes
                // an exception. It then takes the same log-and-return-false path as a save
                // failure.
                if (item == null) throw new Exception($"UPVCAssayItem with id {assayItemId} Not found");

                item.ImagePath = path;
                item.AzurePath = azurePath;

                await db.SaveChangesAsync();

                return true;
            }
            catch (Exception e)
            {
                await LogError(e, $"{GetType().Name}/UpdateAssayItemImage", clientId, clientUserId, new { path, assayItemId });
                return false;
            }
        }
    }
}
