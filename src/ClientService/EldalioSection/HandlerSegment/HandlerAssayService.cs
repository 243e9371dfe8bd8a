/*
 * Manages handler assay records, each made of a header row plus two child sets: items priced per
 * linear meter and products priced per unit, both priced from the assay's handler price list.
 * Insert and Edit work inside one database transaction. They save the header, then each child with
 * its cost filled in, then sum the child costs into the header's TotalProductCost, and then
 * commit. After the commit, an assay tied to a client stock has its product rows written to the
 * stock transaction log and applied to stock statistics as outgoing quantities. Edit and Delete
 * first undo the statistics that were applied earlier.
 */
using AutoMapper;
using ClientModel.EldalioSection.HandlerSegment.Assay;
using ClientModel.EldalioSection.HandlerSegment.SqlView;
using ClientService.ClientUserSection;
using ClientService.StockTransactionSection.Helper;
using Core.Enum.Table;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.EldalioSection.HandlerSegment.Assay;
using Model.EldalioSection.HandlerSegment.PriceList;
using Model.EldalioSection.HandlerSegment.SqlView;
using Model.ClientSection;
using Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace ClientService.EldalioSection.HandlerSegment
{
    /// <summary>
    /// خدمة طلبات المناولة
    /// </summary>
    public class HandlerAssayService : BaseAssayService<HandlerAssay, HandlerAssayViewModel>, IHandlerAssayService
    {
        IStockTransactionLogHelper stockTransactionLogHelper;
        IStockTransactionStatisticsHelper stockTransactionStatisticsHelper;
        /// <summary>
        /// Log type key passed to every stockTransactionLogHelper call, so log rows from this
        /// service can be found again by Update and Delete.
        /// </summary>
        private readonly string type;
        /// <summary>
        /// Direction sign for stock statistics: -1 applies product quantities as outgoing, and
        /// multiplying by -1 gives +1, which undoes an earlier application.
        /// </summary>
        private readonly int inOutType;

        /// <summary>
        /// مساعد تقارير طلبات المناولة
        /// </summary>
        private readonly IEldalioAssayReportHelper assayReportHelper;

        /// <summary>
        /// All dependencies come from the caller. The base class receives the shared database,
        /// mapper, Mongo and client-user services; the two stock helpers and the report helper are
        /// kept for use after commits and for export.
        /// </summary>
        public HandlerAssayService(SqlContext db,
                                  IMapper mapper,
                                  IMongoDatabaseSettings mongoDBSettings,
                                  IMongoClient mongoClient,
                                  IClientUserService clientUserService,
                                  IStockTransactionLogHelper stockTransactionLogHelper,
                                  IStockTransactionStatisticsHelper stockTransactionStatisticsHelper,
                                  IEldalioAssayReportHelper assayReportHelper)
                                : base(db, mapper, mongoDBSettings, mongoClient, clientUserService)
        {
            this.stockTransactionLogHelper = stockTransactionLogHelper;
            this.stockTransactionStatisticsHelper = stockTransactionStatisticsHelper;
            this.type = Mongo.Precalculated.StockTransaction.StockTransactionLogTypeEnum.HandlerAssay; // HandlerAssay
            this.inOutType = -1; // out
            this.assayReportHelper = assayReportHelper;
        }

        /// <summary>
        /// Listing every assay without a filter is blocked; callers must use Search, which pages
        /// and scopes by client.
        /// </summary>
        public override Task<List<HandlerAssayViewModel>> GetAll(int clientId, string clientUserId)
        {
            // Throws on every call, whatever the arguments.
            throw new Exception("you're not allowed to call this function");
        }

        /// <summary>
        /// Returns the view model with both child lists filled. It returns null both when no header
        /// matches the id within the client and when any step fails, so callers cannot tell the two
        /// cases apart.
        /// </summary>
        public override async Task<HandlerAssayViewModel?> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                HandlerAssay? data = await db.HandlerAssaies.FirstOrDefaultAsync(s => s.ClientId == clientId &&
                                                                                s.HandlerAssayId == id);

                // Mapping a null entity gives a null view model, which the next check turns into
                // the not-found result.
                HandlerAssayViewModel? HandlerAssayViewModel = Mapper.Map<HandlerAssayViewModel?>(data);

                if (HandlerAssayViewModel == null)
                    return null;

                // Children are read untracked because they are only mapped for output, and they
                // are filtered by client as well as by assay id.
                var HandlerAssayItems = await db.HandlerAssayItems.Where(s => s.HandlerAssayId == HandlerAssayViewModel.HandlerAssayId &&
                                                                                    s.ClientId == clientId)
                                                    .AsNoTracking()
                                                    .ToListAsync();
                HandlerAssayViewModel.HandlerAssayItem = Mapper.Map<List<HandlerAssayItemViewModel>>(HandlerAssayItems);

                var HandlerProductAssaies = await db.HandlerProductAssaies.Where(s => s.HandlerAssayId == HandlerAssayViewModel.HandlerAssayId &&
                                                                                    s.ClientId == clientId)
                                                                        .AsNoTracking()
                                                                        .ToListAsync();
                HandlerAssayViewModel.HandlerProductAssay = Mapper.Map<List<HandlerProductAssayViewModel>>(HandlerProductAssaies);

                return HandlerAssayViewModel;
            }
            catch (Exception ex)
            {
                // The error is logged with the requested id, and the method returns null instead
                // of throwing.
                await this.LogError(ex, url: "HandlerAssay/GetById", clientId, clientUserId, model: id);
                return null;
            }
        }

        /// <summary>
        /// Creates an assay and its children in one transaction, then updates stock data after the
        /// commit and returns a fresh read through GetById. It returns null when the profit-ratio
        /// configuration cannot be read or when any step throws.
        /// </summary>
        public override async Task<HandlerAssayViewModel?> Insert(HandlerAssayViewModel model, int clientId, string clientUserId)
        {

            // Started before the permission check, so every early return below must roll back and
            // dispose it itself.
            var transaction = db.Database.BeginTransaction();
            try
            {
                #region Check Permission 
                // Users without AllowBoth permission on HandlerAssay cannot choose the profit
                // ratio. It is replaced with the client's configured HandlerAssayProfitRatio.
                // Users with the permission keep the ratio they sent.
                if (!await clientUserSer.CheckPermission(clientUserId, clientId, PartTypeEnum.HandlerAssay, PermissionTypeEnum.AllowBoth))
                {
                    var clientConfiguration = await this.db.ClientConfigurations.FirstOrDefaultAsync(s => s.ClientId == clientId
                                                                          && s.ClientConfigurationTypeId == (int)ClientConfigurationTypeEnum.Money);

                    // With no Money configuration row for the client, the ratio cannot be set and
                    // the insert is refused.
                    if (clientConfiguration == null)
                    {
                        await transaction.RollbackAsync();
                        await transaction.DisposeAsync();
                        return null;
                    }

                    // The configuration is stored as JSON text; a result that deserializes to null
                    // also refuses the insert.
                    Core.Model.ClientSection.ClientConfiguration.MoneyConfig? moneyConfig = JsonConvert.DeserializeObject<Core.Model.ClientSection.ClientConfiguration.MoneyConfig>(clientConfiguration.Json);
                    if (moneyConfig == null)
                    {
                        await transaction.RollbackAsync();
                        await transaction.DisposeAsync();
                        return null;
                    }

                    model.ProfitRatio = moneyConfig.HandlerAssayProfitRatio;
                }

                #endregion

                HandlerAssay HandlerAssay = Mapper.Map<HandlerAssay>(model);
                // Set4C prepares the new entity for this client and user before it is added.
                HandlerAssay = await Set4C(HandlerAssay, clientId, clientUserId);

                // Empty child lists are set so that the header save does not also insert children
                // mapped from the model. Each child is inserted separately below so its cost can
                // be computed first.
                HandlerAssay.HandlerAssayItem = new List<HandlerAssayItem>();
                HandlerAssay.HandlerProductAssay = new List<HandlerProductAssay>();

                await db.HandlerAssaies.AddAsync(HandlerAssay);
                // Saved now so the database assigns HandlerAssayId, which every child row needs as
                // its foreign key.
                await db.SaveChangesAsync();

                #region Insert HandlerAssayItem and HandlerProductAssay
                if (model.HandlerAssayItem != null && model.HandlerAssayItem.Count > 0)
                {
                    foreach (var HandlerAssayItem in model.HandlerAssayItem)
                    {
                        // The header's HandlerPriceListId is passed so that each item is priced
                        // against the same list the assay uses.
                        await this.InsertHandlerAssayItem(HandlerAssayItem, HandlerAssay.HandlerAssayId, HandlerAssay.HandlerPriceListId, clientId, clientUserId);
                    }
                }

                if (model.HandlerProductAssay != null && model.HandlerProductAssay.Count > 0)
                {
                    foreach (var item in model.HandlerProductAssay)
                    {
                        await this.InsertHandlerProductAssay(item, HandlerAssay.HandlerAssayId, HandlerAssay.HandlerPriceListId, clientId, clientUserId);
                    }
                }

                // Must run after all children are saved, because it reads them back from the
                // database to sum their costs into the header.
                await this.UpdateTotalProductCost(HandlerAssay.HandlerAssayId, clientId);

                await db.SaveChangesAsync();

                // Commit happens before the stock helpers run, so the log and statistics are
                // written outside the transaction. If they fail, the catch finds no current
                // transaction and only logs the error; the assay stays saved.
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                // Stock log and statistics apply only to assays tied to a client stock. Assays
                // without a stock skip this step entirely.
                if (HandlerAssay.ClientStockId.HasValue)
                {
                    await stockTransactionLogHelper.Insert(type: type,
                        id: HandlerAssay.HandlerAssayId,
                        clientStockId: HandlerAssay.ClientStockId.Value,
                        date: HandlerAssay.ReleaseDate,
                        list: HandlerAssay.HandlerProductAssay,
                        clientId: clientId,
                        clientUserId: clientUserId);
                    // Applies the product rows with inOutType -1, counting their quantities as
                    // leaving this stock.
                    await stockTransactionStatisticsHelper.UpdateStatistics(HandlerAssay.HandlerProductAssay, inOutType, HandlerAssay.ClientStockId.Value, clientId, clientUserId);
                }


                #endregion

                // The result is re-read instead of mapped from the entity, so it has the computed
                // costs and both child lists exactly as stored.
                return await this.GetById(HandlerAssay.HandlerAssayId, clientId: clientId, clientUserId: clientUserId);
            }
            catch (Exception ex)
            {
                // The rollback is skipped once the transaction has been committed, for example
                // when a stock helper throws after CommitAsync.
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await this.LogError(ex, url: "HandlerAssay/Insert", clientId, clientUserId, model: model);
                return null;
            }
            finally
            {
                if (transaction != null) { transaction.Dispose(); }
            }
        }

        /// <summary>
        /// Updates the header and adds, updates or removes children in one transaction. The stock
        /// statistics are handled in three steps: the old product quantities are undone before the
        /// change, and the stored rows are applied again after the commit.
        /// </summary>
        public override async Task<HandlerAssayViewModel?> Edit(HandlerAssayViewModel model, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                #region Check Exist 
                if (!model.HandlerAssayId.HasValue)
                    return null;
                // Loads the stored assay entity through the two-argument GetById. Its
                // ClientStockId, HandlerAssayId, HandlerPriceListId and product rows describe the
                // state before this edit.
                HandlerAssay? data = await this.GetById(model.HandlerAssayId.Value, clientId);

                #endregion

                #region Check Permission 
                // The same rule as Insert: without AllowBoth permission, the sent profit ratio is
                // replaced by the client's configured one.
                if (!await clientUserSer.CheckPermission(clientUserId, clientId, PartTypeEnum.HandlerAssay, PermissionTypeEnum.AllowBoth))
                {
                    var clientConfiguration = await this.db.ClientConfigurations.FirstOrDefaultAsync(s => s.ClientId == clientId
                                                                          && s.ClientConfigurationTypeId == (int)ClientConfigurationTypeEnum.Money);

                    if (clientConfiguration == null)
                    {
                        await transaction.RollbackAsync();
                        await transaction.DisposeAsync();
                        return null;
                    }

                    Core.Model.ClientSection.ClientConfiguration.MoneyConfig? moneyConfig = JsonConvert.DeserializeObject<Core.Model.ClientSection.ClientConfiguration.MoneyConfig>(clientConfiguration.Json);
                    if (moneyConfig == null)
                    {
                        await transaction.RollbackAsync();
                        await transaction.DisposeAsync();
                        return null;
                    }

                    model.ProfitRatio = moneyConfig.HandlerAssayProfitRatio;
                }

                #endregion

                #region Update Stock Statistics
                // Multiplying by -1 gives +1, which undoes the outgoing quantities applied when
                // the stored products were last saved. The new quantities are applied after the
                // commit.
                if (data.ClientStockId.HasValue)
                {
                    await stockTransactionStatisticsHelper.UpdateStatistics(data.HandlerProductAssay, -1 * inOutType, data.ClientStockId.Value, clientId, clientUserId);
                }
                #endregion

                #region Update HandlerAssay

                // The child collections and the two delete-id lists are added to skipedProperty
                // before base.Edit runs. The loops below write the children instead.
                this.skipedProperty.AddRange(new List<string>()
                    {
                        "HandlerAssayItem",
                        "HandlerAssayItem_Delete",
                        "HandlerProductAssay_Delete",
                        "HandlerProductAssay",
                    });

                // If the base edit fails, the transaction is rolled back and the statistics
                // reversal done above is applied again with inOutType, putting the figures back as
                // they were.
                var HandlerAssay = await base.Edit(model, clientId, clientUserId);
                if (HandlerAssay == null || !HandlerAssay.HandlerAssayId.HasValue)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    if (data.ClientStockId.HasValue)
                        await stockTransactionStatisticsHelper.UpdateStatistics(data.HandlerProductAssay, inOutType, data.ClientStockId.Value, clientId, clientUserId);
                    return null;
                }

                #endregion

                #region Insert & Update & Delete HandlerAssayItem
                // Upsert by id: a row is updated only when its id exists for this client and this
                // assay. Any other id, including a missing one, inserts a new row.
                if (model.HandlerAssayItem != null && model.HandlerAssayItem.Count > 0)
                {
                    foreach (var item in model.HandlerAssayItem)
                    {
                        var obj = await db.HandlerAssayItems.FirstOrDefaultAsync(s => s.ClientId == clientId
                                                                                 && s.HandlerAssayItemId == item.HandlerAssayItemId
                                                                                 && s.HandlerAssayId == HandlerAssay.HandlerAssayId);
                        if (obj == null)
                        {
                            // New items are priced against HandlerAssay.HandlerPriceListId, the
                            // price list of the edited header.
                            await InsertHandlerAssayItem(item, data.HandlerAssayId, HandlerAssay.HandlerPriceListId, clientId, clientUserId);
                        }
                        else
                        {
                            // Only Amount, Height, Notes and HandlerUnitId are copied. SetUnitCost
                            // then recomputes MeterPrice, LinearMeters, UnitCost and
                            // PriceBreakdown from them.
                            obj.Amount = item.Amount;
                            obj.Height = item.Height;
                            obj.Notes = item.Notes;
                            obj.HandlerUnitId = item.HandlerUnitId;
                            obj = Set2M(obj, clientUserId);
                            // Existing items are repriced against data.HandlerPriceListId, the
                            // price list id read before base.Edit ran.
                            await this.SetUnitCost(obj, clientId, data.HandlerPriceListId);
                            await db.SaveChangesAsync();
                        }
                    }
                }

                // Delete ids are matched within this client and this assay. Unknown ids are
                // ignored. The removals are only marked here and saved with a later
                // SaveChangesAsync.
                if (model.HandlerAssayItem_Delete != null && model.HandlerAssayItem_Delete.Count > 0)
                {
                    foreach (var item in model.HandlerAssayItem_Delete)
                    {
                        var obj = await db.HandlerAssayItems.FirstOrDefaultAsync(s => s.ClientId == clientId
                                                                                 && s.HandlerAssayId == HandlerAssay.HandlerAssayId
                                                                                 && s.HandlerAssayItemId == item);
                        if (obj != null) { db.HandlerAssayItems.Remove(obj); }
                    }
                }

                if (model.HandlerProductAssay != null && model.HandlerProductAssay.Count > 0)
                {
                    foreach (var item in model.HandlerProductAssay)
                    {
                        var obj = await db.HandlerProductAssaies.FirstOrDefaultAsync(s => s.ClientId == clientId
                                                                                 && s.HandlerProductAssayId == item.HandlerProductAssayId
                                                                                 && s.HandlerAssayId == HandlerAssay.HandlerAssayId);
                        if (obj == null)
                        {
                            // New product rows are priced against the edited header's
                            // HandlerPriceListId.
                            await InsertHandlerProductAssay(item, data.HandlerAssayId, HandlerAssay.HandlerPriceListId, clientId, clientUserId);
                        }
                        else
                        {
                            obj.ProductId = item.ProductId;
                            obj.Notes = item.Notes;
                            obj.ProductUnitId = item.ProductUnitId;
                            obj.Count = item.Count;
                            obj = Set2M(obj, clientUserId);
                            // SetProductCost leaves the cost fields untouched when the price list
                            // has no row for this product and unit. The row then keeps its earlier
                            // cost.
                            await this.SetProductCost(obj, clientId, data.HandlerPriceListId);
                            await db.SaveChangesAsync();
                        }
                    }
                }

                if (model.HandlerProductAssay_Delete != null && model.HandlerProductAssay_Delete.Count > 0)
                {
                    foreach (var item in model.HandlerProductAssay_Delete)
                    {
                        var obj = await db.HandlerProductAssaies.FirstOrDefaultAsync(s => s.ClientId == clientId
                                                                                 && s.HandlerAssayId == HandlerAssay.HandlerAssayId
                                                                                 && s.HandlerProductAssayId == item);

                        if (obj != null) db.HandlerProductAssaies.Remove(obj);
                    }
                }

                // Recomputes the header total from the stored child rows after all inserts and
                // updates are saved.
                await UpdateTotalProductCost(data.HandlerAssayId, clientId);

                await db.SaveChangesAsync();
                #endregion

                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                #region Update Stock Transaction And Statistics
                // Product rows are re-read after the commit, so the log and statistics see the
                // final set, with added, changed and removed rows already applied.
                var newItemList = await this.db.HandlerProductAssaies.Where(s => s.ClientId == clientId
                                                                                  && s.HandlerAssayId == data.HandlerAssayId).ToListAsync();
                if (HandlerAssay.ClientStockId.HasValue)
                {
                    // Replaces this assay's log entry with the stock, release date and product
                    // list after the edit.
                    await stockTransactionLogHelper.Update(type: type,
                                    id: data.HandlerAssayId,
                                    clientStockId: HandlerAssay.ClientStockId.Value,
                                    date: HandlerAssay.ReleaseDate,
                                    list: newItemList,
                                    clientId: clientId,
                                    clientUserId: clientUserId);
                    // Reapplies the quantities as outgoing, completing the reversal done before
                    // base.Edit.
                    await stockTransactionStatisticsHelper.UpdateStatistics(newItemList, inOutType, HandlerAssay.ClientStockId.Value, clientId, clientUserId);
                }

                #endregion

                // Returns the assay re-read through GetById, or null if that read fails.
                return await this.GetById(HandlerAssay.HandlerAssayId.Value, clientId: clientId, clientUserId: clientUserId);
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await this.LogError(ex, url: "HandlerPriceList/Edit", clientId, clientUserId, model: model);
                return null;
            }
            finally
            {
                if (transaction != null) { transaction.Dispose(); }
            }
        }

        /// <summary>
        /// Removes an assay and its item rows in one transaction. After the commit, a stock-linked
        /// assay has its statistics reversed and its log entry deleted. It returns false when the
        /// assay is not found or any step throws.
        /// </summary>
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                // The stored entity is loaded first; its stock id and product rows are still
                // needed after it is removed.
                HandlerAssay? data = await this.GetById(id, clientId);
                if (data == null)
                    return false;

                // Item rows are removed explicitly in the same save as the header.
                var HandlerAssayItemList = await db.HandlerAssayItems.Where(s => s.ClientId == clientId && s.HandlerAssayId == id).ToListAsync();
                db.HandlerAssayItems.RemoveRange(HandlerAssayItemList);

                db.HandlerAssaies.Remove(data);

                await db.SaveChangesAsync();

                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                if (data.ClientStockId.HasValue)
                {
                    // Multiplying by -1 undoes the outgoing quantities this assay had applied to
                    // the stock.
                    await stockTransactionStatisticsHelper.UpdateStatistics(data.HandlerProductAssay, -1 * inOutType, data.ClientStockId.Value, clientId, clientUserId);
                    await stockTransactionLogHelper.Delete(type: type,
                                              id: id,
                                              clientId: clientId,
                                              clientUserId: clientUserId);
                }

                return true;
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await this.LogError(ex, url: "HandlerAssay/Delete", clientId, clientUserId, model: id);
                return false;
            }
            finally
            {
                if (transaction != null) { transaction.Dispose(); }
            }
        }
        #region Search And Report
        /// <summary>
        /// Pages the SV_HandlerAssay view for one client. A criterion that is null (or empty, for
        /// Notes) is ignored, and the rest are combined with AND.
        /// </summary>
        public async Task<SearchResponseViewModel?> Search(HandlerAssaySearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // Notes is passed through ShadowText before being used in the Contains filter.
                model.Notes = await ShadowText(model.Notes);

                var query = this.db.SV_HandlerAssay.Where(s =>
                                                    s.ClientId == clientId &&
                                                    (string.IsNullOrEmpty(model.Notes) || s.Notes.Contains(model.Notes)) &&
                                                    (model.Code == null || s.Code == model.Code) &&
                                                    (model.ClientBranchId == null || s.ClientBranchId == model.ClientBranchId) &&
                                                    (model.CustomerId == null || s.CustomerId == model.CustomerId) &&
                                                    (model.SellerId == null || s.SellerId == model.SellerId))
                                              .AsNoTracking();


                SearchResponseViewModel response = new SearchResponseViewModel();
                // The total counts every matching row before paging, so a client can work out the
                // page count. For example, Skip 20 and Take 10 over 57 matches returns rows 21 to
                // 30 with Total 57.
                response.Total = await query.CountAsync();
                response.Data = Mapper.Map<List<SV_HandlerAssayViewModel>>(await query.Skip(model.Skip)
                                                                                     .Take(model.Take)
                                                                                     .AsNoTracking()
                                                                                     .ToListAsync());

                return response;
            }
            catch (Exception ex)
            {
                await this.LogError(ex, url: "HandlerAssay/Search", clientId, clientUserId, model: model);
                return null;
            }
        }
        #endregion
        #region Privates
        /// <summary>
        /// Inserts one item under the given assay. Its cost is computed before the row is added,
        /// and the row is saved at once.
        /// </summary>
        private async Task InsertHandlerAssayItem(HandlerAssayItemViewModel model, int HandlerAssayId, int HandlerPriceListId, int clientId, string clientUserId)
        {
            var HandlerAssayItem = Mapper.Map<HandlerAssayItem>(model);
            HandlerAssayItem = await Set4C(HandlerAssayItem, clientId, clientUserId);
            HandlerAssayItem.HandlerAssayId = HandlerAssayId;
            await SetUnitCost(HandlerAssayItem, clientId, HandlerPriceListId);

            await db.HandlerAssayItems.AddAsync(HandlerAssayItem);
            await db.SaveChangesAsync();
        }
        /// <summary>
        /// Inserts one product row under the given assay, priced before it is added, and saves it
        /// at once.
        /// </summary>
        private async Task InsertHandlerProductAssay(HandlerProductAssayViewModel model, int HandlerAssayId, int HandlerPriceListId, int clientId, string clientUserId)
        {
            var product = Mapper.Map<Model.EldalioSection.HandlerSegment.Assay.HandlerProductAssay>(model);
            product = await Set4C(product, clientId, clientUserId);
            product.HandlerAssayId = HandlerAssayId;
            await SetProductCost(product, clientId, HandlerPriceListId);

            await db.HandlerProductAssaies.AddAsync(product);
            await db.SaveChangesAsync();
        }
        /// <summary>
        /// Looks up the price for this product and unit in the given price list. It sets
        /// ListUnitPrice, sets UnitCost to price times Count, and writes a readable breakdown using
        /// the product and unit names. For example, price 15 and Count 3 give UnitCost 45.
        /// </summary>
        private async Task SetProductCost(Model.EldalioSection.HandlerSegment.Assay.HandlerProductAssay model, int clientId, int HandlerPriceListId)
        {
            var product = await this.db.HandlerProductPriceListItems
                .Include(s => s.Product)
                .Include(s => s.ProductUnit)
                    .ThenInclude(u => u.Unit)
                .Where(s => s.ClientId == clientId &&
                                    s.HandlerPriceListId == HandlerPriceListId &&
                                    s.ProductUnitId == model.ProductUnitId &&
                                    s.ProductId == model.ProductId)
                .FirstOrDefaultAsync();

            // With no matching price row, the method returns without changing anything.
            if (product == null) return;

            model.ListUnitPrice = product.Price;
            model.UnitCost = (decimal)product.Price * (decimal)model.Count;

            // Fallback labels keep the breakdown text readable when the product or unit navigation
            // is missing.
            var productName = product.Product?.Name ?? "منتج";
            var unitName = product.ProductUnit?.Unit?.Name ?? "";
            model.PriceBreakdown = $"سعر {productName} ({unitName}): {product.Price:N2} × {model.Count} = {model.UnitCost:N2}";
        }
        /// <summary>
        /// Chooses the price row for an item from all rows of the price list. It takes the first
        /// row with the same HandlerUnitId, then the first row with no unit, then any first row. It
        /// returns null only when the list has no rows. An item with a null HandlerUnitId matches a
        /// null-unit row in the first step.
        /// </summary>
        private async Task<HandlerPriceListItem?> FindLinearMeterPriceAsync(HandlerAssayItem obj, int clientId, int handlerPriceListId)
        {
            var candidates = await this.db.HandlerPriceListItems
                .Where(s => s.ClientId == clientId && s.HandlerPriceListId == handlerPriceListId)
                .ToListAsync();

            if (candidates.Count == 0) return null;

            // Specific unit
            var specific = candidates.FirstOrDefault(s => s.HandlerUnitId == obj.HandlerUnitId);
            if (specific != null) return specific;

            // Wildcard (no unit specified)
            var wildcard = candidates.FirstOrDefault(s => s.HandlerUnitId == null)
                ?? candidates.FirstOrDefault();

            return wildcard;
        }
        /// <summary>
        /// Sets TotalProductCost to the sum of item costs plus the sum of product costs, recomputed
        /// from the stored rows each time rather than added to the old total. For example, items
        /// costing 120 and null plus one product costing 45 give 165.
        /// </summary>
        private async Task UpdateTotalProductCost(int assayId, int clientId)
        {
            var assay = await db.HandlerAssaies.Include(s => s.HandlerAssayItem)
                                          .Include(s => s.HandlerProductAssay)
                                          .Where(s => s.HandlerAssayId == assayId && s.ClientId == clientId)
                                          .FirstOrDefaultAsync();

            if (assay == null || assay.HandlerAssayItem == null)
            {
                // Throwing here sends Insert and Edit to their catch blocks, which roll back the
                // open transaction.
                throw new Exception("Error in Update Total ProductCost");
            }

            // Items with a null UnitCost, such as those priced without a price row, add nothing to
            // the sum.
            var itemsCost = assay.HandlerAssayItem.Sum(s => s.UnitCost);
            if (itemsCost.HasValue)
            {
                // Assignment, not addition, so a total left from an earlier call does not carry
                // over.
                assay.TotalProductCost = itemsCost.Value;
                await db.SaveChangesAsync();
            }

            var productsCost = assay.HandlerProductAssay.Sum(s => s.UnitCost);
            if (productsCost.HasValue)
            {
                assay.TotalProductCost = assay.TotalProductCost + productsCost.Value;
                await db.SaveChangesAsync();
            }
        }
        /// <summary>
        /// Prices one item per linear meter, using the row chosen by FindLinearMeterPriceAsync.
        /// When no row is found, all four cost fields are cleared, so the item counts as zero in
        /// the header total.
        /// </summary>
        private async Task SetUnitCost(HandlerAssayItem obj, int clientId, int handlerPriceListId)
        {
            var listPrice = await this.FindLinearMeterPriceAsync(obj, clientId, handlerPriceListId);
            if (listPrice == null)
            {
                obj.UnitCost = null;
                obj.MeterPrice = null;
                obj.LinearMeters = null;
                obj.PriceBreakdown = null;
                return;
            }

            // Height is divided by 100 and then multiplied by Amount. For example, Height 250 and
            // Amount 4 give 2.5 × 4 = 10 linear meters, and at a price of 12 UnitCost becomes 120.
            float linearMeters = (obj.Height / 100f) * obj.Amount;

            obj.MeterPrice = listPrice.Price;
            obj.LinearMeters = linearMeters;
            obj.UnitCost = (decimal)(listPrice.Price * linearMeters);

            // The unit name is read only to label the breakdown text, and it falls back to a fixed
            // label when the item has no unit or the unit is not found.
            var handlerUnit = obj.HandlerUnitId.HasValue
                ? await db.HandlerUnits.AsNoTracking().FirstOrDefaultAsync(u => u.HandlerUnitId == obj.HandlerUnitId)
                : null;
            var unitName = handlerUnit != null ? handlerUnit.Name : "هاندريل";

            obj.PriceBreakdown = $"سعر متر طولي {unitName}: {listPrice.Price:N2} × {linearMeters:N2} م.ط = {obj.UnitCost:N2}";
        }
        /// <summary>
        /// Report export is delegated to the report helper for the given assay id and client.
        /// </summary>
        public Task<string> ExportReport(int id, int clientId, string clientUserId)
        {
            return assayReportHelper.ExportHandlerReport(id, clientId, clientUserId);
        }
        #endregion
    }
}
