/*
 * Keeps a MongoDB cache of supplier balance statistics per client, built from SQL supplier,
 * money-transaction and bank-check data. Calculate builds the documents, and the two Update
 * overloads replace the cached copies for one supplier or for a whole client. GetById reads the
 * cache and recalculates on a miss, Search pages through cached documents, and SupplierBalance
 * turns cached non-zero balances into a PDF report. Readers therefore see figures as of the last
 * Update. Each public method catches any exception, logs it through LogError and returns null.
 */
using AutoMapper;
using ClientModel;
using ClientModel.ClientSection;
using ClientModel.ClientUserSection;
using ClientModel.SupplierSection;
using ClientPdfReports;
using Core.Helper;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.ClientSection;
using Model.SupplierSection;
using MongoDB.Bson;
using MongoDB.Driver;
using Mongo;
using Mongo.Precalculated;
using System.Text.RegularExpressions;

namespace ClientService.SupplierSection.Helper;

public class SuppliersStatisticsHelper : BaseService, ISuppliersStatisticsHelper
{
    /// <summary>
    /// Shared by every method, and every query here scopes it by clientId, with supplierId added
    /// where one supplier is meant.
    /// </summary>
    private readonly IMongoCollection<SuppliersStatistics> suppliersStatistics;

    public SuppliersStatisticsHelper(SqlContext db,
         IMapper mapper,
         IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
    {

        suppliersStatistics = mongoClient.GetDatabase(mongoDBSettings.DatabaseName).GetCollection<SuppliersStatistics>("SuppliersStatistics");
    }

    public async Task<object> Update(int supplierId, int clientId, string clientUserId)
    {
        try
        {
            // Without this check, a supplier outside the client would make Calculate return an
            // empty list and result[0] would throw a less clear index error.
            if (await db.Suppliers.FirstOrDefaultAsync(s => s.SupplierId == supplierId && s.ClientId == clientId) == null)
            {
                throw new Exception("Supplier Not Found");
            }

            var result = await Calculate([supplierId], clientId);

            // Delete and insert are separate calls, so a failure between them leaves no cached
            // document until the next Update or a GetById miss rebuilds it.
            await suppliersStatistics.DeleteOneAsync(s => s.ClientId == clientId && s.SupplierId == supplierId);

            await suppliersStatistics.InsertOneAsync(result[0]);

            return ResultObject(result[0]);

        }
        catch (Exception ex)
        {
            await LogError(ex, GetType().Name + "/Update", clientId, clientUserId, supplierId);
            return null;
        }
    }
    public async Task<bool?> Update(int clientId, string clientUserId)
    {
        try
        {

            // Passing null makes Calculate include every supplier of the client.
            var result = await Calculate(null, clientId);

            await suppliersStatistics.DeleteManyAsync(s => s.ClientId == clientId);

            // The driver rejects an empty batch, so a client with no suppliers only gets its old
            // documents cleared.
            if (result.Count > 0)
            {
                await suppliersStatistics.InsertManyAsync(result);
            }

            // The nullable result lets callers tell success (true) from a logged failure (null).
            return true;

        }
        catch (Exception ex)
        {
            await LogError(ex, GetType().Name + "/Update", clientId, clientUserId);
            return null;
        }
    }

    public async Task<object> GetById(int supplierId, int clientId, string clientUserId)
    {
        try
        {

            var result = await GetById(supplierId, clientId);

            if (result == null)
            {
                // A cache miss recalculates and stores the supplier; if the supplier is not the
                // client's, that Update logs and returns null.
                return await Update(supplierId, clientId, clientUserId);
            }

            return ResultObject(result);

        }
        catch (Exception ex)
        {
            await LogError(ex, GetType().Name + "/Get", clientId, clientUserId, supplierId);
            return null;
        }
    }
    public async Task<SearchResponseViewModel> Search(SupplierSearchModel model, int clientId, string clientUserId)
    {
        try
        {
            var builder = Builders<SuppliersStatistics>.Filter;
            var filters = new List<FilterDefinition<SuppliersStatistics>>();


            if (!string.IsNullOrEmpty(model.SupplierName))
            {
                // Regex.Escape makes the input literal, so "a.b" matches only the text "a.b",
                // anywhere in the field and ignoring case.
                filters.Add(builder.Regex("supplierName", new BsonRegularExpression(new Regex(Regex.Escape(model.SupplierName), RegexOptions.IgnoreCase))));
            }
            if (model.Code != null)
            {
                filters.Add(builder.Eq("code", model.Code));
            }

            if (!string.IsNullOrEmpty(model.Mobile))
            {
                filters.Add(builder.Regex("mobile", new BsonRegularExpression(new Regex(Regex.Escape(model.Mobile), RegexOptions.IgnoreCase))));
            }

            if (!string.IsNullOrEmpty(model.Email))
            {
                filters.Add(builder.Regex("email", new BsonRegularExpression(new Regex(Regex.Escape(model.Email), RegexOptions.IgnoreCase))));
            }

            // Always added, so the And is never empty and results never cross clients.
            filters.Add(builder.Eq("clientId", clientId));


            var combinedFilter = builder.And(filters);


            SearchResponseViewModel response = new SearchResponseViewModel();
            // Counts with the same filter before paging, so Total is the full match count, not the
            // page size.
            response.Total = (int)await suppliersStatistics.CountDocumentsAsync(combinedFilter);
            // For example, Page 3 with RecordPerPage 20 skips 40 documents and returns at most 20.
            response.Data = await suppliersStatistics.Find(combinedFilter)
                .Skip((model.Page - 1) * model.RecordPerPage)
                .Limit(model.RecordPerPage)
                .ToListAsync();

            return response;

        }
        catch (Exception ex)
        {
            await LogError(ex, GetType().Name + "/Search", clientId, clientUserId, model);
            return null;
        }
    }
    public async Task<string> SupplierBalance(string ids, int clientId, string clientUserId)
    {
        try
        {
            var supplierIds = ConvertIdsStringToList(ids);
            var client = await db.Clients.FirstOrDefaultAsync(s => s.ClientId == clientId) ?? throw new Exception("Client Not Found");

            var builder = Builders<SuppliersStatistics>.Filter;
            // Suppliers whose balance is exactly zero are left out of the report.
            var filters = new List<FilterDefinition<SuppliersStatistics>>
            {
                builder.Eq("clientId", clientId),
                builder.Ne("balance", 0)
            };

            // A null or empty id list means all of the client's suppliers with a non-zero balance.
            if (supplierIds != null && supplierIds.Count > 0)
            {
                filters.Add(builder.In("supplierId", supplierIds));
            }

            var combinedFilter = builder.And(filters);

            // Descending order puts positive balances first and the most negative last.
            var supplierList = await suppliersStatistics.Find(combinedFilter)
                .SortByDescending(c => c.Balance)
                .ToListAsync();

            // The timestamp is UTC, formatted with Egyptian Arabic month names.
            string currentDateTime = DateTime.UtcNow.ToString("MMMM dd, yyyy H:mm:ss", new System.Globalization.CultureInfo("ar-EG"));
            // Balances 500, 200 and -300 give totalCredit 700 and totalDebit -300; the words below
            // use absolute values, so -300 is spelled as 300.
            float totalCredit = supplierList.Where(s => s.Balance > 0).Sum(s => s.Balance);
            float totalDebit = supplierList.Where(s => s.Balance < 0).Sum(s => s.Balance);

            var header = ReportPdfExporter.CreateSupplierBalanceHeader(
                clientName: client.Name,
                currentDateTime: currentDateTime,
                totalCredit: totalCredit,
                totalCreditByWords: new ToWord(Math.Abs((decimal)totalCredit), new CurrencyInfo(CurrencyInfo.Currencies.EGP)).ConvertToArabic(),
                totalDebit: totalDebit,
                totalDebitByWords: new ToWord(Math.Abs((decimal)totalDebit), new CurrencyInfo(CurrencyInfo.Currencies.EGP)).ConvertToArabic()
            );

            var supplierRows = ReportPdfExporter.MapSupplierRows(supplierList);


            // Returns whatever string the exporter produces for the header and rows.
            return ReportPdfExporter.ExportSupplierBalance(header, supplierRows, clientId, clientUserId, "SupplierBalanceReport");

        }
        catch (Exception ex)
        {
            await LogError(ex, "SupplierBalance/SupplierBalance", clientId, clientUserId);

            return null;
        }
    }
    /// <summary>
    /// Returns null when no cached document exists for the client and supplier pair.
    /// </summary>
    async Task<SuppliersStatistics> GetById(int supplierId, int clientId)
    {
        var combinedFilter = Builders<SuppliersStatistics>.Filter.And(
            Builders<SuppliersStatistics>.Filter.Eq("clientId", clientId),
            Builders<SuppliersStatistics>.Filter.Eq("supplierId", supplierId));

        return await suppliersStatistics.Find(combinedFilter).FirstOrDefaultAsync();
    }

    private async Task<List<SuppliersStatistics>> Calculate(List<int>? supplierIds, int clientId)
    {
        // Grouping on the supplier's own fields yields one row per supplier, and SelectMany sums
        // In and Out across all of its money transactions.
        var docs = await db.Suppliers
       .Where(s => s.ClientId == clientId && (supplierIds == null || supplierIds.Contains(s.SupplierId)))
       .Include(s => s.SupplierCompany)
       .Include(s => s.SupplierMoneyTransaction)
       .GroupBy(s => new
       {
           s.SupplierId,
           s.Name,
           s.Email,
           s.Mobile,
           s.SupplierCompanyId,
           CompanyName = s.SupplierCompany != null ? s.SupplierCompany.Name : null,
           s.Code,
           s.ClientId
       }).Select(grouped => new SuppliersStatistics
       {
           SupplierId = grouped.Key.SupplierId,
           Name = grouped.Key.Name,
           Email = grouped.Key.Email,
           Mobile = grouped.Key.Mobile,
           SupplierCompanyId = grouped.Key.SupplierCompanyId,
           CompanyName = grouped.Key.CompanyName,
           Code = grouped.Key.Code,
           ClientId = grouped.Key.ClientId,
           TotalIn = grouped.SelectMany(smt => smt.SupplierMoneyTransaction).Sum(s => s.In),
           TotalOut = grouped.SelectMany(smt => smt.SupplierMoneyTransaction).Sum(s => s.Out),
       })
       .ToListAsync();

        foreach (var item in docs)
        {
            // Bank checks are summed with a separate query for each supplier, filtered by both
            // supplier and client.
            item.TotalBankCheck = await db.SupplierBankChecks
                .Where(b => b.SupplierId == item.SupplierId && b.ClientId == clientId)
                .SumAsync(s => s.Value);

            // For example, TotalIn 1000, TotalOut 400 and checks 100 give a Balance of 500;
            // SupplierBalance counts positive values as credit.
            item.Balance = item.TotalIn - item.TotalOut - item.TotalBankCheck;

            // The wording comes from the absolute value, so only Balance keeps the sign.
            item.BalanceByWords = new ToWord(Math.Abs((decimal)item.Balance), new CurrencyInfo(CurrencyInfo.Currencies.EGP)).ConvertToArabic();
        }

        return docs;
    }
    /// <summary>
    /// Projects the fields returned to callers, leaving out TotalBankCheck and ClientId.
    /// </summary>
    static object ResultObject(SuppliersStatistics data)
    {
        return new
        {
            data.BalanceByWords,
            data.Balance,
            data.TotalOut,
            data.TotalIn,
            data.CompanyName,
            data.SupplierCompanyId,
            data.SupplierId,
            data.Name,
            data.Code,
            data.Mobile,
            data.Email,
        };
    }
}
