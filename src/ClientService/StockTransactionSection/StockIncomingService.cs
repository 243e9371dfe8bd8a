/*
 * Manages stock incoming documents and their item lines for one client: reading, creating,
 * editing, deleting, searching, and rebuilding their transaction logs. Each write first changes
 * SQL rows inside a database transaction. After the commit, it passes the resulting items to the
 * log helper and the statistics helper, using inOutType as the sign of the stock movement. Edit
 * subtracts the old items' statistics before changing anything and adds them back if it fails. All
 * queries filter by clientId, so one client cannot read or change another client's documents.
 */
using AutoMapper;
using ClientModel.StockTransactionSection;
using ClientService.StockTransactionSection.Helper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Model;
using Model.ClientSection;
using Model.StockTransactionSection;
using MongoDB.Driver;
using Mongo;
using Mongo.Precalculated.StockTransaction;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Core.Model;
using Core.Helper;

namespace ClientService.StockTransactionSection
{
    /// <summary>
    /// Incoming-stock business service built on the generic base service; most CRUD overrides add
    /// item handling plus log and statistics side effects.
    /// </summary>
    public class StockIncomingService : BaseBusinessService<StockIncoming, StockIncomingViewModel>, IStockIncomingService
    {
        #region Props
        private readonly IStockTransactionLogHelper stockTransactionLogHelper;
        private readonly IStockTransactionStatisticsHelper stockTransactionStatisticsHelper;
        /// <summary>
        /// Log type sent with every log helper call, so log entries from this service are told
        /// apart from other stock transaction kinds.
        /// </summary>
        private readonly string type;
        /// <summary>
        /// Sign of the stock movement: 1 adds the item counts to statistics. Edit and Delete pass
        /// -1 * inOutType to subtract them.
        /// </summary>
        private readonly int inOutType;
        #endregion


        #region Constructor
        public StockIncomingService(SqlContext db,
            IMapper mapper,
            IMongoDatabaseSettings mongoDBSettings,
            IMongoClient mongoClient,
            IStockTransactionLogHelper stockTransactionLogHelper,
            IStockTransactionStatisticsHelper stockTransactionStatisticsHelper)
            : base(db, mapper, mongoDBSettings, mongoClient)
        {
            this.stockTransactionLogHelper = stockTransactionLogHelper;
            this.stockTransactionStatisticsHelper = stockTransactionStatisticsHelper;
            type = StockTransactionLogTypeEnum.StockIncoming;
            inOutType = 1;

        }
        #endregion

        #region APIs
        #region Get
        /// <summary>
        /// Listing every document is blocked outright; callers must go through Search, which pages
        /// and filters by the user's stocks.
        /// </summary>
        public override Task<List<StockIncomingViewModel>> GetAll(int clientId, string clientUserId) => throw new Exception("you're not allowed to call this function");
        /// <summary>
        /// Loads the header by client and id, then loads its items in a separate untracked query.
        /// Returns null when the document is missing or when any error is logged.
        /// </summary>
        public override async Task<StockIncomingViewModel> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                StockIncoming stockIncoming = await db.StockIncomings.FirstOrDefaultAsync(s => s.ClientId == clientId && s.StockIncomingId == id);
                StockIncomingViewModel incoming = Mapper.Map<StockIncomingViewModel>(stockIncoming);
                // The check comes after mapping, so an id that does not exist for this client ends
                // here before any item query runs.
                if (incoming is null)
                    return null;
                List<StockIncomingItem> items = await db.StockIncomingItems.Where(s => s.StockIncomingId == id && s.ClientId == clientId).AsNoTracking().ToListAsync();
                incoming.StockIncomingItem = Mapper.Map<List<ClientModel.StockTransactionSection.StockIncomingItemViewModel>>(items);
                return incoming;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/GetById", clientId, clientUserId, id);
                return null;
            }
        }
        #endregion
        #region Insert
        /// <summary>
        /// Creates a document and its items in one transaction, then records the log and
        /// statistics, and returns the stored result as GetById reads it.
        /// </summary>
        public override async Task<StockIncomingViewModel> Insert(StockIncomingViewModel model, int clientId, string clientUserId)
        {
            // A document with no items is rejected before a transaction is opened.
            if (model.StockIncomingItem.Count == 0)
                return null;
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // Runs before anything is written, so any exception it raises goes to the catch
                // and no row is saved.
                await CheckClientUserClientStock(model.ClientStockId, clientUserId);
                StockIncoming incoming = Mapper.Map<StockIncoming>(model);
                incoming = await Set4C(incoming, clientId, clientUserId);
                incoming.StockIncomingItem = new List<StockIncomingItem>();
                int i = 0;
                // NextCode is read once and codes are handed out in sequence; for example, a
                // nextCode of 40 with three items gives codes 40, 41 and 42.
                int nextCode = await NextCode<StockIncomingItem>(clientId);
                if (model.StockIncomingItem != null && model.StockIncomingItem.Count > 0)
                {
                    foreach (var s in model.StockIncomingItem)
                    {
                        StockIncomingItem incomingItem = Mapper.Map<StockIncomingItem>(s);
                        incomingItem.ClientId = clientId;
                        incomingItem.StockIncomingId = incoming.StockIncomingId;
                        incomingItem.CreatedDate = DateTime.UtcNow;
                        incomingItem.CreatedId = clientUserId;
                        incomingItem.Code = nextCode + i;
                        // The header is not saved yet, so its key is still unset; linking the
                        // navigation property lets EF Core fill StockIncomingId on each item when
                        // it saves.
                        incomingItem.StockIncoming = incoming;
                        incoming.StockIncomingItem.Add(incomingItem);
                        i++;
                    }

                }
                // Adding the header also adds every item in its collection, so a single
                // SaveChanges writes both tables.
                await db.StockIncomings.AddAsync(incoming);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                // These helpers run after the commit. If they throw, the catch finds no current
                // transaction, skips the rollback, and the committed rows remain.
                await stockTransactionLogHelper.Insert(type, incoming.StockIncomingId, incoming.ClientStockId, incoming.IncomingDate, incoming.StockIncomingItem, clientId, clientUserId);
                await stockTransactionStatisticsHelper.UpdateStatistics(incoming.StockIncomingItem, inOutType, incoming.ClientStockId, clientId, clientUserId);
                // Reloads through GetById so the caller gets the generated ids and codes.
                return await GetById(incoming.StockIncomingId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                // Rolls back only while the transaction is still current, that is, when the
                // failure came before the commit.
                if (db.Database.CurrentTransaction != null)
                    await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Insert", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }
        #endregion
        #region Update
        /// <summary>
        /// Updates the header and reconciles its items: rows that match are updated, unknown ids
        /// are added, and ids in StockIncomingItem_Delete are removed. Statistics are moved from
        /// the old item set to the new one.
        /// </summary>
        public override async Task<StockIncomingViewModel> Edit(StockIncomingViewModel model, int clientId, string clientUserId)
        {
            // A missing id or an empty item list returns null without touching the data.
            if (model.StockIncomingId == null || model.StockIncomingItem.Count == 0)
                return null;
            // The untracked snapshot of the old items is taken before the transaction and outside
            // the try. An unknown id therefore throws to the caller instead of returning null.
            var data = await db.StockIncomings.Where(s => s.ClientId == clientId && s.StockIncomingId == model.StockIncomingId).Include(s => s.StockIncomingItem).AsNoTracking().FirstOrDefaultAsync() ?? throw new Exception("StockIncoming Not Found");
            using var transaction = db.Database.BeginTransaction();
            bool reversed = false;
            try
            {
                await CheckClientUserClientStock(model.ClientStockId, clientUserId);
                // Subtracts the old items' counts first; reversed records this so the catch can
                // add them back.
                await stockTransactionStatisticsHelper.UpdateStatistics(data.StockIncomingItem, -1 * inOutType, data.ClientStockId, clientId, clientUserId);
                reversed = true;
                // The item collections are reconciled by hand below, so they are named in
                // skipedProperty before the header goes through base.Edit.
                skipedProperty.AddRange(["StockIncomingItem", "StockIncomingItem_Delete"]);
                StockIncomingViewModel? incoming = await base.Edit(model, clientId, clientUserId);
                if (incoming is null || incoming.StockIncomingId is null)
                    throw new Exception("Error in Base Edit StockIncoming");

                if (model.StockIncomingItem != null && model.StockIncomingItem.Count > 0)
                {
                    foreach (var item in model.StockIncomingItem)
                    {
                        // Each submitted item is matched by its id within this document and
                        // client. No match means it is treated as a new line.
                        StockIncomingItem? obj = await db.StockIncomingItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.StockIncomingId == incoming.StockIncomingId && s.StockIncomingItemId == item.StockIncomingItemId);
                        if (obj is null)
                        {
                            obj = Mapper.Map<StockIncomingItem>(item);
                            obj.ClientId = clientId;
                            obj.StockIncomingId = incoming.StockIncomingId.Value;
                            // Each new line gets its own code and is saved at once, still inside
                            // the open transaction.
                            obj.Code = await NextCode<StockIncomingItem>(clientId);
                            obj.CreatedId = clientUserId;
                            obj.CreatedDate = DateTime.UtcNow;
                            db.StockIncomingItems.Add(obj);
                            await db.SaveChangesAsync();
                        }
                        else
                        {
                            // The matched row is tracked, so these field changes are written by
                            // the SaveChanges after the loop. Only these fields and what Set2M
                            // sets are changed.
                            obj.ProductId = item.ProductId;
                            obj.ProductUnitId = item.ProductUnitId;
                            obj.Count = item.Count;
                            obj.Notes = item.Notes;
                            obj.ExpirationDate = item.ExpirationDate;
                            obj = Set2M(obj, clientUserId);

                        }
                    }
                }

                if (model.StockIncomingItem_Delete != null && model.StockIncomingItem_Delete.Count > 0)
                {
                    foreach (var item in model.StockIncomingItem_Delete)
                    {
                        // Ids that do not belong to this document and client are skipped without
                        // error.
                        var obj = await db.StockIncomingItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.StockIncomingId == incoming.StockIncomingId && s.StockIncomingItemId == item);
                        if (obj != null)
                        {
                            db.StockIncomingItems.Remove(obj);
                        }
                    }
                }
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                // The items are re-read after the commit so the log and statistics see the final
                // set, including lines the request left out. Example: old A=5 and B=3; the edit
                // sets A to 7, deletes B and adds C=2. The earlier step subtracted 5 and 3, and
                // this step adds 7 and 2.
                List<StockIncomingItem> newItemList = await db.StockIncomingItems.Where(s => s.ClientId == clientId && s.StockIncomingId == data.StockIncomingId).ToListAsync();
                await stockTransactionLogHelper.Update(type, data.StockIncomingId, incoming.ClientStockId, incoming.IncomingDate, newItemList, clientId, clientUserId);
                await stockTransactionStatisticsHelper.UpdateStatistics(newItemList, inOutType, incoming.ClientStockId, clientId, clientUserId);
                // Cleared once the new counts are applied, so the catch does not add the old items
                // back again.
                reversed = false;
                return await GetById(data.StockIncomingId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null)
                    await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                // Puts back the old items' statistics that were subtracted before the failure.
                if (reversed)
                    await stockTransactionStatisticsHelper.UpdateStatistics(data.StockIncomingItem, inOutType, data.ClientStockId, clientId, clientUserId);
                await LogError(ex, GetType().Name + "/Edit", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }
        #endregion
        #region Delete
        /// <summary>
        /// Removes the document and its items in one transaction, then subtracts their counts and
        /// deletes the log. Returns false when the id is missing or on any other error.
        /// </summary>
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // Loaded with tracking and its items included, so both can be removed. The item
                // list stays in memory for the statistics call after the commit.
                var data = await db.StockIncomings.Where(s => s.ClientId == clientId && s.StockIncomingId == id).Include(s => s.StockIncomingItem).FirstOrDefaultAsync() ?? throw new Exception("StockIncoming Not Found");
                db.StockIncomingItems.RemoveRange(data.StockIncomingItem);
                db.StockIncomings.Remove(data);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                await stockTransactionStatisticsHelper.UpdateStatistics(data.StockIncomingItem, -1 * inOutType, data.ClientStockId, clientId, clientUserId);
                await stockTransactionLogHelper.Delete(type, id, clientId, clientUserId);
                return true;

            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null)
                    await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Delete", clientId, clientUserId, id);
                return false;
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }
        #endregion
        #endregion

        #region Log

        /// <summary>
        /// Rewrites the log entry of every incoming document of the client from the stored items.
        /// Statistics are not touched. The first error stops the loop and is logged.
        /// </summary>
        public async Task RebuildLog(int clientId, string clientUserId)
        {
            try
            {
                List<StockIncoming> list = await db.StockIncomings.Where(s => s.ClientId == clientId).Include(s => s.StockIncomingItem).ToListAsync();
                foreach (var incoming in list)
                    await stockTransactionLogHelper.Update(type, incoming.StockIncomingId, incoming.ClientStockId, incoming.IncomingDate, incoming.StockIncomingItem, clientId, clientUserId);
                return;

            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/RebuildLog", clientId, clientUserId, null);
                return;
            }
        }
        #endregion

        #region Search
        public async Task<SearchResponseViewModel> Search(StockIncomingSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // validations and settings
                if (model.ClientStockList is null || model.ClientStockList.Count == 0)
                    model.ClientStockList = await GetClientUserStocks(clientUserId);
                else
                    await CheckClientUserClientStock(model.ClientStockList, clientUserId);
                // ChangeTime sets the bounds to 0:00:00 and 23:59:59, so documents from any time
                // on the end day still match.
                model.IncomingDateFrom = model.IncomingDateFrom.ChangeTime(0, 0, 0);
                model.IncomingDateTo = model.IncomingDateTo.ChangeTime(23, 59, 59);
                // Each filter is skipped when its model field is null or empty. Notes match as a
                // substring. A classification list leaves out documents that have no
                // classification. Results are ordered newest first.
                var q = db.StockIncomings.Include(s => s.ClientStock).Include(s => s.StockDocumentClassification).Where(s => s.ClientId == clientId &&
                        (string.IsNullOrEmpty(model.Notes) || !string.IsNullOrEmpty(s.Notes) && s.Notes.Contains(model.Notes)) &&
                        (model.ClientStockList == null || model.ClientStockList.Contains(s.ClientStockId)) &&
                        (model.Code == null || s.Code == model.Code) &&
                        (model.StockDocumentClassificationList == null || s.StockDocumentClassificationId != null && model.StockDocumentClassificationList.Contains((int)s.StockDocumentClassificationId)) &&
                        (model.IncomingDateFrom == null || s.IncomingDate >= model.IncomingDateFrom) &&
                        (model.IncomingDateTo == null || s.IncomingDate <= model.IncomingDateTo)).AsNoTracking().OrderByDescending(s => s.IncomingDate);
                var res = new SearchResponseViewModel();
                // Counted before paging, so Total reflects every match rather than the current
                // page.
                res.Total = await q.CountAsync();
                // Projects only the list columns plus the stock code and name. Skip and Take page
                // the results; for example, Skip 20 with Take 10 returns matches 21 to 30.
                var data = await q.Select(s => new
                {
                    s.StockIncomingId,
                    s.ClientStockId,
                    s.Notes,
                    s.Code,
                    StockCode = s.ClientStock.Code,
                    StockName = s.ClientStock.Name,
                    s.IncomingDate,
                    s.StockDocumentClassificationId,
                    StockDocumentClassification = (s.StockDocumentClassification != null ? s.StockDocumentClassification.Name : null)
                }).Skip(model.Skip).Take(model.Take).AsNoTracking().ToListAsync();
                res.Data = data;
                return res;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Search", clientId, clientUserId, model);
                return null;
            }
        }
        #endregion
    }
}
