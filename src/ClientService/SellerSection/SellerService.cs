/*
 * Serves seller lookups and selling-commission reports for one client, using the database context
 * and the error logging and branch checks inherited from BaseBusinessService. Search and
 * SearchByTrem filter the client's sellers. The commission methods all build on
 * GenerateSellingCommissionQuery, which turns the date range into whole days and limits branches.
 * Its result is listed line by line, grouped per seller, or grouped and passed to
 * ReportPdfExporter.ExportSellingCommissionExcel. RecalculatingSalesCommission rewrites each
 * stored item commission through the seller helper. Public methods catch any exception, log it
 * with the method name and inputs, and return null or false instead of rethrowing.
 */
using AutoMapper;
using ClientModel.SellerSection;
using ClientPdfReports;
using ClientPdfReports.SellerSection;
using ClientService.SellerSection.Helper;
using Core.Helper;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Model.SellerSection;
using Model.StockTransactionSection.Sales;
using Mongo;
using MongoDB.Driver;

namespace ClientService.SellerSection;

public class SellerService : BaseBusinessService<Seller, SellerViewModel>, ISellerService
{
    /// <summary>
    /// Used only by RecalculatingSalesCommission, to look up a commission from a price type and a
    /// product unit.
    /// </summary>
    private ISellerHelper sellerHelper;
    public SellerService(
        Model.SqlContext db,
        IMapper mapper,
        IMongoDatabaseSettings mongoDBSettings,
        IMongoClient mongoClient,
        ISellerHelper sellerHelper
    ) : base(db, mapper, mongoDBSettings, mongoClient)
    {
        this.sellerHelper = sellerHelper;
    }

    /// <summary>
    /// Throws on every call, so seller lists come from Search or SearchByTrem, which always filter
    /// by client and limit how many rows they return.
    /// </summary>
    public override Task<List<SellerViewModel>> GetAll(int clientId, string clientUserId)
    {
        throw new Exception("you're not allowed to call this function");
    }

    public async Task<SearchResponseViewModel> Search(SellerSearchModel model, int clientId, string clientUserId)
    {
        try
        {
            // Each filter is skipped when its input is null or empty. Name and mobile pass both
            // sides through ReplaceAndLower before the substring test. Code and gender must match
            // exactly. Email uses a plain lower-case substring test and excludes sellers with no
            // email only when an email filter is given.
            var query = db.Sellers.Where(s =>
                s.ClientId == clientId
                && (string.IsNullOrEmpty(model.SellerName)
                        || Model.CustomDBFunction.ReplaceAndLower(s.Name).Contains(Model.CustomDBFunction.ReplaceAndLower(model.SellerName)))
                    && (string.IsNullOrEmpty(model.Mobile)
                        || Model.CustomDBFunction.ReplaceAndLower(s.Mobile).Contains(Model.CustomDBFunction.ReplaceAndLower(model.Mobile)))
                    && (model.Code == null
                        || s.Code == model.Code)
                    && (model.GenderId == null
                        || s.GenderId == model.GenderId)
                    && (string.IsNullOrEmpty(model.Email)
                        || (s.Email != null && s.Email.ToLower().Contains(model.Email.ToLower()))));

            // One untracked projection backs both the count and the page, so Total and Data always
            // describe the same filtered set.
            var data = query.Select(s => new
            {
                s.SellerId,
                s.Code,
                s.GenderId,
                s.Name,
                s.Mobile,
                s.Email,
                s.Notes,
            }).AsNoTracking();

            SearchResponseViewModel ret = new SearchResponseViewModel();
            // Total counts every match before paging. For example, 45 matches with Skip 20 and
            // Take 20 return rows 21 to 40 with Total 45.
            ret.Total = await data.CountAsync();
            ret.Data = await data
                .Skip(model.Skip)
                .Take(model.Take)
                .ToListAsync();

            return ret;
        }
        catch (Exception ex)
        {
            // On any failure the caller gets null rather than an exception.
            await LogError(ex, this.GetType().Name + "/Search", clientId, clientUserId, model);
            return null;
        }
    }

    public async Task<object> SearchByTrem(string term, string includeIds, int clientId, string clientUserId)
    {
        try
        {
            // includeIds is a comma-separated list, so "3,7" becomes [3, 7]. An empty or
            // non-numeric entry makes int.Parse throw, and the catch below turns that into a null
            // result.
            int[] ids = null;
            if (!string.IsNullOrEmpty(includeIds))
            {
                ids= includeIds.Split(',').Select(int.Parse).ToArray();
            }

            // The term matches the normalized name, the normalized mobile, or the code read as
            // text. Matches are ordered by name and capped at 20, and an empty term takes the
            // first 20 sellers.
            var data = db.Sellers.Where(s => s.ClientId == clientId
                    && (string.IsNullOrEmpty(term) || Model.CustomDBFunction.ReplaceAndLower(s.Name).Contains(Model.CustomDBFunction.ReplaceAndLower(term))
                        || Model.CustomDBFunction.ReplaceAndLower(s.Mobile).Contains(Model.CustomDBFunction.ReplaceAndLower(term))
                        || s.Code.ToString().Contains(term)))
                .AsNoTracking()
                .OrderBy(s => s.Name)
                .Take(20);
            // The listed ids are appended whether or not they match the term, and they don't count
            // toward the 20 cap. They are still limited to this client.
            if (ids != null)
            {
                var includedSellers = db.Sellers.AsNoTracking().Where(s =>s.ClientId == clientId && ids.Contains(s.SellerId));
                data = data.Concat(includedSellers);
            }
            
            // Distinct compares the projected fields, so a seller found both by the term and by id
            // appears once.
            var sellers = data.Select(s => new
                {
                    s.SellerId,
                    s.Code,
                    s.GenderId,
                    s.Name,
                    s.Mobile,
                    s.Email,
                    s.Notes,
                })
                .Distinct()
                .ToListAsync();
            
            return await sellers;
        }
        catch (Exception ex)
        {
            await LogError(ex, this.GetType().Name + "/SearchByTrem", clientId, clientUserId, term);
            return null;
        }
    }

    public async Task<SearchResponseViewModel> SellingCommissionLog(SellingCommissionSearchModel model, int clientId, string clientUserId)
    {
        try
        {
            // Branch and date rules are applied inside GenerateSellingCommissionQuery, which can
            // also change the model's branch list and dates.
            var query = await GenerateSellingCommissionQuery(model, clientId, clientUserId);

            var data = query.AsNoTracking()
                .Select(s => new
                {
                    s.SalesBill.SalesBillId,
                    SalesBillCode = s.SalesBill.Code,
                    s.SalesBill.ReleaseDate,
                    s.Product.BarCode,
                    s.Product.ProductId,
                    ProductName = s.Product.Name,
                    s.ItemPrice,
                    s.Count,
                    s.SellingCommission,
                    TotalCommission = s.Count * (float)s.SellingCommission,
                    SellerName = s.SalesBill.Seller.Name,
                    SellerCode = s.SalesBill.Seller.Code,
                    s.SalesBill.SellerId,
                });

            SearchResponseViewModel ret = new SearchResponseViewModel();
            // Same count-then-page pattern as Search: Total covers every matching bill item, and
            // Data holds only the requested page.
            ret.Total = await data.CountAsync();
            ret.Data = await data
                .Skip(model.Skip)
                .Take(model.Take)
                .ToListAsync();
                
            return ret;
        }
        catch (Exception ex)
        {
            await LogError(ex, this.GetType().Name + "/SellingCommissionLog", clientId, clientUserId, model);
            return null;
        }
    }

    public async Task<object> SellingCommissionTotal(SellingCommissionSearchModel model, int clientId, string clientUserId)
    {
        try
        {
            // The core method is shared with PrintSellingCommissionTotal, so the screen and the
            // export compute the same totals. Logging happens only in these public wrappers.
            return await SellingCommissionTotalCore(model, clientId, clientUserId);
        }
        catch (Exception ex)
        {
            await LogError(ex, this.GetType().Name + "/SellingCommissionTotal", clientId, clientUserId, model);
            return null;
        }
    }

    public async Task<string> PrintSellingCommissionTotal(SellingCommissionSearchModel model, int clientId, string clientUserId)
    {
        try
        {
            // The client's name heads the report. A missing client throws, and the catch turns
            // that into a null result.
            var client = await db.Clients.FirstOrDefaultAsync(s => s.ClientId == clientId);
            if (client == null)
            {
                throw new Exception("Client Not Found");
            }
            var totals = await SellingCommissionTotalCore(model, clientId, clientUserId);

            ClientPdfReports.SellerSection.SellingCommissionReportHeader myHeader = new ClientPdfReports.SellerSection.SellingCommissionReportHeader();
            // The timestamp is UTC, formatted with the ar-EG culture, so month names come out in
            // Arabic.
            var date = DateTime.UtcNow;
            var stringDate = date.ToString("MMMM dd, yyyy H:mm:ss", new System.Globalization.CultureInfo("ar-EG"));
            myHeader.ClientName = client.Name;
            myHeader.ReportDate = stringDate;
            // A null bound leaves its header field null instead of failing.
            myHeader.DateFrom = model.DateFrom?.ToString("MMMM dd, yyyy", new System.Globalization.CultureInfo("ar-EG"));
            myHeader.DateTo = model.DateTo?.ToString("MMMM dd, yyyy", new System.Globalization.CultureInfo("ar-EG"));

            List<ClientPdfReports.SellerSection.SellingCommissionRow> myData = new List<ClientPdfReports.SellerSection.SellingCommissionRow>();
            // SellingCommissionTotalCore returns a list of anonymous objects typed as object.
            // Dynamic binding reads their properties by name, so these names must match the ones
            // projected there.
            foreach (dynamic item in (System.Collections.IEnumerable)totals)
            {
                myData.Add(new ClientPdfReports.SellerSection.SellingCommissionRow()
                {
                    SellerCode = item.SellerCode,
                    SellerName = item.SellerName,
                    TotalSales = item.TotalSales,
                    TotalCommission = item.TotalCommission
                });
            }

            return ClientPdfReports.ReportPdfExporter.ExportSellingCommissionExcel(myHeader, myData, clientId, clientUserId, "PrintSellingCommissionTotal");
        }
        catch (Exception ex)
        {
            await LogError(ex, this.GetType().Name + "/PrintSellingCommissionTotal", clientId, clientUserId, model);
            return null;
        }
    }

    public async Task<bool> RecalculatingSalesCommission(DateTime? dateFrom, DateTime? dateTo, int clientId, string clientUserId)
    {
        try
        {
            // Widening to 00:00:00 and 23:59:59 makes both days inclusive. Unlike the commission
            // queries, where a null bound means no limit, this method requires both bounds.
            dateFrom = Core.Helper.DateTimeHelper.ChangeTime(dateFrom, 0, 0, 0, 0);
            dateTo = Core.Helper.DateTimeHelper.ChangeTime(dateTo, 23, 59, 59, 0);
            if (!dateFrom.HasValue || !dateTo.HasValue)
            {
                throw new Exception("Not Allow Date From Or Date To be NULL");
            }
            // The items are loaded with tracking so that SaveChangesAsync writes the changes back.
            // SalesBill is included because the helper needs its ProductPriceTypeId.
            var data = await db.SalesBillItems
                .Include(s => s.SalesBill)
                .Where(s => s.ClientId == clientId
                    && s.SalesBill.ReleaseDate >= dateFrom
                    && s.SalesBill.ReleaseDate <= dateTo)
                .ToListAsync();

            foreach (var item in data)
            {
                item.ModifiedId = clientUserId;
                item.ModifiedDate = DateTime.UtcNow;
                // One helper call is awaited per item, in sequence, so a wide date range means
                // many lookups.
                item.SellingCommission = await sellerHelper.GetSellingCommission(item.SalesBill.ProductPriceTypeId, item.ProductUnitId);
            }
            // All updates are saved in one call. If any lookup throws first, nothing is saved and
            // the method returns false.
            await db.SaveChangesAsync();
            return true;
        }
        catch (Exception ex)
        {
            // The logged dates are the widened values, not the caller's originals.
            await LogError(ex, this.GetType().Name + "/RecalculatingSalesCommission", clientId, clientUserId, new {dateFrom, dateTo});
            return false;
        }
    }


    /// <summary>
    /// Rows are grouped by seller id, name and code. TotalCommission sums Count times commission,
    /// as in SellingCommissionLog. TotalSales sums Count times (ItemPrice minus ItemDiscount), so 2
    /// items at 50 with a discount of 5 give 90.
    /// </summary>
    private async Task<object> SellingCommissionTotalCore(SellingCommissionSearchModel model, int clientId, string clientUserId)
    {
        var query = await GenerateSellingCommissionQuery(model, clientId, clientUserId);
        var data = query.AsNoTracking()
                .GroupBy(s => new
                {
                    s.SalesBill.SellerId,
                    SellerName = s.SalesBill.Seller.Name,
                    SellerCode = s.SalesBill.Seller.Code,
                })
                .Select(group => new
                {
                    group.Key.SellerId,
                    group.Key.SellerName,
                    group.Key.SellerCode,
                    TotalCommission = group.Sum(s => s.Count * ((float)s.SellingCommission)),
                    TotalSales = group.Sum(s => s.Count * (s.ItemPrice - s.ItemDiscount))
                });
        return await data.ToListAsync();
    }

    /// <summary>
    /// This mutates the caller's model. An empty or null branch list is replaced with the user's
    /// own branches, and a given list is passed to CheckClientUserClientBranch instead. The dates
    /// are widened to whole days the same way as in RecalculatingSalesCommission.
    /// </summary>
    private async Task<IQueryable<SalesBillItem>> GenerateSellingCommissionQuery(SellingCommissionSearchModel model, int clientId, string clientUserId)
    {
        if (model.ClientBranchList == null || model.ClientBranchList.Count == 0)
        {
            model.ClientBranchList = await GetClientUserBranches(clientUserId);
        }
        else
        {
            await CheckClientUserClientBranch(model.ClientBranchList, clientUserId);
        }

        model.DateFrom = Core.Helper.DateTimeHelper.ChangeTime(model.DateFrom, 0, 0, 0, 0);
        model.DateTo = Core.Helper.DateTimeHelper.ChangeTime(model.DateTo, 23, 59, 59, 0);
        // A null seller, date bound or price-type list drops that filter. The bill's seller and
        // price type and the product are included for the navigation properties read by the
        // callers.
        var query = db.SalesBillItems
            .Include(s => s.SalesBill)
            .ThenInclude(s => s.Seller)
            .Include(s => s.SalesBill)
            .ThenInclude(s => s.ProductPriceType)
            .Include(s => s.Product)
            .Where(s => s.ClientId == clientId
                    && (model.DateFrom == null || s.SalesBill.ReleaseDate >= model.DateFrom)
                    && (model.DateTo == null || s.SalesBill.ReleaseDate <= model.DateTo)
                    && (model.ClientBranchList == null || model.ClientBranchList.Contains(s.SalesBill.ClientBranchId))
                    && (model.SellerId == null || s.SalesBill.SellerId == model.SellerId)
                    && (model.ProductPriceTypeList == null || model.ProductPriceTypeList.Contains(s.SalesBill.ProductPriceTypeId))
                );

        // The query is returned without running it, so each caller's projection, grouping and
        // paging are added to it before it executes.
        return query;
    }

}
