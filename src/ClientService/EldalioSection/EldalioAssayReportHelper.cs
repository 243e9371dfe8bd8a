/*
 * Builds PDF assay reports for four assay kinds: handler, securit, RS and UPVC. Each public method
 * first loads the assay header row matching both the id and the client. It then reads the client's
 * money configuration, maps the item rows onto the shared UPVCAssayItemReportModel and sums a
 * meter figure. It hands all of this to the private Export, which computes the money totals and
 * calls ReportPdfExporter.ExportUpvcAssay. The handler and securit reports also append product
 * rows, numbered on from the highest item code. Every report except UPVC adds the per-row price
 * breakdowns to the price-list notes.
 */
using ClientModel.EldalioSection.UPVCSegment.Assay;
using ClientPdfReports;
using ClientPdfReports.EldalioSection;
using Core.Model.ClientSection.ClientConfiguration;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.EldalioSection.HandlerSegment.Assay;
using Model.EldalioSection.SecuritSegment.Assay;
using Model.EldalioSection.RSSegment.Assay;
using Model.EldalioSection.UPVCSegment.Assay;
using Model.CustomerSection;
using Model.ProductSection;
using Model.SellerSection;
using System.Globalization;

namespace ClientService.EldalioSection
{
    /// <summary>
    /// Every query in this class filters on ClientId as well as the assay id, so a caller cannot
    /// reach another client's assay by passing its id.
    /// </summary>
    public class EldalioAssayReportHelper(Model.SqlContext db) : IEldalioAssayReportHelper
    {
        /// <summary>
        /// The one context is used for every query in a report, and the awaits run one after
        /// another, so no two queries share it at the same time.
        /// </summary>
        private Model.SqlContext _db = db;

        /// <summary>
        /// Returns null when no handler assay matches id and clientId; otherwise returns whatever
        /// string the PDF exporter produces.
        /// </summary>
        public async Task<string?> ExportHandlerReport(int id, int clientId, string? clientUserId)
        {
            // The assay is looked up before GetMoneyConfig, so a missing assay yields null instead
            // of the exception thrown for a missing money configuration.
            var data = await _db.HandlerAssaies
                .Include(s => s.Customer)
                .Include(s => s.Seller)
                .Include(s => s.HandlerPriceList)
                .FirstOrDefaultAsync(s => s.HandlerAssayId == id && s.ClientId == clientId);
            if (data == null)
                return null;

            MoneyConfig moneyConfig = await GetMoneyConfig(clientId);

            // The projection is written in the query, and BuildReportNotes is a plain static C#
            // method called inside it. ActualWidth and ActualHeight are copied straight from Width
            // and Height. Columns that do not apply to handler units are filled with empty strings
            // and false.
            List<UPVCAssayItemReportModel> units = await _db.HandlerAssayItems
                .Include(s => s.HandlerUnit)
                .Where(s => s.HandlerAssayId == id && s.ClientId == clientId)
                .Select(s => new UPVCAssayItemReportModel
                {
                    Code = s.Code,
                    Width = s.Width,
                    Height = s.Height,
                    ActualWidth = s.Width,
                    ActualHeight = s.Height,
                    Amount = s.Amount,
                    Notes = BuildReportNotes(s.Notes, s.PriceBreakdown),
                    UPVCUnit = s.HandlerUnit != null ? s.HandlerUnit.Name : "",
                    UPVCUnitColor = "",
                    Glass = "",
                    GlassType = "",
                    SilkType = "",
                    AsbisarType = "",
                    HasArch = false,
                    UnitCost = s.UnitCost
                })
                .ToListAsync();

            // Products are ordered by their own Code so that their appended report codes follow
            // that order.
            List<HandlerProductAssay> handlerProducts = await _db.HandlerProductAssaies
                .Include(s => s.Product)
                .Include(s => s.ProductUnit)
                    .ThenInclude(u => u.Unit)
                .Where(s => s.HandlerAssayId == id && s.ClientId == clientId)
                .OrderBy(s => s.Code)
                .ToListAsync();

            // Product rows are renumbered to continue after the highest item code. Items coded 1–4
            // plus two products give codes 5 and 6; with no items the products start at 1.
            int maxCode = units.Count > 0 ? units.Max(x => x.Code) : 0;
            int idx = 0;
            foreach (var hp in handlerProducts)
            {
                // Product rows have zero dimensions, so the Height > 0 filter below keeps them out
                // of the meter total. A missing product falls back to a fixed Arabic label, and
                // the unit name goes in the colour column.
                units.Add(new UPVCAssayItemReportModel
                {
                    Code = maxCode + (++idx),
                    Width = 0f,
                    Height = 0f,
                    ActualWidth = 0f,
                    ActualHeight = 0f,
                    Amount = (int)hp.Count,
                    Notes = BuildReportNotes(hp.Notes, hp.PriceBreakdown),
                    UPVCUnit = hp.Product != null ? hp.Product.Name : "ملحق",
                    UPVCUnitColor = hp.ProductUnit?.Unit?.Name ?? "",
                    Glass = "",
                    GlassType = "ملحق / منتج",
                    SilkType = "",
                    AsbisarType = "",
                    HasArch = false,
                    UnitCost = hp.UnitCost
                });
            }

            // Each non-blank row note becomes one line under a fixed Arabic heading; with no notes
            // the details stay empty and the price-list notes are left unchanged.
            var notes = units.Where(x => !string.IsNullOrWhiteSpace(x.Notes)).Select(x => x.Notes).ToList();
            string calculationDetails = notes.Count > 0 ? "تفاصيل الحساب من قائمة الأسعار:\n" + string.Join("\n", notes) : "";

            // Linear total: each row's height times its amount, divided by 100, counting only rows
            // with positive height. Height 250 and amount 2 give 5.
            double meterTotal = units.Where(x => x.Height > 0).Sum(s => (s.ActualHeight * s.Amount) / 100);

            // Price-list notes come first and the calculation details follow after a blank line;
            // if the price list is missing or blank, the details stand alone.
            string combinedNotes = data.HandlerPriceList?.Notes ?? "";
            if (!string.IsNullOrWhiteSpace(calculationDetails))
            {
                combinedNotes = string.IsNullOrWhiteSpace(combinedNotes)
                    ? calculationDetails
                    : combinedNotes + "\n\n" + calculationDetails;
            }

            return Export(
                units,
                new AssayReportHeader
                {
                    Code = data.Code,
                    CustomerName = data.Customer?.Name ?? "",
                    SellerName = data.Seller?.Name,
                    CustomerCode = data.Customer?.Code ?? 0,
                    CustomerPhone = data.Customer?.Mobile,
                    PriceListNotes = combinedNotes,
                    TotalProductCost = data.TotalProductCost,
                    ProfitRatio = data.ProfitRatio,
                    TotalExpenses = data.TotalExpenses,
                    DefaultProfitRatio = moneyConfig.HandlerAssayProfitRatio,
                    ReleaseDate = data.ReleaseDate
                },
                meterTotal,
                clientId,
                clientUserId,
                reportFilePrefix: "HandlerAssayReport",
                documentTitle: "مقايسة هاندريل",
                meterTotalLabel: "إجمالي الأمتار الطولية",
                meterMoneyLabel: "متوسط سعر المتر الطولي");
        }

        /// <summary>
        /// Same flow as the handler report, but the meter total mixes area and linear measures
        /// depending on whether a row is a stairs row.
        /// </summary>
        public async Task<string?> ExportSecuritReport(int id, int clientId, string? clientUserId)
        {
            var data = await _db.SecuritAssaies
                .Include(s => s.Customer)
                .Include(s => s.Seller)
                .Include(s => s.SecuritPriceList)
                .FirstOrDefaultAsync(s => s.SecuritAssayId == id && s.ClientId == clientId);
            if (data == null)
                return null;

            MoneyConfig moneyConfig = await GetMoneyConfig(clientId);

            // Loaded untracked and materialized before mapping, so the mapping below runs in
            // memory and may use conditional logic freely.
            List<SecuritAssayItem> assayItems = await _db.SecuritAssayItems
                .AsNoTracking()
                .Include(s => s.SecuritUnit)
                .Include(s => s.SecuritColor)
                .Include(s => s.SecuritGlassType)
                .Include(s => s.SecuritUnitType)
                .Include(s => s.AccessoriesStairs)
                .Where(s => s.SecuritAssayId == id && s.ClientId == clientId)
                .ToListAsync();

            List<UPVCAssayItemReportModel> units = assayItems.Select(s =>
            {
                // A row counts as linear stairs when its unit is flagged HasTypeAccessories or it
                // references an accessories-stairs record. This flag sets SilkType, which the
                // meter total later uses to choose linear or area measurement.
                bool isLinearStairs = (s.SecuritUnit?.HasTypeAccessories ?? false)
                    || s.AccessoriesStairsId != null;
                return new UPVCAssayItemReportModel
                {
                    Code = s.Code,
                    Width = s.Width,
                    Height = s.Height,
                    ActualWidth = s.Width,
                    ActualHeight = s.Height,
                    Amount = s.Amount,
                    Notes = BuildReportNotes(s.Notes, s.PriceBreakdown),
                    UPVCUnit = s.SecuritUnit != null ? s.SecuritUnit.Name : "",
                    UPVCUnitImage = s.SecuritUnit != null ? s.SecuritUnit.AzurePath : null,
                    UPVCUnitColor = s.SecuritColor != null ? s.SecuritColor.Name : "",
                    Glass = s.SecuritGlassType != null ? s.SecuritGlassType.Name : "",
                    GlassType = s.SecuritUnitType != null ? s.SecuritUnitType.Name : (isLinearStairs ? "متر طولي" : "متر مربع"),
                    SilkType = isLinearStairs ? (s.AccessoriesStairs != null ? s.AccessoriesStairs.Name : "سلالم") : "",
                    AsbisarType = "",
                    HasArch = false,
                    UnitCost = s.UnitCost ?? 0m
                };
            }).ToList();

            List<SecuritProductAssay> securitProducts = await _db.SecuritProductAssaies
                .Include(s => s.Product)
                .Include(s => s.ProductUnit).ThenInclude(u => u.Unit)
                .Where(s => s.SecuritAssayId == id && s.ClientId == clientId)
                .OrderBy(s => s.Code)
                .ToListAsync();

            // Products are numbered on from the highest securit item code, in the same way as the
            // handler report.
            int maxCode = units.Count > 0 ? units.Max(x => x.Code) : 0;
            int pidx = 0;
            foreach (var sp in securitProducts)
            {
                units.Add(new UPVCAssayItemReportModel
                {
                    Code = maxCode + (++pidx),
                    Width = 0f,
                    Height = 0f,
                    ActualWidth = 0f,
                    ActualHeight = 0f,
                    Amount = (int)sp.Count,
                    Notes = BuildReportNotes(sp.Notes, sp.PriceBreakdown),
                    UPVCUnit = sp.Product != null ? sp.Product.Name : "ملحق",
                    UPVCUnitColor = sp.ProductUnit?.Unit?.Name ?? "",
                    Glass = "",
                    GlassType = "ملحق / منتج",
                    SilkType = "",
                    AsbisarType = "",
                    HasArch = false,
                    UnitCost = sp.UnitCost
                });
            }

            var notes = units.Where(x => !string.IsNullOrWhiteSpace(x.Notes)).Select(x => x.Notes).ToList();
            string calculationDetails = notes.Count > 0 ? "تفاصيل الحساب من قائمة الأسعار:\n" + string.Join("\n", notes) : "";

            // Product rows, with zero width and height, are excluded. Rows with an empty SilkType
            // (not stairs) add area, so 200×150 with amount 2 gives 6. Stairs rows add width times
            // amount over 100, so width 300 with amount 1 gives 3.
            double meterTotal = units.Where(x => x.Width > 0 || x.Height > 0).Sum(s => string.IsNullOrWhiteSpace(s.SilkType)
                ? (s.ActualWidth * s.ActualHeight * s.Amount) / 10000
                : (s.ActualWidth * s.Amount) / 100);

            // Merged the same way as the handler notes: price-list notes first, then a blank line,
            // then the calculation details.
            string securitNotes = data.SecuritPriceList?.Notes ?? "";
            if (!string.IsNullOrWhiteSpace(calculationDetails))
            {
                securitNotes = string.IsNullOrWhiteSpace(securitNotes)
                    ? calculationDetails
                    : securitNotes + "\n\n" + calculationDetails;
            }

            return Export(
                units,
                new AssayReportHeader
                {
                    Code = data.Code,
                    CustomerName = data.Customer?.Name ?? "",
                    SellerName = data.Seller?.Name,
                    CustomerCode = data.Customer?.Code ?? 0,
                    CustomerPhone = data.Customer?.Mobile,
                    PriceListNotes = securitNotes,
                    TotalProductCost = data.TotalProductCost,
                    ProfitRatio = data.ProfitRatio,
                    TotalExpenses = data.TotalExpenses,
                    DefaultProfitRatio = moneyConfig.SecuritAssayProfitRatio,
                    ReleaseDate = data.ReleaseDate
                },
                meterTotal,
                clientId,
                clientUserId,
                reportFilePrefix: "SecuritAssayReport",
                documentTitle: "مقايسة سيكيوريت",
                meterTotalLabel: "إجمالي الأمتار (م² / م.ط)",
                meterMoneyLabel: "متوسط سعر المتر"
            );
        }
        /// <summary>
        /// Puts the trimmed price breakdown before the trimmed user notes, joined by " | ", and
        /// skips blank parts. ("fix", "A+B") gives "A+B | fix", and two blank inputs give "".
        /// </summary>
        static string BuildReportNotes(string? userNotes, string? priceBreakdown)
        {
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(priceBreakdown))
                parts.Add(priceBreakdown.Trim());
            if (!string.IsNullOrWhiteSpace(userNotes))
                parts.Add(userNotes.Trim());
            return parts.Count > 0 ? string.Join(" | ", parts) : "";
        }

        #region RS

        /// <summary>
        /// RS reports have no product rows; every row comes from RS assay items.
        /// </summary>
        public async Task<string?> ExportRSReport(int id, int clientId, string? clientUserId)
        {
            var data = await _db.RSAssaies
                .Include(s => s.Customer)
                .Include(s => s.Seller)
                .Include(s => s.RSPriceList)
                .FirstOrDefaultAsync(s => s.RSAssayId == id && s.ClientId == clientId);
            if (data == null) return null;

            MoneyConfig moneyConfig = await GetMoneyConfig(clientId);

            // ToListAsync runs before Select, so the string interpolation and null checks in the
            // mapping are evaluated in memory.
            List<UPVCAssayItemReportModel> units = (await _db.RSAssayItems
                .AsNoTracking()
                .Include(s => s.RSUnit)
                .Include(s => s.RSUnitType)
                .Include(s => s.RSMotorType)
                .Include(s => s.RSRemoteType)
                .Include(s => s.RSUploadType)
                .Where(s => s.RSAssayId == id && s.ClientId == clientId)
                .ToListAsync())
                .Select(s => new UPVCAssayItemReportModel
                {
                    Code = s.Code,
                    Width = s.Width,
                    Height = s.Height,
                    ActualWidth = s.Width,
                    ActualHeight = s.Height,
                    Amount = s.Amount,
                    Notes = BuildReportNotes(s.Notes, s.PriceBreakdown),
                    UPVCUnit = s.RSUnit != null ? s.RSUnit.Name : "",
                    UPVCUnitColor = s.RSUnitType != null ? $"{s.RSUnitType.Name} — وزن {s.RSUnit?.UnitWeight:N1} كجم/م²" : "",
                    Glass = s.RSMotorType != null ? $"موتور: {s.RSMotorType.Name} ({s.NewtonPower:N0} نيوتن)" : $"نيوتن: {s.NewtonPower:N0}",
                    GlassType = s.RSRemoteType != null ? $"ريموت: {s.RSRemoteType.Name}" : "",
                    SilkType = s.RSUploadType != null ? $"تشغيل: {s.RSUploadType.Name}" : "",
                    AsbisarType = "",
                    HasArch = false,
                    UnitCost = s.UnitCost
                })
                .ToList();

            // The null-forgiving operator rests on the preceding filter, which has already dropped
            // null and blank notes.
            List<string> calcNotes = units.Where(x => !string.IsNullOrWhiteSpace(x.Notes)).Select(x => x.Notes!).ToList();
            string calculationDetails = calcNotes.Count > 0 ? "تفاصيل الحساب من قائمة الأسعار:\n" + string.Join("\n", calcNotes) : "";

            // إجمالي المساحة بالمتر المربع (م²)
            double meterTotal = units.Sum(s => (s.ActualWidth * s.ActualHeight * s.Amount) / 10000);

            // Merged the same way as the handler and securit notes.
            string rsNotes = data.RSPriceList?.Notes ?? "";
            if (!string.IsNullOrWhiteSpace(calculationDetails))
            {
                rsNotes = string.IsNullOrWhiteSpace(rsNotes)
                    ? calculationDetails
                    : rsNotes + "\n\n" + calculationDetails;
            }

            return Export(
                units,
                new AssayReportHeader
                {
                    Code = data.Code,
                    CustomerName = data.Customer?.Name ?? "",
                    SellerName = data.Seller?.Name,
                    CustomerCode = data.Customer?.Code ?? 0,
                    CustomerPhone = data.Customer?.Mobile,
                    PriceListNotes = rsNotes,
                    TotalProductCost = data.TotalProductCost,
                    ProfitRatio = data.ProfitRatio,
                    TotalExpenses = data.TotalExpenses,
                    DefaultProfitRatio = moneyConfig.RSAssayProfitRatio,
                    ReleaseDate = data.ReleaseDate
                },
                meterTotal,
                clientId,
                clientUserId,
                reportFilePrefix: "RSAssayReport",
                documentTitle: "مقايسة شيش الحصيرة",
                meterTotalLabel: "إجمالي مساحة الشيش (م²)",
                meterMoneyLabel: "متوسط سعر المتر المربع");
        }
        #endregion

        #region UPVC

        /// <summary>
        /// Unlike the other three reports, this one passes the price-list notes through without
        /// appending calculation details, although each row still carries its own combined notes.
        /// </summary>
        public async Task<string?> ExportUPVCReport(int id, int clientId, string? clientUserId)
        {
            var data = await _db.UPVCAssaies
                .Include(s => s.Customer)
                .Include(s => s.Seller)
                .Include(s => s.UPVCPriceList)
                .FirstOrDefaultAsync(s => s.UPVCAssayId == id && s.ClientId == clientId);
            if (data == null) return null;

            MoneyConfig moneyConfig = await GetMoneyConfig(clientId);

            // Items are ordered by Code here, whereas handler and RS items keep the database
            // order.
            List<UPVCAssayItemReportModel> units = (await _db.UPVCAssayItems
                .AsNoTracking()
                .Include(s => s.UPVCUnit)
                .Include(s => s.UPVCUnitColor)
                .Include(s => s.UPVCGlassType)
                .Include(s => s.SilkType)
                .Include(s => s.AsbisarType)
                .Where(s => s.UPVCAssayId == id && s.ClientId == clientId)
                .OrderBy(s => s.Code)
                .ToListAsync())
                .Select(s => new UPVCAssayItemReportModel
                {
                    Code = s.Code,
                    Width = s.Width,
                    Height = s.Height,
                    ActualWidth = s.Width,
                    ActualHeight = s.Height,
                    Amount = s.Amount,
                    Notes = BuildReportNotes(s.Notes, s.PriceBreakdown),
                    UPVCUnit = s.UPVCUnit?.Name ?? "",
                    UPVCUnitImage = s.AzurePath ?? s.UPVCUnit?.AzurePath,
                    UPVCUnitColor = s.UPVCUnitColor?.Name ?? "",
                    Glass = s.UPVCGlassType?.Name ?? "",
                    GlassType = s.UPVCGlassType?.Name ?? "",
                    SilkType = s.SilkType?.Name ?? "",
                    AsbisarType = s.AsbisarType?.Name ?? "",
                    HasArch = s.HasArch,
                    UnitCost = s.UnitCost
                })
                .ToList();

            // Area total over every row, width times height times amount divided by 10000; 120×150
            // with amount 3 gives 5.4.
            double meterTotal = units.Sum(s => (s.ActualWidth * s.ActualHeight * s.Amount) / 10000);

            return Export(
                units,
                new AssayReportHeader
                {
                    Code = data.Code,
                    CustomerName = data.Customer?.Name ?? "",
                    SellerName = data.Seller?.Name,
                    CustomerCode = data.Customer?.Code ?? 0,
                    CustomerPhone = data.Customer?.Mobile,
                    PriceListNotes = data.UPVCPriceList?.Notes ?? "",
                    TotalProductCost = data.TotalProductCost,
                    ProfitRatio = data.ProfitRatio,
                    TotalExpenses = data.TotalExpenses,
                    DefaultProfitRatio = moneyConfig.UPVCAssayProfitRatio,
                    ReleaseDate = data.ReleaseDate
                },
                meterTotal,
                clientId,
                clientUserId,
                reportFilePrefix: "UPVCAssayReport",
                documentTitle: "مقايسة UPVC",
                meterTotalLabel: "إجمالي المساحة (م²)",
                meterMoneyLabel: "متوسط سعر المتر المربع");
        }
        #endregion

        /// <summary>
        /// Turns the header's cost figures into the printed totals and the amount in words, then
        /// delegates PDF creation. ShipmentPrice and CustomerAddress are never set by the four
        /// callers, so they stay at 0 and null here.
        /// </summary>
        private static string Export(
            List<UPVCAssayItemReportModel> list,
            AssayReportHeader header,
            double meterTotal,
            int clientId,
            string? clientUserId,
            string reportFilePrefix,
            string? documentTitle = null,
            string? meterTotalLabel = null,
            string? meterMoneyLabel = null)
        {
            // Commission at the client's default profit ratio, given as a percentage of product
            // cost.
            decimal mainCommission = header.DefaultProfitRatio * header.TotalProductCost / 100;
            // Reduction applied when the assay's own ratio is below the default. With cost 10000,
            // default 20 and ratio 15, mainCommission is 2000 and profit is 500. An equal or
            // higher ratio gives no reduction.
            decimal profit = (header.DefaultProfitRatio > header.ProfitRatio)
                ? (header.DefaultProfitRatio - header.ProfitRatio) * header.TotalProductCost / 100
                : decimal.Zero;
            // Subtotal with the reduced commission. In the example above, 1500 + 10000 + expenses.
            // It equals total whenever profit is zero.
            decimal wordSub = mainCommission - profit + header.TotalProductCost + header.TotalExpenses + header.ShipmentPrice;

            // Total always uses the full default commission, so it differs from wordSub only when
            // the assay ratio is below the default.
            var total = mainCommission + header.TotalProductCost + header.TotalExpenses + header.ShipmentPrice;
            // The amount written out in words is the subtotal, not the total, and it uses the
            // Egyptian pound currency info.
            var convert = new Core.Helper.ToWord(wordSub, new Core.Helper.CurrencyInfo(Core.Helper.CurrencyInfo.Currencies.EGP));

            return ReportPdfExporter.ExportUpvcAssay(
                new UpvcAssayReportHeader
                {
                    AssayCode = header.Code.ToString(),
                    CustomerName = header.CustomerName,
                    SellerName = header.SellerName ?? "",
                    CustomerAddress = header.CustomerAddress ?? "",
                    PriceListNotes = header.PriceListNotes ?? "",
                    CustomerCode = header.CustomerCode.ToString(),
                    CustomerPhone = header.CustomerPhone ?? "",
                    Total = total,
                    Subtotal = wordSub,
                    MoneyWord = convert.ConvertToArabic(),
                    MeterTotal = Math.Round(meterTotal, 2).ToString(CultureInfo.InvariantCulture),
                    MeterMoney = (meterTotal > 0) ? Math.Round((float)wordSub / meterTotal, 2).ToString(CultureInfo.InvariantCulture) : "0",
                    ReleaseDate = header.ReleaseDate.ToString("dd-MMMM-yyyy", new CultureInfo("ar-EG")),
                    DocumentTitle = documentTitle,
                    MeterTotalLabel = meterTotalLabel,
                    MeterMoneyLabel = meterMoneyLabel
                },
                list,
                clientId,
                clientUserId,
                reportFilePrefix);
        }

        /// <summary>
        /// Throws when the client has no configuration row of the Money type, or when its JSON
        /// deserializes to null. Each report method calls it only after it has found the assay.
        /// </summary>
        private async Task<MoneyConfig> GetMoneyConfig(int clientId)
        {
            var configContent = await _db.ClientConfigurations.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ClientConfigurationTypeId == (int)Core.Enum.Table.ClientConfigurationTypeEnum.Money)
                ?? throw new Exception("Error in Money Config");
            return Newtonsoft.Json.JsonConvert.DeserializeObject<MoneyConfig>(configContent.Json)
                ?? throw new Exception("Error in Money Config");
        }

        /// <summary>
        /// Carries the values each report method collects into Export. Being private and nested, it
        /// is filled only by the four methods above.
        /// </summary>
        private sealed class AssayReportHeader
        {
            public int Code { get; set; }
            public string CustomerName { get; set; } = "";
            public string? SellerName { get; set; }
            public string? CustomerAddress { get; set; }
            public string? PriceListNotes { get; set; }
            public int CustomerCode { get; set; }
            public string? CustomerPhone { get; set; }
            public decimal TotalProductCost { get; set; }
            public decimal ProfitRatio { get; set; }
            public decimal TotalExpenses { get; set; }
            public decimal ShipmentPrice { get; set; }
            /// <summary>
            /// Taken from the matching per-kind ratio in MoneyConfig and used as a percentage in
            /// Export.
            /// </summary>
            public int DefaultProfitRatio { get; set; }
            public DateTime ReleaseDate { get; set; }
        }

    }
}
