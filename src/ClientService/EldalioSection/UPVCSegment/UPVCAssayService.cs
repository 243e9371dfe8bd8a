/*
 * Keeps UPVC assays and their unit lines for one client at a time, with every query filtered by
 * ClientId. Insert and Edit each run in one database transaction. The header is saved first, then
 * each line is priced by SetUnitCost from its unit's product config and the assay's price list.
 * UpdateTotalProductCost then sums the lines into the header, so the lines must be saved before
 * the total is taken. Reads, search, report exports and the customer message work on the stored
 * rows, while ParseFormImage only proposes lines from a photo and saves nothing. Failures are
 * logged through LogError and come back as null or false, except in ParseFormImage, which
 * rethrows.
 */
using AutoMapper;
using ClientModel.EldalioSection.UPVCSegment.Assay;
using ClientModel.EldalioSection.UPVCSegment.SqlView;
using ClientPdfReports;
using ClientPdfReports.EldalioSection;
using ClientService.ClientUserSection;
using ClientService.EldalioSection.UPVCSegment.Cutting;
using Core.Enum.Table;
using Core.Model;
using Core.Model.ClientSection.ClientConfiguration;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.EldalioSection.UPVCSegment.Assay;
using Model.EldalioSection.UPVCSegment.UPVCSettings;
using Mongo;
using Mongo.RequestLog;
using MongoDB.Driver;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Post.AllSys;
using Post.SMMControl;
using Post.Vision;
using System.Net;
using static ClientService.EldalioSection.FormNameMatcher;

namespace ClientService.EldalioSection.UPVCSegment
{
    public class UPVCAssayService : BaseAssayService<UPVCAssay, UPVCAssayViewModel>, IUPVCAssayService
    {
        /// <summary>
        /// Builds the priced assay report that ExportReport returns and SendPDFClient sends on.
        /// </summary>
        private readonly IEldalioAssayReportHelper assayReportHelper;

        /// <summary>
        /// Everything but the report helper goes to the base service, which supplies db, Mapper and
        /// the logging and config helpers used below.
        /// </summary>
        public UPVCAssayService(SqlContext db, IMapper mapper,
            IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient,
            IClientUserService clientUserService, IEldalioAssayReportHelper assayReportHelper) : base(db, mapper, mongoDBSettings, mongoClient, clientUserService)
        {
            this.assayReportHelper = assayReportHelper;
        }

        public override Task<List<UPVCAssayViewModel>> GetAll(int clientId, string clientUserId)
        {
            // Listing every assay of a client at once is refused; Search gives the paged listing.
            throw new Exception("you're not allowed to call this function");
        }

        public override async Task<UPVCAssayViewModel> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                // AutoMapper maps a null entity to null by default, and the check below relies on
                // that when the id is missing or belongs to another client.
                var model = Mapper.Map<UPVCAssayViewModel>(await db.UPVCAssaies.FirstOrDefaultAsync(s => s.ClientId == clientId && s.UPVCAssayId == id));
                if (model == null)
                {
                    return null;
                }

                // Lines are loaded untracked and in Code order, in a separate query because the
                // header query has no Include.
                var items = await db.UPVCAssayItems.Where(s => s.UPVCAssayId == id && s.ClientId == clientId).OrderBy(s => s.Code).AsNoTracking().ToListAsync();
                model.UPVCAssayItem = Mapper.Map<List<UPVCAssayItemViewModel>>(items);

                return model;
            }
            catch (Exception ex)
            {
                // Errors are logged with the id and returned as null, the same as not found, so
                // callers cannot tell the two apart.
                await LogError(ex, $"{nameof(UPVCAssay)}/{nameof(GetById)}", clientId, clientUserId, id);
                return null;
            }
        }

        public override async Task<UPVCAssayViewModel> Insert(UPVCAssayViewModel model, int clientId, string clientUserId)
        {
            // One transaction covers the header, every line and the total, so a failure at any
            // step is undone in the catch.
            var transaction = db.Database.BeginTransaction();

            try
            {
                // A positive profit ratio tied to the user replaces whatever the caller sent; zero
                // or less leaves the model's value in place.
                int profitRatio = await UPVCAssayProfitRatio(clientUserId, clientId);
                if (profitRatio > 0)
                {
                    model.ProfitRatio = profitRatio;
                }

                var upvcAssay = Mapper.Map<UPVCAssay>(model);
                upvcAssay = await Set4C(upvcAssay, clientId, clientUserId);
                // The mapped lines are dropped so EF does not insert them with the header; each
                // one is inserted below with its cost worked out.
                upvcAssay.UPVCAssayItem = new List<UPVCAssayItem>();
                upvcAssay.TotalProductCost = 0;

                await db.UPVCAssaies.AddAsync(upvcAssay);
                // Saved here so the header has its generated UPVCAssayId before any line points to
                // it.
                await db.SaveChangesAsync();

                if (model.UPVCAssayItem != null && model.UPVCAssayItem.Count > 0)
                {
                    foreach (var item in model.UPVCAssayItem)
                    {
                        // Each line is priced against the stored header's price list and saved on
                        // its own.
                        await InsertUPVCAssayItem(item, upvcAssay.UPVCAssayId, upvcAssay.UPVCPriceListId, clientId, clientUserId);
                    }
                }

                // Must run after all lines are saved, because it sums the lines as read back from
                // the database.
                await UpdateTotalProductCost(upvcAssay.UPVCAssayId, clientId);

                await transaction.CommitAsync();
                // Re-read after commit so the caller gets the stored values, including the
                // computed costs.
                return await GetById(upvcAssay.UPVCAssayId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await LogError(ex, $"{nameof(UPVCAssay)}/{nameof(Insert)}", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                transaction.Dispose();
            }
        }

        public override async Task<UPVCAssayViewModel> Edit(UPVCAssayViewModel model, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();

            try
            {
                // Without an id there is nothing to edit; the uncommitted transaction is disposed
                // in finally.
                if (!model.UPVCAssayId.HasValue)
                {
                    return null;
                }

                // The two-argument GetById from the base confirms that the assay exists for this
                // client.
                var data = await GetById(model.UPVCAssayId.Value, clientId);
                if (data == null)
                {
                    await transaction.RollbackAsync();
                    return null;
                }

                // When the user has a fixed profit ratio, the stored ratio is kept so the edit
                // cannot change it; otherwise the model's ratio goes through.
                if (await UPVCAssayProfitRatio(clientUserId, clientId) > 0)
                {
                    model.ProfitRatio = data.ProfitRatio;
                }

                // Both item lists are kept out of base.Edit's property copy and are handled one by
                // one below.
                skipedProperty.AddRange(new List<string>() { nameof(UPVCAssayViewModel.UPVCAssayItem), nameof(UPVCAssayViewModel.UPVCAssayItem_Delete) });

                // base.Edit saves the header fields; a null result, or one without an id, aborts
                // the whole edit.
                var upvcAssay = await base.Edit(model, clientId, clientUserId);
                if (upvcAssay == null || upvcAssay.UPVCAssayId == null)
                {
                    await transaction.RollbackAsync();
                    return null;
                }

                if (model.UPVCAssayItem != null && model.UPVCAssayItem.Count > 0)
                {
                    foreach (var item in model.UPVCAssayItem)
                    {
                        // A line is matched by id only within this assay and client, so an unknown
                        // or foreign id is treated as a new line.
                        var upvcAssayItem = await db.UPVCAssayItems.FirstOrDefaultAsync(s => s.ClientId == clientId
                            && s.UPVCAssayItemId == item.UPVCAssayItemId
                            && s.UPVCAssayId == data.UPVCAssayId);

                        if (upvcAssayItem == null)
                        {
                            // New lines are priced against the price list sent in the model.
                            await InsertUPVCAssayItem(item, data.UPVCAssayId, model.UPVCPriceListId, clientId, clientUserId);
                            continue;
                        }

                        // Only these fields are copied from the incoming line; the cost fields are
                        // recomputed just below, so any costs the caller sent are ignored.
                        upvcAssayItem.Width = item.Width;
                        upvcAssayItem.Height = item.Height;
                        upvcAssayItem.Amount = item.Amount;
                        upvcAssayItem.Notes = item.Notes;
                        upvcAssayItem.UPVCUnitId = item.UPVCUnitId;
                        upvcAssayItem.HaliqId = item.HaliqId;
                        upvcAssayItem.UPVCUnitColorId = item.UPVCUnitColorId;
                        upvcAssayItem.UPVCGlassTypeId = item.UPVCGlassTypeId;
                        upvcAssayItem.SilkTypeId = item.SilkTypeId;
                        upvcAssayItem.AsbisarTypeId = item.AsbisarTypeId;
                        upvcAssayItem.HasArch = item.HasArch;

                        upvcAssayItem = Set2M(upvcAssayItem, clientUserId);
                        // The cost is recomputed on every edit, since size, amount, unit, colour
                        // or price list may have changed.
                        await SetUnitCost(upvcAssayItem, clientId, model.UPVCPriceListId);
                        await db.SaveChangesAsync();
                    }
                }

                // Ids that are not found in this assay for this client are skipped; all removals
                // are written in one save.
                if (model.UPVCAssayItem_Delete != null && model.UPVCAssayItem_Delete.Count > 0)
                {
                    foreach (var item in model.UPVCAssayItem_Delete)
                    {
                        var upvcAssayItem = await db.UPVCAssayItems.FirstOrDefaultAsync(s => s.ClientId == clientId
                            && s.UPVCAssayId == data.UPVCAssayId
                            && s.UPVCAssayItemId == item);

                        if (upvcAssayItem != null)
                        {
                            db.UPVCAssayItems.Remove(upvcAssayItem);
                        }
                    }
                    await db.SaveChangesAsync();
                }

                // Recomputed after inserts, updates and deletes so the total matches the remaining
                // lines.
                await UpdateTotalProductCost(data.UPVCAssayId, clientId);

                await transaction.CommitAsync();
                return await GetById(data.UPVCAssayId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await LogError(ex, $"{nameof(UPVCAssay)}/{nameof(Edit)}", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                transaction.Dispose();
            }
        }

        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            try
            {
                // Existence and client check through the base lookup.
                var data = await GetById(id, clientId);
                if (data == null)
                {
                    return false;
                }

                // The lines and the header are removed in one SaveChanges, which EF Core applies
                // in a single transaction.
                db.UPVCAssayItems.RemoveRange(await db.UPVCAssayItems.Where(s => s.ClientId == clientId && s.UPVCAssayId == id).ToListAsync());
                db.UPVCAssaies.Remove(data);
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                await LogError(ex, $"{nameof(UPVCAssay)}/{nameof(Delete)}", clientId, clientUserId, id);
                return false;
            }
        }

        public async Task<SearchResponseViewModel> Search(UPVCAssaySearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // Notes are matched through their shadow text from ShadowText, not as typed.
                model.Notes = await ShadowText(model.Notes);

                // Each filter is skipped when its value is null (or empty, for Notes), so an empty
                // model matches all of the client's assays.
                var query = db.SV_UPVCAssay
                    .Where(s => s.ClientId == clientId
                                && (string.IsNullOrEmpty(model.Notes) || s.Notes.Contains(model.Notes))
                                && (model.Code == null || s.Code == model.Code)
                                && (model.ClientBranchId == null || s.ClientBranchId == model.ClientBranchId)
                                && (model.CustomerId == null || s.CustomerId == model.CustomerId)
                                && (model.SellerId == null || s.SellerId == model.SellerId))
                    .AsNoTracking();

                // Total counts every match before paging, while Data holds only the Skip/Take
                // window; Skip 20 with Take 10 gives matches 21 to 30.
                return new SearchResponseViewModel
                {
                    Total = await query.CountAsync(),
                    Data = Mapper.Map<List<SV_UPVCAssayViewModel>>(await query.Skip(model.Skip).Take(model.Take).ToListAsync())
                };
            }
            catch (Exception ex)
            {
                await LogError(ex, $"{nameof(UPVCAssay)}/{nameof(Search)}", clientId, clientUserId, model);
                return null;
            }
        }

        public Task<string> ExportReport(int id, int clientId, string clientUserId)
        {
            // Returns the file path from the helper; SendPDFClient treats null as failure.
            return assayReportHelper.ExportUPVCReport(id, clientId, clientUserId);
        }

        /// <summary>
        /// The factory's cutting sheet of the assay: each unit through the UPVC cutting formulas of its price list's sector
        /// (Premier / Foxy), and the cuts of all units summed. An assay whose price list has no cutting table gets none.
        /// </summary>
        public async Task<string> ExportCuttingReport(int id, int clientId, string clientUserId)
        {
            try
            {
                // The customer and price list are loaded with the assay: the list's Notes select
                // the cutting formulas, and the customer's name goes on the header.
                var assay = await db.UPVCAssaies.AsNoTracking().Include(s => s.Customer).Include(s => s.UPVCPriceList)
                    .FirstOrDefaultAsync(s => s.ClientId == clientId && s.UPVCAssayId == id);
                var priceListNotes = assay?.UPVCPriceList?.Notes;
                // Null, meaning no report, for a missing assay or when SupportsCutting rejects the
                // price list's notes.
                if (assay == null || !UpvcCuttingFormulaEngine.SupportsCutting(priceListNotes))
                {
                    return null;
                }

                var items = await db.UPVCAssayItems.AsNoTracking()
                    .Include(s => s.UPVCUnit).Include(s => s.UPVCUnitColor).Include(s => s.UPVCGlassType).Include(s => s.SilkType)
                    .Where(s => s.ClientId == clientId && s.UPVCAssayId == id).OrderBy(s => s.Code).ToListAsync();

                // Each line becomes one cutting unit: a missing HaliqId is passed as 0, silk is
                // passed as whether a SilkTypeId is set, and the glass type name fills both glass
                // arguments.
                var units = items.Select(s => UpvcCuttingFormulaEngine.Build(s.UPVCUnitId, s.HaliqId ?? 0, s.Width, s.Height, s.Amount, s.UPVCGlassTypeId,
                    s.SilkTypeId != null, s.UPVCUnit?.Name ?? "", s.Code, s.UPVCUnitColor?.Name, s.UPVCGlassType?.Name, s.UPVCGlassType?.Name,
                    s.SilkType?.Name, s.Notes, priceListNotes)).ToList();

                // For code 3, unit Window, 120×150×2 and label L, the Units text reads "3 Window
                // (120×150×2): L", with " — " and the warning appended when Build set one; the
                // rows are the summed cuts.
                return ReportPdfExporter.ExportUpvcCutting(new UpvcCuttingReportHeader
                {
                    AssayCode = assay.Code.ToString(),
                    CustomerName = assay.Customer?.Name ?? "",
                    SectorLabel = UpvcCuttingFormulaEngine.SectorLabel(priceListNotes),
                    Units = string.Join(" | ", units.Select(u => $"{u.Code} {u.UnitName} ({u.OpeningWidth}×{u.OpeningHeight}×{u.Amount}): {u.SystemLabel}" + (u.Warning == null ? "" : " — " + u.Warning)))
                }, UpvcCuttingFormulaEngine.AggregateSummary(units), clientId, clientUserId, "UPVCCuttingReport");
            }
            catch (Exception ex)
            {
                await LogError(ex, $"{nameof(UPVCAssay)}/{nameof(ExportCuttingReport)}", clientId, clientUserId, id);
                return null;
            }
        }

        public async Task<bool> SendPDFClient(int id, string scheme, string host, int clientId, string clientUserId)
        {
            try
            {
                // A missing assay throws, and the catch turns that into false after logging.
                var assay = await db.UPVCAssaies.AsNoTracking().Include(s => s.Customer)
                    .FirstOrDefaultAsync(s => s.ClientId == clientId && s.UPVCAssayId == id) ?? throw new Exception("UPVCAssay Not Found");
                var config = await ClientConfig<PostConfig>(clientId, ClientConfigurationTypeEnum.Post);

                var mobile = assay.Customer?.Mobile;
                // No number, or one shorter than 10 characters, means nothing is sent.
                if (string.IsNullOrEmpty(mobile) || mobile.Length < 10)
                {
                    return false;
                }
                // 01001234567 becomes +201001234567 and then 201001234567 once the plus is
                // removed; a number already starting with +2 only loses the plus.
                if (!mobile.StartsWith("+2"))
                {
                    mobile = "+2" + mobile;
                }
                mobile = mobile.Replace("+", "");

                // The same file ExportReport gives; if there is no file, no message is sent.
                var filePath = await ExportReport(id, clientId, clientUserId);
                if (filePath == null)
                {
                    return false;
                }

                // Customer is non-null here, because a missing customer already returned false at
                // the mobile check.
                string message = $"{assay.Customer.Name}: مقايسة UPVC رقم {assay.Code}";
                HttpResponseMessage result;
                string type;
                // The client's post configuration picks the channel; any other value returns false
                // without sending.
                switch (config.ConfirmMessageBy)
                {
                    case PostTypeEnum.AllSys:
                        // AllSys receives the file itself, as its name and base64 content.
                        result = await AllSysInterceptor.SendMessage(config.AllSysApiKey, mobile, message, Path.GetFileName(filePath), Convert.ToBase64String(await File.ReadAllBytesAsync(filePath)));
                        type = HttpClientRequestLogTypeEnum.AllSys;
                        break;

                    case PostTypeEnum.SMMControl:
                        var wwwroot = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot");
                        var url = $"{scheme}://{host}/" + Path.GetRelativePath(wwwroot, filePath).Replace("\\", "/");
                        result = await SMMControlInterceptor.SendMessage(mobile, message, url, config.SMMControlInstanceId, config.SMMControlAccessToken);
                        type = HttpClientRequestLogTypeEnum.SMMControl;
                        break;

                    default:
                        return false;
                }

                // Each response is logged with the assay id, the number and the response body.
                await RequestLog(clientId, clientUserId, type, result, JsonConvert.SerializeObject(new { Token = id, Mobile = mobile }), await result.Content.ReadAsStringAsync());
                // Success means exactly HTTP 200; any other status returns false.
                return result.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                await LogError(ex, $"{nameof(UPVCAssay)}/{nameof(SendPDFClient)}", clientId, clientUserId, id);
                return false;
            }
        }

        /// <summary>The customer's latest UPVC assay: its totals and each unit's cost.</summary>
        public async Task<object> GetLatestCostsForCustomer(int customerId, int clientId, string clientUserId)
        {
            try
            {
                // Latest by ReleaseDate, with the higher Code winning a tie.
                var assay = await db.UPVCAssaies.AsNoTracking()
                    .Where(s => s.ClientId == clientId && s.CustomerId == customerId)
                    .OrderByDescending(s => s.ReleaseDate).ThenByDescending(s => s.Code)
                    .FirstOrDefaultAsync();
                if (assay == null)
                {
                    return null;
                }

                // Only ids, sizes and the cost of each line are projected, in Code order.
                var items = await db.UPVCAssayItems.AsNoTracking()
                    .Where(s => s.ClientId == clientId && s.UPVCAssayId == assay.UPVCAssayId)
                    .OrderBy(s => s.Code)
                    .Select(s => new { s.UPVCAssayItemId, s.Code, s.UPVCUnitId, s.UPVCUnitColorId, s.Width, s.Height, s.Amount, s.UnitCost })
                    .ToListAsync();

                // An anonymous object, so callers see only its serialized shape.
                return new { assay.UPVCAssayId, assay.Code, assay.ReleaseDate, assay.UPVCPriceListId, assay.ProfitRatio, assay.TotalProductCost, assay.TotalExpenses, Items = items };
            }
            catch (Exception ex)
            {
                await LogError(ex, $"{nameof(UPVCAssay)}/{nameof(GetLatestCostsForCustomer)}", clientId, clientUserId, customerId);
                return null;
            }
        }

        /// <summary>
        /// Reads a customer's UPVC order form photo through the vision API (key and address from the client's post configuration)
        /// and returns the customer's details and the assay lines matched to the client's UPVC settings.
        /// </summary>
        public async Task<UPVCAssayFormParseResult> ParseFormImage(Stream imageStream, string fileName, string contentType, int clientId, string clientUserId)
        {
            try
            {
                // The upload is buffered in memory so its bytes can be handed to the vision
                // reader.
                using var ms = new MemoryStream();
                await imageStream.CopyToAsync(ms);

                var post = await ClientConfig<PostConfig>(clientId, ClientConfigurationTypeEnum.Post);
                // Key order: the client's VisionApiKey, then the VISION_API_KEY environment
                // variable, then OPENAI_API_KEY; with none of these, an empty key is sent.
                var apiKey = string.IsNullOrWhiteSpace(post.VisionApiKey)
                    ? Environment.GetEnvironmentVariable("VISION_API_KEY") ?? Environment.GetEnvironmentVariable("OPENAI_API_KEY")
                    : post.VisionApiKey;

                var root = JObject.Parse(await VisionFormReader.ReadUpvcFormJsonAsync(ms.ToArray(), contentType, apiKey ?? "", post.VisionApiUrl, post.VisionModel));
                var result = new UPVCAssayFormParseResult
                {
                    CustomerName = root.Value<string>("customerName"),
                    Address = root.Value<string>("address"),
                    Phone = root.Value<string>("phone"),
                };
                // Suggested notes join the non-blank customer fields with " - ", so a name and
                // phone alone give "name - phone"; none at all gives null.
                var noteParts = new[] { result.CustomerName, result.Address, result.Phone }.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
                result.SuggestedNotes = noteParts.Count > 0 ? string.Join(" - ", noteParts) : null;

                // The client's lookups are loaded once and matched in memory for every row.
                var units = await db.UPVCUnits.AsNoTracking().Where(s => s.ClientId == clientId).ToListAsync();
                var colors = await db.UPVCUnitColors.AsNoTracking().Where(s => s.ClientId == clientId).ToListAsync();
                var glassTypes = await db.UPVCGlassTypes.AsNoTracking().Where(s => s.ClientId == clientId).ToListAsync();
                var silkTypes = await db.SilkTypes.AsNoTracking().Where(s => s.ClientId == clientId).ToListAsync();

                var rowIndex = 0;
                foreach (var token in root["items"] as JArray ?? new JArray())
                {
                    // Row numbers in warnings start at 1 and count skipped rows too, so they point
                    // at the row in the response.
                    rowIndex++;
                    var width = token.Value<float?>("width") ?? 0;
                    var height = token.Value<float?>("height") ?? 0;
                    var amount = token.Value<int?>("amount") ?? 0;
                    // Missing values read as 0, so a row without width, height or amount is
                    // skipped with a warning.
                    if (width <= 0 || height <= 0 || amount <= 0)
                    {
                        result.Warnings.Add($"Row {rowIndex}: skipped (invalid width/height/amount).");
                        continue;
                    }

                    // A row whose unit cannot be matched is dropped, since a line needs a unit;
                    // colour, glass and silk are optional below.
                    var unit = MatchByName(units, token.Value<string>("unit"), s => s.Name);
                    if (unit == null)
                    {
                        result.Warnings.Add($"Row {rowIndex}: could not match unit '{token.Value<string>("unit")}'.");
                        continue;
                    }

                    // Silk is looked up only when the row says it has silk or names a type; an
                    // unmatched name falls back to the client's first silk type, or null if there
                    // is none.
                    var silkType = (token.Value<bool?>("hasSilk") ?? false) || !string.IsNullOrWhiteSpace(token.Value<string>("silkType"))
                        ? MatchByName(silkTypes, token.Value<string>("silkType"), s => s.Name) ?? silkTypes.FirstOrDefault()
                        : null;
                    // Location and notes are joined with " | " into the line's notes.
                    var itemNotes = new[] { token.Value<string>("location"), token.Value<string>("notes") }.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();

                    // Glass is matched by glassType first, then by the glass field; an unmatched
                    // colour or glass stays null. The lines are only returned for the caller to
                    // review, not saved.
                    result.Items.Add(new UPVCAssayItemViewModel
                    {
                        Width = width,
                        Height = height,
                        Amount = amount,
                        UPVCUnitId = unit.UPVCUnitId,
                        UPVCUnitColorId = MatchByName(colors, token.Value<string>("color"), s => s.Name)?.UPVCUnitColorId,
                        UPVCGlassTypeId = (MatchByName(glassTypes, token.Value<string>("glassType"), s => s.Name) ?? MatchByName(glassTypes, token.Value<string>("glass"), s => s.Name))?.UPVCGlassTypeId,
                        SilkTypeId = silkType?.SilkTypeId,
                        HasArch = token.Value<bool?>("hasArch") ?? false,
                        Notes = itemNotes.Count > 0 ? string.Join(" | ", itemNotes) : null,
                    });
                }

                // An empty result is still returned, carrying this warning.
                if (result.Items.Count == 0)
                {
                    result.Warnings.Add("No assay items were extracted from the image.");
                }

                return result;
            }
            catch (Exception ex)
            {
                await LogError(ex, $"{nameof(UPVCAssay)}/{nameof(ParseFormImage)}", clientId, clientUserId, fileName);
                // Unlike the other methods here, the error is rethrown after logging.
                throw;
            }
        }

        private async Task InsertUPVCAssayItem(UPVCAssayItemViewModel model, int upvcAssayId, int? upvcPriceListId, int clientId, string clientUserId)
        {
            // The assay id is set after Set4C, and the cost is worked out before the single add
            // and save.
            var upvcAssayItem = Mapper.Map<UPVCAssayItem>(model);
            upvcAssayItem = await Set4C(upvcAssayItem, clientId, clientUserId);
            upvcAssayItem.UPVCAssayId = upvcAssayId;
            await SetUnitCost(upvcAssayItem, clientId, upvcPriceListId);

            await db.UPVCAssayItems.AddAsync(upvcAssayItem);
            await db.SaveChangesAsync();
        }

        /// <summary>
        /// The unit's products (its Config) by the opening's area, each at the price list's price for the item's color
        /// (else the product's price for any color).
        /// </summary>
        private async Task SetUnitCost(UPVCAssayItem item, int clientId, int? upvcPriceListId)
        {
            // Width and height are in centimetres, turned into square metres and multiplied by the
            // count, so 120 × 150 × 2 gives 1.2 × 1.5 × 2 = 3.6; UnitCost therefore covers all
            // Amount pieces, not one.
            var area = item.Width / 100f * item.Height / 100f * item.Amount;
            item.AreaSquareMeters = area;
            // Cost fields are cleared first, so an item without a price list, unit or config keeps
            // only its area and no stale cost.
            item.UnitCost = null;
            item.PriceBreakdown = null;

            if (upvcPriceListId == null || item.UPVCUnitId == null)
            {
                return;
            }

            // The unit's stored config lists its products, each with a quantity per square metre.
            var config = await UPVCUnitConfig<UPVCUnitConfig>(item.UPVCUnitId.Value, clientId);
            if (config?.Products == null || config.Products.Count == 0)
            {
                return;
            }

            // All price lines of the list are read once and searched in memory for each product.
            var prices = await db.UPVCPriceListItems.AsNoTracking()
                .Where(s => s.ClientId == clientId && s.UPVCPriceListId == upvcPriceListId).ToListAsync();
            var productIds = config.Products.Select(s => s.ProductId).ToList();
            // Names only feed the breakdown text; a missing product gives an empty name.
            var productNames = await db.Products.AsNoTracking().Where(s => productIds.Contains(s.ProductId)).ToDictionaryAsync(s => s.ProductId, s => s.Name);

            decimal totalCost = 0;
            var priceBreakdown = new List<string>();
            foreach (var product in config.Products)
            {
                // A price for the item's colour wins; otherwise the colourless price for the same
                // product and unit is used. A product with neither adds nothing.
                var price = prices.FirstOrDefault(s => s.ProductId == product.ProductId && s.ProductUnitId == product.ProductUnitId && s.UPVCUnitColorId == item.UPVCUnitColorId)
                    ?? prices.FirstOrDefault(s => s.ProductId == product.ProductId && s.ProductUnitId == product.ProductUnitId && s.UPVCUnitColorId == null);
                if (price == null)
                {
                    continue;
                }

                // With PerSquareMeter 2.5 over 3.6 m² the qty is 9; at price 40 the cost is 360,
                // shown as "Name: 40.00 × 9.00 = 360.00".
                var qty = (decimal)product.PerSquareMeter * (decimal)area;
                var cost = (decimal)price.Price * qty;
                totalCost += cost;
                priceBreakdown.Add($"{productNames.GetValueOrDefault(price.ProductId)}: {price.Price:N2} × {qty:N2} = {cost:N2}");
            }

            // If no product had a price, the cost is 0 and the breakdown is empty, unlike the
            // nulls left by the early returns.
            item.UnitCost = totalCost;
            item.PriceBreakdown = string.Join(" | ", priceBreakdown);
        }

        private async Task UpdateTotalProductCost(int assayId, int clientId)
        {
            // The lines are read through the tracked assay; a missing assay throws, so the calling
            // transaction rolls back.
            var assay = await db.UPVCAssaies.Include(s => s.UPVCAssayItem).FirstOrDefaultAsync(s => s.UPVCAssayId == assayId && s.ClientId == clientId)
                ?? throw new Exception("Error in Update Total ProductCost");

            // Lines without a cost count as 0, and since each UnitCost already covers its Amount,
            // the sum needs no multiplying.
            assay.TotalProductCost = assay.UPVCAssayItem.Sum(s => s.UnitCost ?? 0);
            await db.SaveChangesAsync();
        }
    }
}
