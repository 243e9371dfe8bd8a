/*
 * Manages assays for one client: a header row and its line items are stored through EF Core, each
 * line is priced from a price list, and the header total is kept equal to the sum of its lines.
 * Insert and Edit run in one database transaction with a fixed order. They settle the profit
 * ratio, save the header, write each item through ApplyItemMetrics and then recompute the total
 * from the stored item costs; on failure they roll back, log and return null. Every query is
 * filtered by clientId. ParseFormImage turns a form photo, read by the vision reader, into unsaved
 * item view models plus warnings.
 */
using AutoMapper;
using ClientModel.EldalioSection.RSSegment.Assay;
using ClientModel.EldalioSection.RSSegment.SqlView;
using ClientService.ClientUserSection;
using Core.Enum.Table;
using Core.Model;
using Core.Model.ClientSection;
using DevExpress.XtraReports.Parameters;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.EldalioSection.RSSegment.Assay;
using Model.EldalioSection.RSSegment.PriceList;
using Model.EldalioSection.RSSegment.RSSettings;
using Model.EldalioSection.RSSegment.SqlView;
using Model.ClientSection;
using Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Post.Vision;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static ClientService.EldalioSection.FormNameMatcher;

namespace ClientService.EldalioSection.RSSegment
{
    /// <summary>
    /// Overrides the base CRUD methods so that items are always written through the pricing path
    /// rather than mapped in with the header.
    /// </summary>
    public class RSAssayService : BaseBusinessService<RSAssay, RSAssayViewModel>, IRSAssayService
    {
        /// <summary>
        /// Used only for the permission check that decides whether a caller may set the profit
        /// ratio.
        /// </summary>
        private readonly IClientUserService clientUserSer;
        /// <summary>
        /// Builds the exported assay report; this service only forwards the call.
        /// </summary>
        private readonly IEldalioAssayReportHelper assayReportHelper;

        public RSAssayService(SqlContext db, IMapper mapper,
            IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient,
            IClientUserService clientUserService, IEldalioAssayReportHelper assayReportHelper) : base(db, mapper, mongoDBSettings, mongoClient)
        {
            clientUserSer = clientUserService;
            this.assayReportHelper = assayReportHelper;
        }

        /// <summary>
        /// Listing every assay is blocked on purpose; callers are expected to use Search, which is
        /// paged.
        /// </summary>
        public override Task<List<RSAssayViewModel>> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }

        /// <summary>
        /// Returns null both when no assay with this id exists for the client and when an exception
        /// is logged, so callers cannot tell the two cases apart.
        /// </summary>
        public override async Task<RSAssayViewModel> GetById(int id, int clientId, string clientUserId = null)
        {
            try
            {
                var rsAssay = await db.RSAssaies
                    .FirstOrDefaultAsync(s => s.ClientId == clientId && s.RSAssayId == id);

                // Mapping a missing entity yields a null model, which the next check turns into a
                // null result before the items are queried.
                var model = Mapper.Map<RSAssayViewModel>(rsAssay);
                if (model == null)
                {
                    return null;
                }

                // Items are loaded separately and untracked, so the returned model is a detached
                // snapshot that is not affected by later change tracking.
                var rsAssayItems = await db.RSAssayItems
                    .Where(s => s.RSAssayId == model.RSAssayId && s.ClientId == clientId)
                    .AsNoTracking()
                    .ToListAsync();

                model.RSAssayItem = Mapper.Map<List<RSAssayItemViewModel>>(rsAssayItems);

                return model;
            }
            catch (Exception ex)
            {
                await LogError(ex, $"{nameof(RSAssay)}/{nameof(GetById)}", clientId, clientUserId, id);
                return null;
            }
        }

        /// <summary>
        /// Returns the saved assay reloaded through GetById, so the caller sees the generated ids,
        /// item codes, prices and total; it returns null on any failure.
        /// </summary>
        public override async Task<RSAssayViewModel> Insert(RSAssayViewModel model, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();

            try
            {
                // Returns false only when the caller lacks permission and the client has no usable
                // money configuration, in which case nothing is written.
                var profitRatioApplied = await ApplyProfitRatio(model, clientUserId, clientId);
                if (!profitRatioApplied)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                }

                var rsAssay = Mapper.Map<RSAssay>(model);
                rsAssay = await Set4C(rsAssay, clientId, clientUserId);
                // The mapped children are dropped so that saving the header inserts no items; each
                // item is added below with its code and price computed.
                rsAssay.RSAssayItem = new List<RSAssayItem>();
                // Starts at zero and is set for real by UpdateTotalProductCost once all items
                // exist.
                rsAssay.TotalProductCost = 0;

                await db.RSAssaies.AddAsync(rsAssay);
                // Saving here generates RSAssayId, which every inserted item needs as its foreign
                // key.
                await db.SaveChangesAsync();

                if (model.RSAssayItem != null && model.RSAssayItem.Count > 0)
                {
                    foreach (var item in model.RSAssayItem)
                    {
                        await InsertRSAssayItem(item, rsAssay.RSAssayId, rsAssay.RSPriceListId, clientId, clientUserId);
                    }
                }

                // The header total is only correct after this runs, because each item's cost is
                // computed as the item is inserted.
                await UpdateTotalProductCost(rsAssay.RSAssayId, clientId);
                await db.SaveChangesAsync();

                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                return await GetById(rsAssay.RSAssayId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, $"{nameof(RSAssay)}/{nameof(Insert)}", clientId, clientUserId, model);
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

        public override async Task<RSAssayViewModel> Edit(RSAssayViewModel model, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();

            try
            {
                // A model without an id cannot be edited; this returns before any work is done.
                if (!model.RSAssayId.HasValue)
                {
                    return null;
                }

                // The stored assay supplies the previous profit ratio and confirms that the assay
                // belongs to this client.
                var rsAssaymodel = await GetById(model.RSAssayId.Value, clientId);
                if (rsAssaymodel == null)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                }

                // Passing the stored ratio means a caller without permission keeps the old value
                // rather than falling back to the client default.
                var profitRatioApplied = await ApplyProfitRatio(model, clientUserId, clientId, rsAssaymodel.ProfitRatio);
                if (!profitRatioApplied)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                }

                // The item collections are listed in skipedProperty before base.Edit runs; item
                // changes are applied by the loops below instead.
                skipedProperty.AddRange(new List<string>(){
                    nameof(RSAssayViewModel.RSAssayItem),
                    nameof(RSAssayViewModel.RSAssayItem_Delete)
                });

                var rsAssay = await base.Edit(model, clientId, clientUserId);
                if (rsAssay == null || rsAssay.RSAssayId == null)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                }

                // Each incoming item is matched by its id within this assay and client. When no
                // match is found, including for a new item with no id, the item is inserted with a
                // fresh code; when a match is found, its editable fields are copied over and it is
                // repriced.
                if (model.RSAssayItem != null && model.RSAssayItem.Count > 0)
                {
                    foreach (var item in model.RSAssayItem)
                    {
                        var rsAssayItem = await db.RSAssayItems
                            .FirstOrDefaultAsync(s => s.ClientId == clientId
                            && s.RSAssayItemId == item.RSAssayItemId
                            && s.RSAssayId == rsAssay.RSAssayId);

                        if (rsAssayItem == null)
                        {
                            await InsertRSAssayItem(item, rsAssaymodel.RSAssayId, model.RSPriceListId, clientId, clientUserId);
                            continue;
                        }

                        rsAssayItem.Width = item.Width;
                        rsAssayItem.Height = item.Height;
                        rsAssayItem.Amount = item.Amount;
                        rsAssayItem.Notes = item.Notes;
                        rsAssayItem.RSMotorTypeId = item.RSMotorTypeId;
                        rsAssayItem.RSRemoteTypeId = item.RSRemoteTypeId;
                        rsAssayItem.RSUnitId = item.RSUnitId;
                        rsAssayItem.RSUnitTypeId = item.RSUnitTypeId;
                        rsAssayItem.RSUploadTypeId = item.RSUploadTypeId;

                        // Set2M is applied to the tracked entity before repricing, and the save
                        // follows each item.
                        rsAssayItem = Set2M(rsAssayItem, clientUserId);

                        // Uses the price list from the incoming model, so a changed price list
                        // reprices every item sent in this edit; items not sent keep their old
                        // cost.
                        await ApplyItemMetrics(rsAssayItem, clientId, model.RSPriceListId);
                        await db.SaveChangesAsync();
                    }
                }

                // Holds item ids to remove; ids that do not belong to this assay and client are
                // ignored without error.
                if (model.RSAssayItem_Delete != null && model.RSAssayItem_Delete.Count > 0)
                {
                    foreach (var item in model.RSAssayItem_Delete)
                    {
                        var rsAssayItem = await db.RSAssayItems
                            .FirstOrDefaultAsync(s => s.ClientId == clientId
                            && s.RSAssayId == rsAssay.RSAssayId
                            && s.RSAssayItemId == item);

                        if (rsAssayItem != null)
                        {
                            db.RSAssayItems.Remove(rsAssayItem);
                        }
                    }
                }
                // Deletions must be saved before the total is recomputed, or removed items would
                // still be counted in the sum.
                await db.SaveChangesAsync();

                await UpdateTotalProductCost(rsAssaymodel.RSAssayId, clientId);
                await db.SaveChangesAsync();

                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                return await GetById(rsAssay.RSAssayId.Value, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, $"{nameof(RSAssay)}/{nameof(Edit)}", clientId, clientUserId, model);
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
        /// Returns false when the assay is not found for this client or when deletion fails.
        /// </summary>
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();

            try
            {
                var data = await db.RSAssaies
                    .FirstOrDefaultAsync(s => s.ClientId == clientId && s.RSAssayId == id);

                if (data == null)
                {
                    return false;
                }

                var rsAssayItems = await db.RSAssayItems
                    .Where(s => s.ClientId == clientId && s.RSAssayId == id)
                    .ToListAsync();

                // Items are removed together with the header in one save, so no orphaned rows
                // remain even without a cascade.
                db.RSAssayItems.RemoveRange(rsAssayItems);
                db.RSAssaies.Remove(data);

                await db.SaveChangesAsync();

                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, $"{nameof(RSAssay)}/{nameof(Delete)}", clientId, clientUserId, id);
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
        /// Every filter is optional: a null or empty value leaves that condition out. Total counts
        /// all matching rows, while Data holds only the Skip/Take page.
        /// </summary>
        public async Task<SearchResponseViewModel> Search(RSAssaySearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // The notes filter is passed through ShadowText before being used in the Contains
                // match.
                model.Notes = await ShadowText(model.Notes);

                var query = this.db.SV_RSAssay
                    .Where(s => s.ClientId == clientId
                                && (string.IsNullOrEmpty(model.Notes) || s.Notes.Contains(model.Notes))
                                && (model.Code == null || s.Code == model.Code)
                                && (model.ClientBranchId == null || s.ClientBranchId == model.ClientBranchId)
                                && (model.CustomerId == null || s.CustomerId == model.CustomerId)
                                && (model.SellerId == null || s.SellerId == model.SellerId)
                                )
                    .AsNoTracking();

                var result = new SearchResponseViewModel();
                result.Total = await query.CountAsync();
                // The count runs before paging, so Total reflects the full match set, for example
                // 45 rows when Take is 20.
                result.Data = Mapper.Map<List<SV_RSAssayViewModel>>(await query.Skip(model.Skip).Take(model.Take).AsNoTracking().ToListAsync());
                return result;
            }
            catch (Exception ex)
            {
                await LogError(ex, $"{nameof(RSAssay)}/{nameof(Search)}", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Decides the ProfitRatio stored on the model. A caller with permission keeps whatever
        /// ratio they sent. Otherwise an existing ratio (from Edit) is restored, and failing that
        /// the client's money configuration default is used. It returns false only when neither a
        /// stored ratio nor a readable money configuration is available.
        /// </summary>
        private async Task<bool> ApplyProfitRatio(
            RSAssayViewModel model,
            string clientUserId,
            int clientId,
            decimal? existingProfitRatio = null)
        {
            var userHasPermission = await clientUserSer.CheckPermission(
                clientUserId,
                clientId,
                PartTypeEnum.RSAssay,
                PermissionTypeEnum.EditAssayProfitRatio);

            if (userHasPermission)
            {
                return true;
            }

            // Only Edit supplies this value, so on Insert a caller without permission always gets
            // the configured default.
            if (existingProfitRatio.HasValue)
            {
                model.ProfitRatio = existingProfitRatio;
                return true;
            }

            var clientConfig = await db.ClientConfigurations
                .FirstOrDefaultAsync(s => s.ClientId == clientId
                && s.ClientConfigurationTypeId == (int)ClientConfigurationTypeEnum.Money);

            if (clientConfig == null)
            {
                return false;
            }

            // The configuration is stored as JSON text; a literal "null" deserializes to null and
            // is treated the same as a missing row.
            var moneyConfig = JsonConvert.DeserializeObject<Core.Model.ClientSection.ClientConfiguration.MoneyConfig>(clientConfig.Json);
            if (moneyConfig == null)
            {
                return false;
            }

            model.ProfitRatio = moneyConfig.RSAssayProfitRatio;
            return true;
        }

        /// <summary>
        /// The caller must already have saved the header, because rsAssayId has to be a real key.
        /// Each item is saved as soon as it is added, so NextCode for the following item sees it.
        /// </summary>
        private async Task InsertRSAssayItem(RSAssayItemViewModel model, int rsAssayId, int? rsPriceListId, int clientId, string clientUserId)
        {
            var rsAssayItem = Mapper.Map<RSAssayItem>(model);
            rsAssayItem = await Set4C(rsAssayItem, clientId, clientUserId);
            rsAssayItem.RSAssayId = rsAssayId;
            rsAssayItem.Code = await NextCode<RSAssayItem>(clientId);
            await ApplyItemMetrics(rsAssayItem, clientId, rsPriceListId);

            await db.RSAssayItems.AddAsync(rsAssayItem);
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Resets every derived field first, so an item whose unit is missing ends with zero cost
        /// and null price data instead of stale values from a previous edit.
        /// </summary>
        private async Task ApplyItemMetrics(RSAssayItem item, int clientId, int? rsPriceListId)
        {
            item.UnitCost = 0;
            item.MeterPrice = null;
            item.AreaSquareMeters = null;
            item.PriceBreakdown = null;
            item.NewtonPower = 0;

            RSUnit? selectedUnit = null;

            if (item.RSUnitId != null)
            {
                selectedUnit = await db.RSUnits
                    .AsNoTracking()
                    .FirstOrDefaultAsync(s => s.ClientId == clientId && s.RSUnitId == item.RSUnitId);
            }

            if (selectedUnit == null)
            {
                return;
            }

            // Width and height are each divided by 100, and the area is per piece, then multiplied
            // by Amount. For example, 120 × 200 gives 1.2 × 2.0 = 2.4 per piece, and Amount 3
            // gives 7.2 in total.
            var unitArea = (decimal)(item.Width / 100f * item.Height / 100f);
            var totalArea = unitArea * item.Amount;
            item.AreaSquareMeters = (float)totalArea;

            // Uses the per-piece area, not the total, and always rounds up. For example, 2.4 ×
            // UnitWeight 4.2 = 10.08, which becomes 11; with weight 5 it is exactly 12.
            item.NewtonPower = (decimal)Math.Ceiling((double)(unitArea * selectedUnit.UnitWeight));

            // Without a price list the item keeps its area and NewtonPower, but its cost stays
            // zero and it has no breakdown.
            if (rsPriceListId == null)
            {
                return;
            }

            // The whole price list is loaded once and each tier below is picked from it in memory.
            var priceListItems = await db.RSPriceListItems
                .AsNoTracking()
                .Where(s => s.ClientId == clientId && s.RSPriceListId == rsPriceListId)
                .ToListAsync();

            var priceBreakdown = new List<string>();
            decimal totalCost = 0;

            // Tier 1: unit price per square meter
            var tier1 = priceListItems.FirstOrDefault(s => s.RSUnitId == item.RSUnitId &&
            s.RSMotorTypeId == null &&
            s.RSRemoteTypeId == null);

            // A row for the item's own unit wins over the list-wide row that has no unit, motor or
            // remote set.
            if (tier1 == null)
            {
                tier1 = priceListItems.FirstOrDefault(s => s.RSUnitId == null &&
                s.RSMotorTypeId == null &&
                s.RSRemoteTypeId == null);
            }

            // The per-area price is charged on the total area. For example, 50 × 7.2 = 360.
            if (tier1 != null)
            {
                item.MeterPrice = tier1.Price;
                var tierCost = (decimal)tier1.Price * totalArea;
                totalCost += tierCost;
                priceBreakdown.Add($"شريحة {selectedUnit.Name}: {tier1.Price:N2} × {totalArea:N2} م² = {tierCost:N2}");
            }

            // if item.RSUploadTypeId is motor
            // Tier 2: motor cost (variable per item once motor type selected)
            var selectedUploadType = await db.RSUploadTypes
                .AsNoTracking()
                .FirstOrDefaultAsync(s => s.ClientId == clientId && s.RSUploadTypeId == item.RSUploadTypeId);

            // A missing upload type gives an empty name, which matches no keyword, so no motor or
            // remote cost is charged.
            var uploadTypeName = selectedUploadType?.Name ?? string.Empty;
            // The type is classified by keywords in its name in either language. A remote name
            // also counts as motor, so a remote type is charged for both a motor and a remote.
            var isMotor = uploadTypeName.Contains("موتور", StringComparison.OrdinalIgnoreCase) ||
                          uploadTypeName.Contains("ريموت", StringComparison.OrdinalIgnoreCase) ||
                          uploadTypeName.Contains("remote", StringComparison.OrdinalIgnoreCase) ||
                          uploadTypeName.Contains("motor", StringComparison.OrdinalIgnoreCase);

            var isRemote = uploadTypeName.Contains("ريموت", StringComparison.OrdinalIgnoreCase) ||
                           uploadTypeName.Contains("remote", StringComparison.OrdinalIgnoreCase);

            // Tiers 2 and 3 are charged per piece, not per area. For example, a motor price of 200
            // × Amount 3 = 600, which would make the total 360 + 600 = 960.
            if (isMotor && item.RSMotorTypeId != null)
            {
                // Takes the first row for this motor type that has no unit; when several rows
                // qualify, list order decides which one is used.
                var tier2 = priceListItems.FirstOrDefault(s =>
                s.RSMotorTypeId == item.RSMotorTypeId &&
                s.RSUnitId == null);

                var selectedMotorType = await db.RSMotorTypes
                    .AsNoTracking()
                    .FirstOrDefaultAsync(s => s.RSMotorTypeId == item.RSMotorTypeId);

                if (tier2 != null)
                {
                    var motorCost = (decimal)tier2.Price * item.Amount;
                    totalCost += motorCost;
                    priceBreakdown.Add($"موتور {selectedMotorType?.Name}: {tier2.Price:N2} × {item.Amount} = {motorCost:N2}");
                }
            }

            // if item.RSUploadTypeId is remote
            // Tier 3: remote cost (variable per item once remote type selected)
            if (isRemote && item.RSRemoteTypeId != null)
            {
                // Like tier 2, only rows with no unit qualify; the remote's name is looked up only
                // for the breakdown text.
                var tier3 = priceListItems.FirstOrDefault(s =>
                s.RSRemoteTypeId == item.RSRemoteTypeId &&
                s.RSUnitId == null);

                var selectedRemoteType = await db.RSRemoteTypes
                    .AsNoTracking()
                    .FirstOrDefaultAsync(s => s.RSRemoteTypeId == item.RSRemoteTypeId);

                if (tier3 != null)
                {
                    var remoteCost = (decimal)tier3.Price * item.Amount;
                    totalCost += remoteCost;
                    priceBreakdown.Add($"ريموت {selectedRemoteType?.Name}: {tier3.Price:N2} × {item.Amount} = {remoteCost:N2}");
                }
            }

            // Despite its name, UnitCost holds the cost of all pieces on the line, because the
            // area and per-piece tiers are already multiplied by Amount.
            item.UnitCost = totalCost;

            // The NewtonPower line is always added last, even when no price tier matched.
            priceBreakdown.Add($"نيوتن مطلوب: {item.NewtonPower:N0} (مساحة {unitArea:N2} م² × وزن {selectedUnit.UnitWeight:N1} كجم/م²)");
            item.PriceBreakdown = string.Join(" | ", priceBreakdown);
        }

        /// <summary>
        /// Sums the stored UnitCost of every item currently linked to the assay, so it must run
        /// after all item inserts, updates and deletes have been saved.
        /// </summary>
        private async Task UpdateTotalProductCost(int assayId, int clientId)
        {
            var assay = await db.RSAssaies
                .Include(s => s.RSAssayItem)
                .FirstOrDefaultAsync(s => s.RSAssayId == assayId && s.ClientId == clientId);

            if (assay == null || assay.RSAssayItem == null)
            {
                return;
            }

            assay.TotalProductCost = assay.RSAssayItem.Sum(s => s.UnitCost);
            await db.SaveChangesAsync();
        }
        /// <summary>
        /// Only forwards the call; no lookup or access check happens here.
        /// </summary>
        public Task<string> ExportReport(int id, int clientId, string clientUserId)
        {
            return assayReportHelper.ExportRSReport(id, clientId, clientUserId);
        }

        /// <summary>
        /// Reads a customer shutter order form photo and returns customer details + assay item lines.
        /// The vision API key comes from the client's post configuration or the VISION_API_KEY / OPENAI_API_KEY environment variables.
        /// </summary>
        public async Task<RSAssayFormParseResult> ParseFormImage(Stream imageStream, string fileName, string contentType, int clientId, string clientUserId)
        {
            try
            {
                // Buffers the whole upload into memory, because the vision reader takes a byte
                // array.
                using var ms = new MemoryStream();
                await imageStream.CopyToAsync(ms);
                var bytes = ms.ToArray();

                // The client's own VisionApiKey wins; the two environment variables are checked
                // next, in order, and an empty key is passed when none is set.
                var post = await this.ClientConfig<Core.Model.ClientSection.ClientConfiguration.PostConfig>(clientId, ClientConfigurationTypeEnum.Post);
                var apiKey = post.VisionApiKey;
                if (string.IsNullOrWhiteSpace(apiKey))
                    apiKey = Environment.GetEnvironmentVariable("VISION_API_KEY")
                        ?? Environment.GetEnvironmentVariable("OPENAI_API_KEY");

                var visionJson = await VisionFormReader.ReadShutterFormJsonAsync(
                    bytes,
                    contentType,
                    apiKey ?? "",
                    post.VisionApiUrl,
                    post.VisionModel);

                // Nothing is saved here: the caller receives proposed items and warnings to review
                // before calling Insert.
                return await MapVisionJsonToAssayItems(visionJson, clientId);
            }
            catch (Exception ex)
            {
                await LogError(ex, $"{nameof(RSAssay)}/{nameof(ParseFormImage)}", clientId, clientUserId, fileName);
                // Unlike the other methods, this one logs and then rethrows, so a failed read
                // reaches the caller as an exception instead of a null.
                throw;
            }
        }

        /// <summary>
        /// Expects an object with customerName, address, phone and an items array. Invalid JSON
        /// throws from JObject.Parse. Customer fields are copied as they are, and each row is
        /// either turned into an item or skipped with a warning.
        /// </summary>
        internal async Task<RSAssayFormParseResult> MapVisionJsonToAssayItems(string json, int clientId)
        {
                var root = JObject.Parse(json);
                var result = new RSAssayFormParseResult
                {
                    CustomerName = root.Value<string>("customerName"),
                    Address = root.Value<string>("address"),
                    Phone = root.Value<string>("phone"),
                };

                // Only non-blank customer fields are joined with " - "; when all are blank,
                // SuggestedNotes stays null.
                var noteParts = new List<string>();
                if (!string.IsNullOrWhiteSpace(result.CustomerName)) noteParts.Add(result.CustomerName);
                if (!string.IsNullOrWhiteSpace(result.Address)) noteParts.Add(result.Address);
                if (!string.IsNullOrWhiteSpace(result.Phone)) noteParts.Add(result.Phone);
                result.SuggestedNotes = noteParts.Count > 0 ? string.Join(" - ", noteParts) : null;

                // Load client settings for name lookups
                var unitTypes = await db.RSUnitTypes.AsNoTracking().Where(s => s.ClientId == clientId).ToListAsync();
                // The lookup tables are loaded once per call and matched in memory for every row.
                var units = await db.RSUnits.AsNoTracking().Where(s => s.ClientId == clientId).ToListAsync();
                var uploadTypes = await db.RSUploadTypes.AsNoTracking().Where(s => s.ClientId == clientId).ToListAsync();
                var motors = await db.RSMotorTypes.AsNoTracking().Where(s => s.ClientId == clientId).ToListAsync();
                var remotes = await db.RSRemoteTypes.AsNoTracking().Where(s => s.ClientId == clientId).ToListAsync();

                // A missing or non-array items value becomes an empty list, which ends with the
                // "no items" warning.
                var items = root["items"] as JArray ?? new JArray();
                // Row numbers in warnings are 1-based and count skipped rows too, so they match
                // the row positions in the returned JSON.
                var rowIndex = 0;

                foreach (var token in items)
                {
                    rowIndex++;
                    // Missing values default to zero, which the next check rejects, so the row is
                    // skipped rather than the whole parse failing.
                    var width = token.Value<float?>("width") ?? 0;
                    var height = token.Value<float?>("height") ?? 0;
                    var amount = token.Value<int?>("amount") ?? 0;

                    if (width <= 0 || height <= 0 || amount <= 0)
                    {
                        result.Warnings.Add($"Row {rowIndex}: skipped (invalid width/height/amount).");
                        continue;
                    }

                    var unitTypeText = token.Value<string>("unitType");
                    var uploadTypeText = token.Value<string>("uploadType");
                    var motorTypeText = token.Value<string>("motorType");
                    var hasArch = token.Value<bool?>("hasArch") ?? false;
                    var location = token.Value<string>("location");
                    var color = token.Value<string>("color");
                    var indoorOutdoor = token.Value<string>("indoorOutdoor");
                    var itemNotes = token.Value<string>("notes");

                    // 1) Match unit type (هارد فوم / فوم)
                    var unitType = MatchByName(unitTypes, unitTypeText, s => s.Name)
                        ?? unitTypes.FirstOrDefault(u => ContainsAny(u.Name, "هارد", "فوم", "hard", "foam"));
                    // The name is matched first; failing that, the first type whose name contains
                    // any of the listed keywords is used, so a row is skipped only when neither
                    // works.
                    if (unitType == null)
                    {
                        result.Warnings.Add($"Row {rowIndex}: could not match unit type '{unitTypeText}'.");
                        continue;
                    }

                    // 2) Match unit — standard weight 5 kg/m² when multiple weights exist
                    var unit = units
                        .Where(u => u.RSUnitTypeId == unitType.RSUnitTypeId)
                        .OrderByDescending(u => Math.Abs(u.UnitWeight - 5m) < 0.01m)
                        .ThenBy(u => u.RSUnitId)
                        .FirstOrDefault();
                    // Units of the matched type whose weight is within 0.01 of 5 sort first (true
                    // before false), and ties go to the lowest RSUnitId. A type with units
                    // weighing 4 and 5 therefore yields the weight-5 unit.
                    if (unit == null)
                    {
                        result.Warnings.Add($"Row {rowIndex}: no unit under type '{unitType.Name}'.");
                        continue;
                    }

                    // 3) Match upload type (موتور / ريموت / قلابات)
                    var uploadType = MatchByName(uploadTypes, uploadTypeText, s => s.Name)
                        ?? uploadTypes.FirstOrDefault(u => ContainsAny(u.Name, "موتور", "motor"));
                    // The name is matched first, with a fallback to the first type whose name
                    // contains a motor keyword.
                    if (uploadType == null)
                    {
                        result.Warnings.Add($"Row {rowIndex}: could not match upload type '{uploadTypeText}'.");
                        continue;
                    }

                    int? motorTypeId = null;
                    int? remoteTypeId = null;

                    // Uses the same keyword rules as ApplyItemMetrics, so a row marked here as
                    // needing a motor or remote is also charged for it when saved.
                    var uploadName = uploadType.Name ?? "";
                    var isMotor = ContainsAny(uploadName, "موتور", "ريموت", "motor", "remote");
                    var isRemote = ContainsAny(uploadName, "ريموت", "remote");

                    if (isMotor)
                    {
                        // The fallback order is the matched name, then the first motor whose name
                        // contains the listed keywords, then simply the first motor.
                        var motor = MatchByName(motors, motorTypeText, s => s.Name)
                            ?? motors.FirstOrDefault(m => ContainsAny(m.Name, "صين", "chin"))
                            ?? motors.FirstOrDefault();
                        // A missing motor only adds a warning; the row is still added with no
                        // motor type, and no motor cost will apply.
                        if (motor == null)
                        {
                            result.Warnings.Add($"Row {rowIndex}: motor required but no motor types configured.");
                        }
                        else
                        {
                            motorTypeId = motor.RSMotorTypeId;
                        }
                    }

                    if (isRemote)
                    {
                        // The remote is not chosen from the form text; the client's first
                        // configured remote type is always used.
                        var remote = remotes.FirstOrDefault();
                        if (remote == null)
                        {
                            result.Warnings.Add($"Row {rowIndex}: remote required but no remote types configured.");
                        }
                        else
                        {
                            remoteTypeId = remote.RSRemoteTypeId;
                        }
                    }

                    // Form details with no matching field (arch flag, location, colour,
                    // indoor/outdoor, notes) are kept in the item's Notes, joined with " | ".
                    var itemNoteParts = new List<string>();
                    if (hasArch) itemNoteParts.Add("دوران");
                    if (!string.IsNullOrWhiteSpace(location)) itemNoteParts.Add(location);
                    if (!string.IsNullOrWhiteSpace(color)) itemNoteParts.Add($"لون: {color}");
                    if (!string.IsNullOrWhiteSpace(indoorOutdoor)) itemNoteParts.Add(indoorOutdoor);
                    if (!string.IsNullOrWhiteSpace(itemNotes)) itemNoteParts.Add(itemNotes);

                    // Only the ids and sizes are filled in; costs are computed later, when the
                    // items pass through Insert or Edit.
                    result.Items.Add(new RSAssayItemViewModel
                    {
                        Width = width,
                        Height = height,
                        Amount = amount,
                        RSUnitTypeId = unitType.RSUnitTypeId,
                        RSUnitId = unit.RSUnitId,
                        RSUploadTypeId = uploadType.RSUploadTypeId,
                        RSMotorTypeId = motorTypeId,
                        RSRemoteTypeId = remoteTypeId,
                        Notes = itemNoteParts.Count > 0 ? string.Join(" | ", itemNoteParts) : null,
                    });
                }

                // Lets the caller tell an empty result apart from a failure, since both return
                // normally.
                if (result.Items.Count == 0)
                {
                    result.Warnings.Add("No assay items were extracted from the image.");
                }

                return result;
        }

        /// <summary>
        /// Both sides go through Normalize, so the match follows that function's rules; a null
        /// haystack is treated as empty text and matches only needles that normalize to empty text.
        /// </summary>
        private static bool ContainsAny(string? haystack, params string[] needles)
        {
            var value = Normalize(haystack ?? "");
            return needles.Any(n => value.Contains(Normalize(n)));
        }
    }
}
