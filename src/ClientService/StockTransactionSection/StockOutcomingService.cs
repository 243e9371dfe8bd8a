/*
 * Manages stock outcoming documents for a client: a parent StockOutcoming row with
 * StockOutcomingItem children, read and written through the SqlContext per clientId. Insert, Edit
 * and Delete change rows inside a database transaction. They also send the items to the log helper
 * and to the statistics helper, which counts them with direction -1 to apply and +1 to undo. Edit
 * first undoes the old items' statistics, then rewrites the parent and children, then applies the
 * new list, and restores the old figures if anything fails. RebuildLog and Search read stored
 * documents back for a client.
 */
using AutoMapper;
using Core.Helper;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Model;
using Mongo;
using ClientModel.StockTransactionSection;
using ClientService.StockTransactionSection.Helper;
using MongoDB.Driver;
using Mongo.Precalculated.StockTransaction;
using Model.StockTransactionSection;

namespace ClientService.StockTransactionSection
{
    /// <summary>
    /// Handles the StockOutcoming entity and its view model through BaseBusinessService; the
    /// helpers and the two readonly fields are set once in the constructor and shared by every
    /// write method.
    /// </summary>
    public class StockOutcomingService : BaseBusinessService<StockOutcoming, StockOutcomingViewModel>, IStockOutcomingService
    {
        private IStockTransactionLogHelper _stockTransactionLogHelper;
        private IStockTransactionStatisticsHelper _stockTransactionStatisticsHelper;
        private readonly string transactionType;
        /// <summary>
        /// Sign applied to item counts by the statistics helper: -1 for an outcoming; writes pass
        /// it as is to apply items and negated (+1) to undo them.
        /// </summary>
        private readonly int transactionDirection;
        public StockOutcomingService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient, IStockTransactionLogHelper stockTransactionLogHelper, IStockTransactionStatisticsHelper stockTransactionStatisticsHelper) : base(db, mapper, mongoDBSettings, mongoClient)
        {
            _stockTransactionLogHelper = stockTransactionLogHelper;
            _stockTransactionStatisticsHelper = stockTransactionStatisticsHelper;
            transactionType = StockTransactionLogTypeEnum.StockOutcoming;
            transactionDirection = -1;
        }
        /// <summary>
        /// Always throws; Search is the listing path here, with stock checks and paging.
        /// </summary>
        public override Task<List<StockOutcomingViewModel>?> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }
        public override async Task<StockOutcomingViewModel?> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                // Both clientId and id must match, so an id belonging to another client yields
                // null just as a missing one does.
                var item = await db.StockOutcomings.FirstOrDefaultAsync(s => s.ClientId == clientId && s.StockOutcomingId == id);
                if (item is null)
                    return null;
                var rItem = Mapper.Map<StockOutcomingViewModel>(item);
                // Children are loaded separately without tracking and mapped onto the view model's
                // StockOutcomingItem list.
                var childs = await db.StockOutcomingItems.Where(s => s.StockOutcomingId == id && s.ClientId == clientId).AsNoTracking().ToListAsync();
                rItem.StockOutcomingItem = Mapper.Map<List<StockOutcomingItemViewModel>>(childs);
                return rItem;
            }
            catch (Exception ex)
            {
                // Any failure is logged with the id and turned into null, the same result as not
                // found.
                await LogError(ex, $"{GetType().Name}/GetById", clientId, clientUserId, id);
                return null;
            }
        }
        public override async Task<StockOutcomingViewModel?> Insert(StockOutcomingViewModel model, int clientId, string clientUserId)
        {
            // A document with no items is rejected before any transaction is opened.
            if (model.StockOutcomingItem.Count == 0)
                return null;
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // Stock access is checked inside the try, so a failure there rolls back and
                // returns null.
                await CheckClientUserClientStock(model.ClientStockId, clientUserId);
                // Map parent
                var item = Mapper.Map<StockOutcoming>(model);
                // child will be mapped into a list
                item = await Set4C(item, clientId, clientUserId);
                item.StockOutcomingItem = new List<StockOutcomingItem>();
                // Codes come from one NextCode call plus a running index: if NextCode returns 40
                // for three items, they get 40, 41 and 42.
                var codeIndex = 0;
                var nextCode = await NextCode<StockOutcomingItem>(clientId);
                foreach (var itemModel in model.StockOutcomingItem)
                {
                    var itemToAdd = Mapper.Map<StockOutcomingItem>(itemModel);
                    itemToAdd.ClientId = clientId;
                    itemToAdd.StockOutcomingId = item.StockOutcomingId;
                    itemToAdd.CreatedDate = DateTime.UtcNow;
                    itemToAdd.CreatedId = clientUserId;
                    itemToAdd.Code = nextCode + codeIndex;
                    // The navigation reference ties each child to the parent, so EF Core sets the
                    // child's foreign key from the parent when both are saved in the same
                    // SaveChanges.
                    itemToAdd.StockOutcoming = item;
                    item.StockOutcomingItem.Add(itemToAdd);
                    codeIndex++;
                }
                await db.StockOutcomings.AddAsync(item);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();

                // Log and statistics run after commit and outside the transaction; statistics get
                // direction -1 to deduct the saved items.
                await _stockTransactionLogHelper.Insert<StockOutcomingItem>(transactionType, item.StockOutcomingId, item.ClientStockId, item.OutcomingDate, item.StockOutcomingItem, clientId, clientUserId);
                await _stockTransactionStatisticsHelper.UpdateStatistics<StockOutcomingItem>( item.StockOutcomingItem, transactionDirection, item.ClientStockId, clientId, clientUserId);
                // The result is reread through GetById rather than mapped from the entity.
                return await GetById(item.StockOutcomingId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                // EF Core clears CurrentTransaction on commit, so this guard rolls back only
                // failures raised before the commit.
                if (db.Database.CurrentTransaction != null)
                    await transaction.RollbackAsync();
                await LogError(ex, $"{GetType().Name}/Insert", clientId, clientUserId, model);
                return null;
            }
        }
        public override async Task<StockOutcomingViewModel?> Edit(StockOutcomingViewModel model, int clientId, string clientUserId)
        {
            // Needs an existing id and at least one item; otherwise null is returned with nothing
            // touched.
            if (model.StockOutcomingId is null || model.StockOutcomingItem.Count == 0)
                return null;
            // Loaded untracked and outside the try, so a missing document throws to the caller
            // instead of returning null; this snapshot of the old items drives both the reversal
            // and its undo.
            var existingStockOutcoming = await db.StockOutcomings.Where(s => s.ClientId == clientId && s.StockOutcomingId == model.StockOutcomingId).Include(s => s.StockOutcomingItem).AsNoTracking().FirstOrDefaultAsync() ?? throw new Exception("StockOutcoming Not Found");
            using var transaction = db.Database.BeginTransaction();
            // True while the old items' statistics are undone but the new ones are not yet
            // applied; the catch uses it to restore the original figures.
            var reversed = false;
            try
            {
                await CheckClientUserClientStock(model.ClientStockId, clientUserId);
                // Old items are reversed with +1 before any row changes, so the later -1 on the
                // new list leaves only the edited document counted. Example: old count 5 and new
                // count 3 give +5 then -3, a net +2.
                await _stockTransactionStatisticsHelper.UpdateStatistics<StockOutcomingItem>(existingStockOutcoming.StockOutcomingItem, -transactionDirection, existingStockOutcoming.ClientStockId, clientId, clientUserId);
                reversed = true;
                // The two child list names go into skipedProperty before base.Edit is called for
                // the parent; child rows are written by the loops below.
                skipedProperty.AddRange(new List<string> { "StockOutcomingItem", "StockOutcomingItem_Delete" });
                var updatedStockOutcoming = await base.Edit(model, clientId, clientUserId);
                if (updatedStockOutcoming?.StockOutcomingId is null)
                    throw new Exception("Error in Base Edit StockOutcoming");
                // update childs
                foreach (var item in model.StockOutcomingItem)
                {
                    // Items are matched by id within this client and document; an id that matches
                    // nothing here, including one from another document, is inserted as a new row.
                    var itemToEdit = await db.StockOutcomingItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.StockOutcomingId == updatedStockOutcoming.StockOutcomingId && s.StockOutcomingItemId == item.StockOutcomingItemId);
                    // add item if not exist
                    if (itemToEdit is null)
                    {
                        var newItem = Mapper.Map<StockOutcomingItem>(item);
                        newItem.ClientId = clientId;
                        newItem.StockOutcomingId = updatedStockOutcoming.StockOutcomingId ?? 0;
                        // Each new item gets its own NextCode call and is saved at once, before
                        // the next item is processed.
                        newItem.Code = await NextCode<StockOutcomingItem>(clientId);
                        newItem.CreatedId = clientUserId;
                        newItem.CreatedDate = DateTime.UtcNow;
                        db.StockOutcomingItems.Add(newItem);
                        await db.SaveChangesAsync();
                    }
                    // edit item if exist
                    else
                    {
                        itemToEdit.ProductId = item.ProductId;
                        itemToEdit.ProductUnitId = item.ProductUnitId;
                        itemToEdit.Count = item.Count;
                        itemToEdit.Notes = item.Notes;
                        itemToEdit.ExpirationDate = item.ExpirationDate;
                        // The tracked entity's changes are written by the SaveChanges after the
                        // delete loop.
                        itemToEdit = Set2M(itemToEdit, clientUserId);
                    }
                }
                // remove childs if exist
                if (model.StockOutcomingItem_Delete is not null)
                {
                    // Ids not found for this client and document are skipped.
                    foreach (var itemId in model.StockOutcomingItem_Delete)
                    {
                        var item = await db.StockOutcomingItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.StockOutcomingId == updatedStockOutcoming.StockOutcomingId && s.StockOutcomingItemId == itemId);
                        if (item is not null)
                            db.StockOutcomingItems.Remove(item);
                    }
                }
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                // get updated item
                var newItemList = await db.StockOutcomingItems.Where(s => s.ClientId == clientId && s.StockOutcomingId == existingStockOutcoming.StockOutcomingId).ToListAsync();
                await _stockTransactionLogHelper.Update<StockOutcomingItem>(transactionType, existingStockOutcoming.StockOutcomingId, updatedStockOutcoming.ClientStockId, updatedStockOutcoming.OutcomingDate, newItemList, clientId, clientUserId);
                await _stockTransactionStatisticsHelper.UpdateStatistics<StockOutcomingItem>(newItemList, transactionDirection, updatedStockOutcoming.ClientStockId, clientId, clientUserId);
                // The flag is cleared only after both helpers return, so a failure in either still
                // triggers the restore in the catch.
                reversed = false;
                return await GetById(existingStockOutcoming.StockOutcomingId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null)
                    await transaction.RollbackAsync();
                // Reapplies the old items with direction -1, cancelling the +1 reversal done at
                // the start.
                if (reversed)
                    await _stockTransactionStatisticsHelper.UpdateStatistics<StockOutcomingItem>(existingStockOutcoming.StockOutcomingItem, transactionDirection, existingStockOutcoming.ClientStockId, clientId, clientUserId);
                await LogError(ex, $"{GetType().Name}/Edit", clientId, clientUserId, model);
                return null;
            }
        }
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // Loaded with tracked children inside the try, so a missing document is logged and
                // reported as false.
                var stockOutcoming = await db.StockOutcomings.Where(s => s.ClientId == clientId && s.StockOutcomingId == id).Include(s => s.StockOutcomingItem).FirstOrDefaultAsync() ?? throw new Exception("StockOutcoming Not Found");
                // Children are removed explicitly before the parent, and both go out in the same
                // SaveChanges.
                db.StockOutcomingItems.RemoveRange(stockOutcoming.StockOutcomingItem);
                db.StockOutcomings.Remove(stockOutcoming);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                // After commit the removed items, still in memory, are passed with +1 to return
                // their counts, then the log entries for this document id are deleted.
                await _stockTransactionStatisticsHelper.UpdateStatistics<StockOutcomingItem>(stockOutcoming.StockOutcomingItem, -transactionDirection, stockOutcoming.ClientStockId, clientId, clientUserId);
                await _stockTransactionLogHelper.Delete(transactionType, id, clientId, clientUserId);
                return true;
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null)
                    await transaction.RollbackAsync();
                await LogError(ex, $"{GetType().Name}/Delete", clientId, clientUserId, id);
                return false;
            }
        }
        /// <summary>
        /// Rewrites the log for every document of the client from stored rows; the loop sits inside
        /// the try, so the first failure stops the remaining documents and is only logged.
        /// </summary>
        public async Task RebuildLog(int clientId, string clientUserId)
        {
            try
            {
                var items = await db.StockOutcomings.Where(s => s.ClientId == clientId).Include(s => s.StockOutcomingItem).ToListAsync();
                foreach (var item in items)
                {
                    await _stockTransactionLogHelper.Update<StockOutcomingItem>(transactionType, item.StockOutcomingId, item.ClientStockId, item.OutcomingDate, item.StockOutcomingItem, clientId, clientUserId);
                }
            }
            catch (Exception ex)
            {
                await LogError(ex, $"{GetType().Name}/RebuildLog", clientId, clientUserId, null);
                return;
            }
        }
        public async Task<SearchResponseViewModel> Search(StockOutcomingSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // Check Authority
                {
                    // With no stocks requested, the search falls back to the user's stocks; the
                    // resulting list is then checked for access.
                    if (model.ClientStockList is null || model.ClientStockList.Count == 0)
                        model.ClientStockList = await GetClientUserStocks(clientUserId);
                    await CheckClientUserClientStock(model.ClientStockList, clientUserId);
                }
                // Date bounds are set to 00:00:00 and 23:59:59 through DateTimeHelper.ChangeTime,
                // so a From and To on the same day span that whole day.
                model.OutcomingDateFrom = DateTimeHelper.ChangeTime(model.OutcomingDateFrom, 0, 0, 0);
                model.OutcomingDateTo = DateTimeHelper.ChangeTime(model.OutcomingDateTo, 23, 59, 59);
                // Each filter is skipped when its value is null or empty; Notes matches as a
                // substring, and a classification list excludes documents with no classification.
                var query = db.StockOutcomings.Include(s => s.ClientStock).Include(s => s.StockDocumentClassification).Where(s => s.ClientId == clientId &&
                (string.IsNullOrEmpty(model.Notes) || (!string.IsNullOrEmpty(s.Notes) && s.Notes.Contains(model.Notes))) &&
                (model.ClientStockList == null || model.ClientStockList.Contains(s.ClientStockId)) &&
                (model.Code == null || s.Code == model.Code) &&
                (model.StockDocumentClassificationList == null || (s.StockDocumentClassificationId != null && model.StockDocumentClassificationList.Contains((int)s.StockDocumentClassificationId))) &&
                (model.OutcomingDateFrom == null || s.OutcomingDate >= model.OutcomingDateFrom) &&
                (model.OutcomingDateTo == null || s.OutcomingDate <= model.OutcomingDateTo)
                ).AsNoTracking().OrderByDescending(s => s.OutcomingDate);
                // Total counts all matches before Skip and Take, so paging leaves it unchanged.
                var res = new SearchResponseViewModel
                {
                    Total = await query.CountAsync()
                };
                // Data is an anonymous projection with stock code and name and the classification
                // name, null when none is set, ordered newest OutcomingDate first.
                res.Data = await query.Select(s => new
                {
                    s.StockOutcomingId,
                    s.ClientStockId,
                    s.Notes,
                    s.Code,
                    StockCode = s.ClientStock.Code,
                    StockName = s.ClientStock.Name,
                    s.OutcomingDate,
                    s.StockDocumentClassificationId,
                    StockDocumentClassification = s.StockDocumentClassification == null ? null : s.StockDocumentClassification.Name
                }).Skip(model.Skip).Take(model.Take).AsNoTracking().ToListAsync();
                return res;
            }
            catch (Exception ex)
            {
                await LogError(ex, $"{GetType().Name}/Search", clientId, clientUserId, model);
                // On failure the error is logged and null is returned.
                return null;
            }
        }
    }
}
