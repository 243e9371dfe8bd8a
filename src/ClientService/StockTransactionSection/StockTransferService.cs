/*
 * Manages stock transfers between two client stocks: reading, creating, editing, deleting and
 * searching them, and rebuilding their logs. The transfer header and its items are written to SQL
 * inside a database transaction. After the commit, the service writes two log entries per
 * transfer, one for the source stock and one for the destination, through the log helper. It then
 * updates per-stock statistics through the statistics helper, with sign -1 for the source stock
 * and 1 for the destination. Edit and Delete undo the old statistics effect by calling the same
 * helper with the signs swapped.
 */
using AutoMapper;
using ClientService.StockTransactionSection.Helper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Mongo;
using Mongo.Precalculated.StockTransaction;
using MongoDB.Driver;
using System.Linq.Expressions;

namespace ClientService.StockTransactionSection
{
    public class StockTransferService : BaseBusinessService<Model.StockTransactionSection.StockTransfer, ClientModel.StockTransactionSection.StockTransferViewModel>, IStockTransferService
    {
        /// <summary>
        /// Writes the per-stock log entries for each transfer, keyed by log type, transfer id and
        /// stock.
        /// </summary>
        IStockTransactionLogHelper stockTransactionLogHelper;
        /// <summary>
        /// Adjusts stock statistics for a list of items, where the sign argument chooses whether
        /// the items are added to or removed from a stock.
        /// </summary>
        IStockTransactionStatisticsHelper stockTransactionStatisticsHelper;

        /// <summary>
        /// Log type keys for the two sides of one transfer; every log call is made once with each,
        /// so a transfer always has a source entry and a destination entry.
        /// </summary>
        readonly string fromType, toType;
        public StockTransferService(Model.SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient, IStockTransactionLogHelper stockTransactionLogHelper, IStockTransactionStatisticsHelper stockTransactionStatisticsHelper) : base(db, mapper, mongoDBSettings, mongoClient)
        {
            this.stockTransactionLogHelper = stockTransactionLogHelper;
            this.stockTransactionStatisticsHelper = stockTransactionStatisticsHelper;
            this.fromType = StockTransactionLogTypeEnum.StockTransferFrom;
            this.toType = StockTransactionLogTypeEnum.StockTransferTo;
        }


        /// <summary>
        /// Returns the transfer header with its items, or null when it is not found or the lookup
        /// fails.
        /// </summary>
        public override async Task<ClientModel.StockTransactionSection.StockTransferViewModel> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                var item = await db.StockTransfers.FirstOrDefaultAsync(s => s.ClientId == clientId && s.StockTransferId == id);
                // A missing row gives a null item and so a null model; because the query also
                // filters by client, another client's id returns null too.
                var model = Mapper.Map<ClientModel.StockTransactionSection.StockTransferViewModel>(item);
                if (model == null)
                    return null;
                // Items are read separately and untracked, because the caller only needs a view
                // model built from them.
                var data = await db.StockTransferItems.Where(s => s.StockTransferId == id && s.ClientId == clientId).AsNoTracking().ToListAsync();
                model.StockTransferItem = Mapper.Map<List<ClientModel.StockTransactionSection.StockTransferItemViewModel>>(data);
                return model;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/GetById", clientId, clientUserId, id);
                return null;
            }
        }

        /// <summary>
        /// Saves a new transfer with its items, then writes logs and statistics, and returns the
        /// reloaded transfer; returns null on an empty item list or on any failure.
        /// </summary>
        public override async Task<ClientModel.StockTransactionSection.StockTransferViewModel> Insert(ClientModel.StockTransactionSection.StockTransferViewModel model, int clientId, string clientUserId)
        {
            if (model.StockTransferItem.Count == 0)
                return null;
            var transaction = db.Database.BeginTransaction();
            try
            {
                // Checks the user against the source stock only; the destination stock is not
                // checked here.
                await CheckClientUserClientStock(model.FromClientStockId, clientUserId);
                var data = Mapper.Map<Model.StockTransactionSection.StockTransfer>(model);
                data = await this.Set4C(data, clientId, clientUserId);
                data.StockTransferItem = new List<Model.StockTransactionSection.StockTransferItem>();
                int incCode = 0;
                // One code is fetched for the batch and items are numbered from it in order; for
                // example, a next code of 40 with three items gives codes 40, 41 and 42.
                var nextCode = await NextCode<Model.StockTransactionSection.StockTransferItem>(clientId);
                if (model.StockTransferItem != null && model.StockTransferItem.Count > 0)
                {
                    foreach (var item in model.StockTransferItem)
                    {
                        var transferItem = Mapper.Map<Model.StockTransactionSection.StockTransferItem>(item);
                        transferItem.ClientId = clientId;
                        transferItem.StockTransferId = data.StockTransferId;
                        transferItem.CreatedDate = DateTime.UtcNow;
                        transferItem.CreatedId = clientUserId;
                        transferItem.Code = nextCode + incCode;
                        // Linking each item to the header object lets one SaveChangesAsync insert
                        // the header and all items together.
                        transferItem.StockTransfer = data;
                        data.StockTransferItem.Add(transferItem);
                        incCode++;
                    }
                }
                await db.StockTransfers.AddAsync(data);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                // Logs and statistics run after the commit, so the saved transfer and its items
                // are already in the database when they are written.
                await stockTransactionLogHelper.Insert(fromType, data.StockTransferId, data.FromClientStockId, data.TransferDate, data.StockTransferItem, clientId, clientUserId);
                await stockTransactionLogHelper.Insert(toType, data.StockTransferId, data.ToClientStockId, data.TransferDate, data.StockTransferItem, clientId, clientUserId);
                // Sign -1 takes the items out of the source stock, and sign 1 adds them to the
                // destination stock.
                await stockTransactionStatisticsHelper.UpdateStatistics(data.StockTransferItem, -1, data.FromClientStockId, clientId, clientUserId);
                await stockTransactionStatisticsHelper.UpdateStatistics(data.StockTransferItem, 1, data.ToClientStockId, clientId, clientUserId);
                return await GetById(data.StockTransferId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                // EF Core clears CurrentTransaction after a commit, so a rollback is attempted
                // only when the failure came before the commit; a failure in the logging or
                // statistics steps leaves the saved transfer in place and still returns null.
                if (db.Database.CurrentTransaction != null)
                    await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Insert", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Updates a transfer header, adds, changes or removes its items, and reapplies logs and
        /// statistics; returns null when the id is missing, the item list is empty, or a step
        /// fails.
        /// </summary>
        public override async Task<ClientModel.StockTransactionSection.StockTransferViewModel> Edit(ClientModel.StockTransactionSection.StockTransferViewModel model, int clientId, string clientUserId)
        {
            if (model.StockTransferId == null || model.StockTransferItem.Count == 0)
                return null;
            // The old transfer is loaded untracked, before the try block, so its items describe
            // the stock effect as it stood before the edit. If no transfer is found, the exception
            // goes to the caller and is not logged here.
            var data = await db.StockTransfers.Include(s => s.StockTransferItem).Where(s => s.StockTransferId == model.StockTransferId && s.ClientId == clientId).AsNoTracking().FirstOrDefaultAsync() ?? throw new Exception("Stock Transfer Not Found");
            var transaction = db.Database.BeginTransaction();
            // Set to true once the old statistics have been undone, so the catch block knows
            // whether it must put them back.
            var reversed = false;
            try
            {
                await CheckClientUserClientStock(model.FromClientStockId, clientUserId);

                // Undoes the old effect with the signs swapped relative to Insert: 1 returns the
                // old items to the old source stock, and -1 takes them from the old destination.
                await stockTransactionStatisticsHelper.UpdateStatistics(data.StockTransferItem, 1, data.FromClientStockId, clientId, clientUserId);
                await stockTransactionStatisticsHelper.UpdateStatistics(data.StockTransferItem, -1, data.ToClientStockId, clientId, clientUserId);
                reversed = true;

                // Names both item collections in skipedProperty before base.Edit; the loops below
                // handle the items themselves.
                skipedProperty.AddRange(new string[] { nameof(model.StockTransferItem), nameof(model.StockTransferItem_Delete) });
                var transfer = await base.Edit(model, clientId, clientUserId);
                if (transfer == null || model.StockTransferId == null)
                    throw new Exception("StockTransfer Base Edit Failed");

                if (model.StockTransferItem != null && model.StockTransferItem.Count > 0)
                {
                    foreach (var item in model.StockTransferItem)
                    {
                        // An item is matched by client, transfer and item id; when nothing
                        // matches, including for an item id that is new or belongs to another
                        // transfer, a new row is created.
                        var transferItem = await db.StockTransferItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.StockTransferId == model.StockTransferId && s.StockTransferItemId == item.StockTransferItemId);
                        if (transferItem == null)
                        {
                            transferItem = Mapper.Map<Model.StockTransactionSection.StockTransferItem>(item);
                            transferItem.ClientId = clientId;
                            transferItem.StockTransferId = (int)model.StockTransferId;
                            // Each new item gets its own code and is saved right away, instead of
                            // being numbered as one batch the way Insert does it.
                            transferItem.Code = await NextCode<Model.StockTransactionSection.StockTransferItem>(clientId);
                            transferItem.CreatedId = clientUserId;
                            transferItem.CreatedDate = DateTime.UtcNow;
                            db.StockTransferItems.Add(transferItem);
                            await db.SaveChangesAsync();
                        }
                        else
                        {
                            transferItem.ProductId = item.ProductId;
                            transferItem.ProductUnitId = item.ProductUnitId;
                            transferItem.Count = item.Count;
                            transferItem.Notes = item.Notes;
                            transferItem.ExpirationDate = item.ExpirationDate;
                            // The tracked entity is changed in place and is saved by the
                            // SaveChangesAsync after the delete loop.
                            transferItem = Set2M(transferItem, clientUserId);
                        }
                    }
                }

                // Ids listed for deletion that do not match a row for this client are skipped
                // without an error.
                if (model.StockTransferItem_Delete != null && model.StockTransferItem_Delete.Count > 0)
                {
                    foreach (var item in model.StockTransferItem_Delete)
                    {
                        var transferItem = await db.StockTransferItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.StockTransferItemId == item);
                        if (transferItem != null)
                            db.StockTransferItems.Remove(transferItem);
                    }
                }
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                // The item list is read again after the commit, so it holds added and changed
                // items and leaves out deleted ones. Logs and statistics use the model's stocks
                // and date, which may differ from the old ones.
                var newItemList = await db.StockTransferItems.Where(s => s.ClientId == clientId && s.StockTransferId == data.StockTransferId).ToListAsync();
                await stockTransactionLogHelper.Update(fromType, data.StockTransferId, model.FromClientStockId, model.TransferDate, newItemList, clientId, clientUserId);
                await stockTransactionLogHelper.Update(toType, data.StockTransferId, model.ToClientStockId, model.TransferDate, newItemList, clientId, clientUserId);

                await stockTransactionStatisticsHelper.UpdateStatistics(newItemList, -1, model.FromClientStockId, clientId, clientUserId);
                await stockTransactionStatisticsHelper.UpdateStatistics(newItemList, 1, model.ToClientStockId, clientId, clientUserId);
                // Cleared after the new effect is applied, so a later failure does not restore the
                // old statistics on top of the new ones.
                reversed = false;

                return await GetById(data.StockTransferId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null)
                    await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                // When the old effect was undone but the new one was never applied, the old effect
                // is applied again with the Insert signs.
                if (reversed)
                {
                    await stockTransactionStatisticsHelper.UpdateStatistics(data.StockTransferItem, -1, data.FromClientStockId, clientId, clientUserId);
                    await stockTransactionStatisticsHelper.UpdateStatistics(data.StockTransferItem, 1, data.ToClientStockId, clientId, clientUserId);
                }
                await LogError(ex, GetType().Name + "/Edit", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes a transfer and its items, removes both of its log entries, and undoes its
        /// statistics effect; returns false on any failure, including a transfer that is not found.
        /// </summary>
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                // Loaded with tracking so the removals below apply. The items stay in memory after
                // the save and are used later to undo the statistics.
                var data = await db.StockTransfers.Include(s => s.StockTransferItem).Where(s => s.StockTransferId == id && s.ClientId == clientId).FirstOrDefaultAsync() ?? throw new Exception("Stock Transfer Not Found");
                db.StockTransferItems.RemoveRange(data.StockTransferItem);
                db.StockTransfers.Remove(data);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                await stockTransactionLogHelper.Delete(fromType, id, clientId, clientUserId);
                await stockTransactionLogHelper.Delete(toType, id, clientId, clientUserId);

                // Signs are swapped relative to Insert, which gives the items back to the source
                // stock and takes them out of the destination.
                await stockTransactionStatisticsHelper.UpdateStatistics(data.StockTransferItem, 1, data.FromClientStockId, clientId, clientUserId);
                await stockTransactionStatisticsHelper.UpdateStatistics(data.StockTransferItem, -1, data.ToClientStockId, clientId, clientUserId);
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
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns one page of transfers that match the filters, together with the total match
        /// count, or null on failure.
        /// </summary>
        public async Task<Core.Model.SearchResponseViewModel> Search(ClientModel.StockTransactionSection.StockTransferSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // When no source stocks are given, the search is limited to the stocks returned
                // for this user; when a list is given, the user is checked against it.
                if (model.FromClientStockList == null)
                {
                    model.FromClientStockList = await GetClientUserStocks(clientUserId);
                }
                else
                {
                    await CheckClientUserClientStock(model.FromClientStockList, clientUserId);
                }

                // Widens the range to whole days: From is set to 00:00:00 and To to 23:59:59, so a
                // To value on any day keeps transfers from the rest of that day.
                model.TransferDateFrom = Core.Helper.DateTimeHelper.ChangeTime(model.TransferDateFrom, 0, 0, 0, 0);
                model.TransferDateTo = Core.Helper.DateTimeHelper.ChangeTime(model.TransferDateTo, 23, 59, 59, 0);

                // Each filter that is null or empty is skipped; transfers with no TransferDate are
                // left out whenever either date bound is set. Results are ordered newest first.
                var query = db.StockTransfers.Include(s => s.FromClientStock).Include(s => s.ToClientStock).AsNoTracking().Where(s => s.ClientId == clientId
                    && (string.IsNullOrEmpty(model.Notes) || (s.Notes != null && s.Notes.Contains(model.Notes)))
                    && (model.FromClientStockList == null || model.FromClientStockList.Contains(s.FromClientStockId))
                    && (model.ToClientStockList == null || model.ToClientStockList.Contains(s.ToClientStockId))
                    && (model.Code == null || s.Code == model.Code)
                    && (model.TransferDateFrom == null || (s.TransferDate != null && s.TransferDate >= model.TransferDateFrom))
                    && (model.TransferDateTo == null || (s.TransferDate != null && s.TransferDate <= model.TransferDateTo))
                    ).OrderByDescending(s => s.TransferDate);

                // Total counts every match before paging, and Data holds only the Skip/Take page,
                // with the two stock names taken from the included stock rows.
                var response = new Core.Model.SearchResponseViewModel
                {
                    Total = await query.CountAsync(),
                    Data = await query.Select(s => new
                    {
                        s.StockTransferId,
                        s.FromClientStockId,
                        s.ToClientStockId,
                        ToStockName = s.ToClientStock.Name,
                        FromStockName = s.FromClientStock.Name,
                        s.TransferDate,
                        s.Notes,
                        s.Code,
                    }).Skip(model.Skip).Take(model.Take).AsNoTracking().ToListAsync()
                };
                return response;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Search", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Rewrites the source and destination log entries for every transfer of the client, using
        /// the stored items. An exception stops the loop, so transfers after the failing one are
        /// not rebuilt, and the error is logged.
        /// </summary>
        public async Task RebuildLog(int clientId, string clientUserId)
        {
            try
            {
                var list = await db.StockTransfers.Include(s => s.StockTransferItem).Where(s => s.ClientId == clientId).ToListAsync();
                foreach (var item in list)
                {
                    await stockTransactionLogHelper.Update(fromType, item.StockTransferId, item.FromClientStockId, item.TransferDate, item.StockTransferItem, clientId, clientUserId);
                    await stockTransactionLogHelper.Update(toType, item.StockTransferId, item.ToClientStockId, item.TransferDate, item.StockTransferItem, clientId, clientUserId);
                }
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/RebuildLog", clientId, clientUserId);
            }
        }
    }
}
