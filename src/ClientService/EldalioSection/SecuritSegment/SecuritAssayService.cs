/*
 * Manages securit assays for one client. Each assay header owns measured items, priced per square
 * or running metre, and product lines, priced per unit, and both are looked up in the assay's
 * price list. Insert and Edit run inside a database transaction: the header is saved or edited
 * first, then child rows are priced and saved one by one, and the assay total is rebuilt from them
 * before commit. After commit, and only when the assay has a client stock, the stock log and
 * statistics helpers receive the product lines. Edit and Delete first take back earlier statistics
 * by calling the helper with the negated direction.
 */
using AutoMapper;
using Core;
using Core.Model;
using DevExpress.XtraReports.UI;
using ClientModel.EldalioSection.SecuritSegment.Assay;
using ClientModel.EldalioSection.SecuritSegment.SqlView;
using ClientService.ClientUserSection;
using ClientService.StockTransactionSection.Helper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Model;
using Model.EldalioSection.SecuritSegment.Assay;
using Model.EldalioSection.SecuritSegment.PriceList;
using Model.EldalioSection.SecuritSegment.SecuritSettings;
using Model.EldalioSection.SecuritSegment.SqlView;
using MongoDB.Driver;
using Mongo;
using Mongo.Precalculated.StockTransaction;

namespace ClientService.EldalioSection.SecuritSegment
{

    /// <summary>
    /// Builds on BaseAssayService, whose db context, Mapper, LogError and Edit are used throughout.
    /// Queries on assays and their child rows filter by clientId as well as by id.
    /// </summary>
    public class SecuritAssayService : BaseAssayService<SecuritAssay, SecuritAssayViewModel>, ISecuritAssayService
    {

    /// <summary>
    /// Writes the stock transaction log entry for an assay. It is called after commit and only when
    /// the assay has a ClientStockId.
    /// </summary>
    private IStockTransactionLogHelper stockTransactionLogHelper;
    /// <summary>
    /// Adjusts stock statistics from a list of product lines, using a signed direction taken from
    /// inOutType.
    /// </summary>
    private IStockTransactionStatisticsHelper stockTransactionStatisticsHelper;

        /// <summary>
        /// Log type key passed to every log helper call, so entries are tied to securit assays.
        /// </summary>
        private readonly string type;
        /// <summary>
        /// Direction sign for this assay kind, fixed at -1. Edit and Delete pass -1 * inOutType to
        /// take back an earlier update before the lines change or disappear.
        /// </summary>
        private readonly int inOutType;
        /// <summary>
        /// Used only by ExportReport.
        /// </summary>
        private readonly IEldalioAssayReportHelper assayReportHelper;

        public SecuritAssayService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient, IClientUserService clientUserService, IStockTransactionLogHelper stockTransactionLogHelper, IStockTransactionStatisticsHelper stockTransactionStatisticsHelper, IEldalioAssayReportHelper assayReportHelper)
            : base(db, mapper, mongoDBSettings, mongoClient, clientUserService)
        {
            this.stockTransactionLogHelper = stockTransactionLogHelper;
            this.stockTransactionStatisticsHelper = stockTransactionStatisticsHelper;

            this.type = StockTransactionLogTypeEnum.SecuritAssay;
            this.inOutType = -1;

            this.assayReportHelper = assayReportHelper;

        }
        /// <summary>
        /// Always throws, so assays can only be listed through the paged Search.
        /// </summary>
        public override Task<List<SecuritAssayViewModel>> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }

        /// <summary>
        /// Loads the header for this client, then its items and its product lines in two separate
        /// no-tracking queries, and maps each into the view model. Returns null when the assay is
        /// missing, or when any step throws, after logging the error.
        /// </summary>
        public override async Task<SecuritAssayViewModel> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                var data = await db.SecuritAssaies.FirstOrDefaultAsync(s => s.ClientId == clientId && s.SecuritAssayId == id);

                // Mapping a null entity gives null, which the check below turns into a null result
                // before any child query runs.
                SecuritAssayViewModel securitAssay = Mapper.Map<SecuritAssayViewModel>(data);

                if (securitAssay == null)
                {
                    return null;
                }


                var items = await db.SecuritAssayItems.Where(s => s.SecuritAssayId == securitAssay.SecuritAssayId && s.ClientId == clientId).AsNoTracking().ToListAsync();

                securitAssay.SecuritAssayItem = Mapper.Map<List<SecuritAssayItemViewModel>>(items);


                var products = await db.SecuritProductAssaies.Where(s => s.SecuritAssayId == securitAssay.SecuritAssayId && s.ClientId == clientId).AsNoTracking().ToListAsync();

                securitAssay.SecuritProductAssay = Mapper.Map<List<SecuritProductAssayViewModel>>(products);

                return securitAssay;
            }
            catch (Exception ex)
            {
                await LogError(ex, "SecuritAssay/GetById", clientId, clientUserId, id);
                return null;
            }
        }

        /// <summary>
        /// Returns the reloaded assay. It returns null when the profit ratio lookup gives -1, when
        /// an empty item list is sent, or when anything fails. A null item list is not rejected,
        /// because null?.Count == 0 evaluates to false.
        /// </summary>
        public override async Task<SecuritAssayViewModel> Insert(SecuritAssayViewModel model, int clientId, string clientUserId)
        {
            IDbContextTransaction transaction = db.Database.BeginTransaction();

            try
            {
                // A result of -1 aborts the insert. A positive ratio overrides whatever the caller
                // sent, and 0 leaves the model's own value.
                int profitRatio = await SecuritAssayProfitRatio(clientUserId, clientId);

                if ((profitRatio == -1) || (model.SecuritAssayItem?.Count == 0))
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                }

                if (profitRatio > 0)
                {
                    model.ProfitRatio = profitRatio;
                }

                SecuritAssay securitAssay = Mapper.Map<SecuritAssay>(model);

                securitAssay = await Set4C(securitAssay, clientId, clientUserId);

                // Child lists are replaced with empty ones so the first save stores only the
                // header. The children are added one by one below with the generated
                // SecuritAssayId and the header's SecuritPriceListId.
                securitAssay.SecuritAssayItem = new List<SecuritAssayItem>();
                securitAssay.SecuritProductAssay = new List<SecuritProductAssay>();

                await db.SecuritAssaies.AddAsync(securitAssay);
                // This save must happen before the loops, because the generated id is passed to
                // every child insert.
                await db.SaveChangesAsync();

                if (model.SecuritAssayItem != null && model.SecuritAssayItem.Count > 0)
                {
                    foreach (var item in model.SecuritAssayItem)
                    {
                        await InsertSecuritAssayItem(item, securitAssay.SecuritAssayId, securitAssay.SecuritPriceListId, clientId, clientUserId);
                    }
                }

                if (model.SecuritProductAssay != null && model.SecuritProductAssay.Count > 0)
                {
                    foreach (var item in model.SecuritProductAssay)
                    {
                        await InsertSecuritProductAssay(item, securitAssay.SecuritAssayId, securitAssay.SecuritPriceListId, clientId, clientUserId);
                    }
                }

                // The total is recomputed from the saved rows. Items that found no meter price
                // carry a null UnitCost and add nothing to it.
                await UpdateTotalProductCost(securitAssay.SecuritAssayId, clientId);
                await db.SaveChangesAsync();

                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                // Stock helpers run only after commit and only for assays tied to a client stock.
                // They receive the product lines, not the measured items.
                if (securitAssay.ClientStockId.HasValue)
                {
                    await stockTransactionLogHelper.Insert(type, securitAssay.SecuritAssayId, securitAssay.ClientStockId.Value, securitAssay.ReleaseDate, securitAssay.SecuritProductAssay, clientId, clientUserId);
                    await stockTransactionStatisticsHelper.UpdateStatistics(securitAssay.SecuritProductAssay, inOutType, securitAssay.ClientStockId.Value, clientId, clientUserId);
                }

                // Reloads through GetById so the caller sees the stored costs and breakdown texts.
                return await GetById(securitAssay.SecuritAssayId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                // Rollback is attempted only while the context still reports a current
                // transaction.
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, "SecuritAssay/Insert", clientId, clientUserId, model);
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
        /// Applies the header through base.Edit, then upserts items and product lines by id and
        /// removes the ids in the delete lists. It then recomputes the total and commits.
        /// Statistics are taken back from the old product lines first and reapplied from the stored
        /// lines after commit.
        /// </summary>
        public override async Task<SecuritAssayViewModel> Edit(SecuritAssayViewModel model, int clientId, string clientUserId)
        {
            IDbContextTransaction transaction = db.Database.BeginTransaction();

            try
            {
                if (!model.SecuritAssayId.HasValue)
                {
                    return null;
                }

                // Holds the state before the change. Its product lines drive the statistics undo,
                // and its price list id is used to reprice updated rows.
                var data = await GetById(model.SecuritAssayId.Value, clientId);

                int profitRatio = await SecuritAssayProfitRatio(clientUserId, clientId);

                if (data == null || profitRatio == -1)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                }
                // With a positive ratio the stored ratio is kept and the caller's value is
                // ignored. With 0 the caller's value passes through.
                if (profitRatio > 0)
                {
                    model.ProfitRatio = data.ProfitRatio;
                }
                // Takes back the statistics the old product lines added, using the opposite sign,
                // before any line changes.
                if (data.ClientStockId.HasValue)
                {
                    await stockTransactionStatisticsHelper.UpdateStatistics(data.SecuritProductAssay, -1 * inOutType, data.ClientStockId.Value, clientId, clientUserId);
                }


                // Adds the child collection and delete-list names to skipedProperty before
                // base.Edit. Those members are applied by the loops below instead.
                skipedProperty.AddRange(new List<string>() { "SecuritAssayItem", "SecuritAssayItem_Delete", "SecuritProductAssay_Delete", "SecuritProductAssay" });

                var securitAssay = await base.Edit(model, clientId, clientUserId);

                // When the header edit fails, the old lines are reapplied with the normal sign so
                // statistics return to where they were before the undo above.
                if (securitAssay == null || !securitAssay.SecuritAssayId.HasValue)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    if (data.ClientStockId.HasValue)
                        await stockTransactionStatisticsHelper.UpdateStatistics(data.SecuritProductAssay, inOutType, data.ClientStockId.Value, clientId, clientUserId);
                    return null;
                }

                if (model.SecuritAssayItem != null && model.SecuritAssayItem.Count > 0)
                {
                    foreach (var item in model.SecuritAssayItem)
                    {
                        // Items are matched by id within this assay and client. No match inserts a
                        // new row; a match has its editable fields overwritten and is repriced.
                        var securitAssayItem = await db.SecuritAssayItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.SecuritAssayItemId == item.SecuritAssayItemId && s.SecuritAssayId == securitAssay.SecuritAssayId);

                        if (securitAssayItem == null)
                        {
                            await InsertSecuritAssayItem(item, data.SecuritAssayId, securitAssay.SecuritPriceListId, clientId, clientUserId);
                        }
                        else
                        {
                            securitAssayItem.Amount = item.Amount;
                            securitAssayItem.Width = item.Width;
                            securitAssayItem.Height = item.Height;
                            securitAssayItem.Notes = item.Notes;
                            securitAssayItem.SecuritColorId = item.SecuritColorId;
                            securitAssayItem.SecuritGlassTypeId = item.SecuritGlassTypeId;
                            securitAssayItem.SecuritUnitId = item.SecuritUnitId;
                            securitAssayItem.SecuritUnitTypeId = item.SecuritUnitTypeId;
                            securitAssayItem.AccessoriesStairsId = item.AccessoriesStairsId;

                            securitAssayItem = Set2M(securitAssayItem, clientUserId);
                            // Repricing uses the price list id read before the edit.
                            await SetUnitCost(securitAssayItem, clientId, data.SecuritPriceListId);

                            // Each updated row is saved on its own, before the next item is read.
                            await db.SaveChangesAsync();
                        }
                    }
                }

                // Delete lists carry row ids. Ids not found under this assay and client are
                // ignored, and removals are only written by the SaveChanges after the total
                // update.
                if (model.SecuritAssayItem_Delete != null && model.SecuritAssayItem_Delete.Count > 0)
                {
                    foreach (var item in model.SecuritAssayItem_Delete)
                    {
                        var securitAssayItem = await db.SecuritAssayItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.SecuritAssayId == securitAssay.SecuritAssayId && s.SecuritAssayItemId == item);

                        if (securitAssayItem != null)
                        {
                            db.SecuritAssayItems.Remove(securitAssayItem);
                        }
                    }
                }

                if (model.SecuritProductAssay != null && model.SecuritProductAssay.Count > 0)
                {
                    foreach (var item in model.SecuritProductAssay)
                    {
                        // Product lines follow the same rule as items: no match under this assay
                        // inserts a new line, and a match is overwritten and repriced.
                        var product = await db.SecuritProductAssaies.FirstOrDefaultAsync(s => s.ClientId == clientId && s.SecuritProductAssayId == item.SecuritProductAssayId && s.SecuritAssayId == securitAssay.SecuritAssayId);

                        if (product == null)
                        {
                            await InsertSecuritProductAssay(item, data.SecuritAssayId, securitAssay.SecuritPriceListId, clientId, clientUserId);
                        }
                        else
                        {
                            product.ProductId = item.ProductId;
                            product.Notes = item.Notes;
                            product.ProductUnitId = item.ProductUnitId;
                            product.Count = item.Count;

                            product = Set2M(product, clientUserId);
                            // Repriced with the pre-edit price list id, like updated items.
                            await SetProductCost(product, clientId, data.SecuritPriceListId);
                            await db.SaveChangesAsync();
                        }
                    }
                }

                if (model.SecuritProductAssay_Delete != null && model.SecuritProductAssay_Delete.Count > 0)
                {
                    foreach (var item in model.SecuritProductAssay_Delete)
                    {
                        // Ids not found under this assay are ignored here as well.
                        var product = await db.SecuritProductAssaies.FirstOrDefaultAsync(s => s.ClientId == clientId && s.SecuritAssayId == securitAssay.SecuritAssayId && s.SecuritProductAssayId == item);

                        if (product != null)
                        {
                            db.SecuritProductAssaies.Remove(product);
                        }
                    }
                }
                // The total is rebuilt after inserts and updates. The removed rows are still
                // pending at this point.
                await UpdateTotalProductCost(data.SecuritAssayId, clientId);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                // Product lines are re-read after commit so the log and statistics see the final
                // set, including new rows and without removed ones.
                var newItemList = await db.SecuritProductAssaies.Where(s => s.ClientId == clientId && s.SecuritAssayId == data.SecuritAssayId).ToListAsync();

                if (securitAssay.ClientStockId.HasValue)
                {
                    await stockTransactionLogHelper.Update(type,
                        data.SecuritAssayId,
                        securitAssay.ClientStockId.Value,
                        securitAssay.ReleaseDate,
                        newItemList,
                        clientId,
                        clientUserId);

                    await stockTransactionStatisticsHelper.UpdateStatistics(newItemList, inOutType, securitAssay.ClientStockId.Value, clientId, clientUserId);

                }
                return await GetById(securitAssay.SecuritAssayId.Value, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                // Rollback is attempted only while the context still reports a current
                // transaction.
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, "SecuritPriceList/Edit", clientId, clientUserId, model);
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
        /// Removes the assay's items and its header in one transaction. For stock-linked assays it
        /// then takes back the statistics of the product lines loaded before removal and deletes
        /// the log entry. Returns false when the assay is missing or any step fails.
        /// </summary>
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            IDbContextTransaction transaction = db.Database.BeginTransaction();

            try
            {
                var data = await GetById(id, clientId);

                if (data == null)
                {
                    return false;
                }

                var dataItem = await db.SecuritAssayItems.Where(s => s.ClientId == clientId && s.SecuritAssayId == id).ToListAsync();

                db.SecuritAssayItems.RemoveRange(dataItem);
                db.SecuritAssaies.Remove(data);

                await db.SaveChangesAsync();

                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                // Uses the product lines loaded with data before removal, with the opposite sign,
                // so their earlier stock effect is withdrawn.
                if (data.ClientStockId.HasValue)
                {
                    await stockTransactionStatisticsHelper.UpdateStatistics(data.SecuritProductAssay, -1 * inOutType, data.ClientStockId.Value, clientId, clientUserId);
                    await stockTransactionLogHelper.Delete(type, id, clientId, clientUserId);
                }

                return true;
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, "SecuritAssay/Delete", clientId, clientUserId, id);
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
        /// Filters the view by client and the optional criteria, counts all matches, then returns
        /// only the page given by Skip and Take. Returns null after logging on failure.
        /// </summary>
        public async Task<SearchResponseViewModel> Search(SecuritAssaySearchModel model, int clientId, string clientUserId)
        {
            try
            {
                model.Notes = await ShadowText(model.Notes);

                // Each null or empty criterion disables itself inside the predicate, so one query
                // covers every filter combination. For example, with only CustomerId set, rows are
                // filtered by client and customer alone.
                IQueryable<SV_SecuritAssay> query = db.SV_SecuritAssay.Where(
                    s =>
                    s.ClientId == clientId
                    && (string.IsNullOrEmpty(model.Notes) || s.Notes.Contains(model.Notes))
                    && (model.Code == null || s.Code == model.Code)
                    && (model.ClientBranchId == null || s.ClientBranchId == model.ClientBranchId)
                    && (model.CustomerId == null || s.CustomerId == model.CustomerId)
                    && (model.SellerId == null || s.SellerId == model.SellerId)
                    ).AsNoTracking();

                // Total is counted on the full filtered query before paging, so it is the same on
                // every page. With 35 matches, Skip 20 and Take 10, Total is 35 and Data holds 10
                // rows.
                return new SearchResponseViewModel
                {
                    Total = await query.CountAsync(),

                    Data = Mapper.Map<List<SV_SecuritAssayViewModel>>(await query.Skip(model.Skip).Take(model.Take).AsNoTracking().ToListAsync())
                };
                
            }
            catch (Exception ex)
            {
                await LogError(ex, "SecuritAssay/Search", clientId, clientUserId, model);
                return null;
            }
        }


        /// <summary>
        /// Maps one item, passes it through Set4C, attaches it to the given assay and prices it
        /// against the given price list. It is saved at once, before the caller moves to the next
        /// item.
        /// </summary>
        private async Task InsertSecuritAssayItem(SecuritAssayItemViewModel model, int securitAssayId, int securitPriceListId, int clientId, string clientUserId)
        {
            var securitAssayItem = Mapper.Map<SecuritAssayItem>(model);

            securitAssayItem = await Set4C(securitAssayItem, clientId, clientUserId);
            securitAssayItem.SecuritAssayId = securitAssayId;

            await SetUnitCost(securitAssayItem, clientId, securitPriceListId);
            await db.SecuritAssayItems.AddAsync(securitAssayItem);

            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Same sequence as InsertSecuritAssayItem, but for a product line priced per unit.
        /// </summary>
        private async Task InsertSecuritProductAssay(SecuritProductAssayViewModel model, int securitAssayId, int securitPriceListId, int clientId, string clientUserId)
        {
            var product = Mapper.Map<SecuritProductAssay>(model);

            product = await Set4C(product, clientId, clientUserId);
            product.SecuritAssayId = securitAssayId;

            await SetProductCost(product, clientId, securitPriceListId);
            await db.SecuritProductAssaies.AddAsync(product);

            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Finds the price list row for this product and unit. With no row, the line keeps whatever
        /// cost fields it was mapped with.
        /// </summary>
        private async Task SetProductCost(SecuritProductAssay model, int clientId, int securitPriceListId)
        {
            // البحث عن سعر المنتج في قائمة الأسعار
            var priceItem = await db.SecuritProductPriceListItems
                .Include(s => s.Product)
                .Include(s => s.ProductUnit)
                    .ThenInclude(u => u.Unit)
                .Where(s => s.ClientId == clientId
                    && s.SecuritPriceListId == securitPriceListId
                    && s.ProductUnitId == model.ProductUnitId
                    && s.ProductId == model.ProductId)
                .FirstOrDefaultAsync();

            if (priceItem == null)
            {
                // لا يوجد سعر لهذا المنتج/الوحدة في قائمة الأسعار
                return;
            }

            // تحديث الحقول
            model.ListUnitPrice = priceItem.Price;
            // Price and Count are both converted to decimal before multiplying. For example, a
            // price of 12.5 and a Count of 4 give a UnitCost of 50, and the breakdown shows 12.50
            // × 4 = 50.00.
            model.UnitCost = (decimal)priceItem.Price * (decimal)model.Count;
            
            // إنشاء نص السعر التوضيحي
            var productName = priceItem.Product?.Name ?? "منتج";
            // Missing navigation names fall back to a generic product label and an empty unit
            // name, so the breakdown text can always be built.
            var unitName = priceItem.ProductUnit?.Unit?.Name ?? "";
            model.PriceBreakdown = $"سعر {productName} ({unitName}): {priceItem.Price:N2} × {model.Count} = {model.UnitCost:N2}";
        }

        /// <summary>
        /// البحث عن سعر المتر بنظام التدرج: SecuritUnit+SecuritUnitType → SecuritUnit هو الوحدة فقط → عام
        /// </summary>
        private async Task<SecuritPriceListItem?> FindMeterPriceAsync(SecuritAssayItem obj, int clientId, int securitPriceListId)
        {
            // Loads every row for this colour and glass type from the price list once, then picks
            // one in memory.
            var prices = await db.SecuritPriceListItems
                .Where(s => s.ClientId == clientId
                    && s.SecuritPriceListId == securitPriceListId
                    && s.SecuritColorId == obj.SecuritColorId
                    && s.SecuritGlassTypeId == obj.SecuritGlassTypeId)
                .ToListAsync();

            if (prices.Count == 0)
                return null;

            // Picks the first row with the same unit and exact type (both null when the item has
            // no type), else the same unit with no type, else a row with neither, else any row for
            // the colour and glass. For example, an item with unit 3 and type 7, against rows (3,
            // null) and (null, null), gets (3, null).
            return prices.FirstOrDefault(s =>
                       s.SecuritUnitId == obj.SecuritUnitId
                       && (obj.SecuritUnitTypeId == null
                           ? s.SecuritUnitTypeId == null
                           : s.SecuritUnitTypeId == obj.SecuritUnitTypeId))
                ?? prices.FirstOrDefault(s =>
                       s.SecuritUnitId == obj.SecuritUnitId
                       && s.SecuritUnitTypeId == null)
                ?? prices.FirstOrDefault(s =>
                       s.SecuritUnitId == null
                       && s.SecuritUnitTypeId == null)
                ?? prices.FirstOrDefault();
        }

        /// <summary>
        /// حساب تكلفة الوحدة بناءً على سعر المتر × المساحة
        /// </summary>
        private async Task SetUnitCost(SecuritAssayItem obj, int clientId, int securitPriceListId)
        {
            // البحث عن سعر المتر بنظام التدرج
            var meterPrice = await FindMeterPriceAsync(obj, clientId, securitPriceListId);

            if (meterPrice == null)
            {
                // لا يوجد سعر لهذا اللون/الزجاج في قائمة الأسعار → لا يمكن حساب التكلفة
                obj.UnitCost = null;
                obj.MeterPrice = null;
                obj.AreaSquareMeters = null;
                obj.PriceBreakdown = null;
                // Clearing all four fields drops any earlier price from an edited row, and the
                // null UnitCost adds nothing to the assay total.
                return;
            }

            // The unit is looked up by id only. It decides the measuring mode below and supplies
            // the first part of the label.
            var unit = obj.SecuritUnitId != null
                ? await db.SecuritUnits.AsNoTracking().FirstOrDefaultAsync(u => u.SecuritUnitId == obj.SecuritUnitId)
                : null;

            // Running-metre pricing applies when the unit has type accessories or a stairs
            // accessory is set. Otherwise the item is priced by area.
            bool isLinearStairs = unit?.HasTypeAccessories == true || obj.AccessoriesStairsId != null;
            float qty;
            string unitLabel;
            // Width 250 with amount 3 gives 2.5 × 3 = 7.5 running metres. Width 120, height 200
            // and amount 2 give 1.2 × 2 × 2 = 4.8 m², which costs 240 at a meter price of 50.
            if (isLinearStairs)
            {
                // بندة طولي = (عرض/100) × الكمية
                qty = obj.Width / 100f * obj.Amount;
                unitLabel = "م.ط";
            }
            else
            {
                // حساب المساحة: (عرض/100) × (ارتفاع/100) × الكمية
                qty = obj.Width / 100f * obj.Height / 100f * obj.Amount;
                unitLabel = "م²";
            }

            // حساب التكلفة: سعر المتر × المساحة
            obj.MeterPrice = meterPrice.Price;
            // In the running-metre case this field holds running metres, not an area.
            obj.AreaSquareMeters = qty;
            // The product is computed in floating point and only then converted to decimal, so the
            // stored cost can carry float rounding.
            obj.UnitCost = (decimal)(meterPrice.Price * qty);

            // جلب أسماء العناصر للحصول على نص السعر
            var unitType = obj.SecuritUnitTypeId != null 
                ? await db.SecuritUnitTypes.AsNoTracking().FirstOrDefaultAsync(u => u.SecuritUnitTypeId == obj.SecuritUnitTypeId) 
                : null;
            var color = obj.SecuritColorId != null 
                ? await db.SecuritColors.AsNoTracking().FirstOrDefaultAsync(c => c.SecuritColorId == obj.SecuritColorId) 
                : null;
            var glass = obj.SecuritGlassTypeId != null 
                ? await db.SecuritGlassTypes.AsNoTracking().FirstOrDefaultAsync(g => g.SecuritGlassTypeId == obj.SecuritGlassTypeId) 
                : null;

            // إنشاء نص السعر التوضيحي
            var accessoriesStairs = obj.AccessoriesStairsId != null
                ? await db.AccessoriesStairss.AsNoTracking().FirstOrDefaultAsync(a => a.AccessoriesStairsId == obj.AccessoriesStairsId)
                : null;

            // Names found are joined with " - " in the order unit, type, colour, glass, stairs
            // accessory. When none is found, a generic meter-price label is used instead.
            var priceLabel = new List<string?>();
            if (unit != null) priceLabel.Add(unit.Name);
            if (unitType != null) priceLabel.Add(unitType.Name);
            if (color != null) priceLabel.Add(color.Name);
            if (glass != null) priceLabel.Add(glass.Name);
            if (accessoriesStairs != null) priceLabel.Add(accessoriesStairs.Name);
            var itemLabel = priceLabel.Count > 0 ? string.Join(" - ", priceLabel) : "سعر المتر";
            var itemType = isLinearStairs ? "متر طولي" : "متر مربع";
            // Quantity and cost are printed with two decimals, so 4.8 shows as 4.80.
            obj.PriceBreakdown = $"سعر {itemType} {itemLabel}: {meterPrice.Price:N2} × {qty:N2} {unitLabel} = {obj.UnitCost:N2}";
        }

        /// <summary>
        /// Loads the assay with both child collections and sets TotalProductCost to the item costs
        /// plus the product costs. It throws when the assay is not found, which the callers' catch
        /// turns into a rollback and a null or false result.
        /// </summary>
        private async Task UpdateTotalProductCost(int assayId, int clientId)
        {
            var assay = await db.SecuritAssaies.Include(s => s.SecuritAssayItem).Include(s=>s.SecuritProductAssay).Where(s => s.SecuritAssayId == assayId && s.ClientId == clientId).FirstOrDefaultAsync();


            if (assay == null || assay.SecuritAssayItem == null)
            {
                throw new Exception("Error in Update Total ProductCost");
            }

            // Sum over decimal? skips null costs and gives 0 for an empty list. For example, item
            // costs 240, null and 60 give 300, and a product cost of 50 then raises the total to
            // 350.
            decimal? sum = assay.SecuritAssayItem.Sum(s => s.UnitCost);

            if (sum != null)
            {
                assay.TotalProductCost = (decimal)sum;
                await db.SaveChangesAsync();
            }

            decimal? sum2 = assay.SecuritProductAssay.Sum(s => s.UnitCost);

            if (sum2 != null)
            {
                assay.TotalProductCost += (decimal)sum2;
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Hands report building to the assay report helper with the same id, client and user.
        /// </summary>
        public Task<string> ExportReport(int id, int clientId, string clientUserId)
        {
             return assayReportHelper.ExportSecuritReport( id, clientId, clientUserId);
        }
    }
}
