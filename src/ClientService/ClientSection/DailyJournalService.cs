/*
 * Builds paged daily-journal listings and totals for one client from two sources: customer money
 * transactions with their linked sales bills, and sales bills that have no payment records. Each
 * public method first passes the search model through PreQuery, which fills in or checks the
 * branch and locker lists for the user and stretches the dates to whole days. It then composes an
 * EF Core query from one of the two builders and runs a count with a page of rows, or counts and
 * sums. Any exception is logged under a route-style name, and the method returns null instead of
 * throwing.
 */
using ClientModel.ClientSection;
using ClientModel;
using Core.Helper;
using Model;
using AutoMapper;
using Core.Model;
using Mongo;
using MongoDB.Driver;
using Model.ClientSection;
using Model.StockTransactionSection.Sales;
using Microsoft.EntityFrameworkCore;

namespace ClientService.ClientSection
{
    /// <summary>
    /// The database context and the other dependencies go to BaseService, which supplies db, the
    /// user branch and locker lookups and LogError used below.
    /// </summary>
    public class DailyJournalService : BaseService, IDailyJournalService
    {

        public DailyJournalService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {

        }

        /// <summary>
        /// Mutates and returns the same model. All three public methods call it before building a
        /// query, because both query builders read its lists and dates.
        /// </summary>
        private async Task<DailyJournalSearchModel> PreQuery(DailyJournalSearchModel model, string clientUserId)
        {
            // A missing or empty branch list means all of the user's branches. A supplied list is
            // instead handed to the check call for this user.
            if (model.ClientBranchList == null || model.ClientBranchList.Count == 0)
                model.ClientBranchList = await GetClientUserBranches(clientUserId);
            else await CheckClientUserClientBranch(model.ClientBranchList, clientUserId);
            // Lockers follow the same rule as branches: none given means all of the user's
            // lockers, otherwise the given ones are checked.
            if (model.ClientLockerList == null || model.ClientLockerList.Count == 0)
                model.ClientLockerList = await GetClientUserLockers(clientUserId);
            else await CheckClientUserClientLocker(model.ClientLockerList, clientUserId);
            // With the times set to 0:0:0 and 23:59:59, the inclusive >= and <= date filters in
            // the queries cover each boundary day as a whole day rather than from a clock time.
            model.DateFrom = DateTimeHelper.ChangeTime(model.DateFrom, 0, 0, 0, 0);
            model.DateTo = DateTimeHelper.ChangeTime(model.DateTo, 23, 59, 59, 0);

            return model;
        }
        /// <summary>
        /// Each row is one money transaction. Every optional filter is skipped when its model value
        /// is null or empty, while the client id always applies.
        /// </summary>
        private IQueryable<DailyJournalSummeryViewModel> CustomerMoneyTransactionSummeryQuery(DailyJournalSearchModel model, int clientId)
        {
            // The locker condition keeps a transaction when either its visa or its cash locker is
            // in the list. A transaction with neither locker set is dropped whenever a list is
            // present. TotalValue sums Total minus Discount over linked bills released inside the
            // same date window. For example, bills of 100 with 10 off and 50 with 0 off give 140.
            // SalesBills lists those same bills.
            return db.CustomerMoneyTransactions
                .Include(s => s.Customer)
                .Include(s => s.CashLocker)
                .Include(s => s.VisaLocker)
                .Include(s => s.ClientBranch)
                .Include(s => s.SalesBillPayment)
                .ThenInclude(s => s.SalesBill)
                .Include(s => s.SalesBillPayment)
                .ThenInclude(s => s.SalesBill)
                .ThenInclude(s => s.ClientBranch)
                .Where(s => s.ClientId == clientId &&
                (model.CustomerId == null || s.CustomerId == model.CustomerId)
                && (string.IsNullOrEmpty(model.CustomerName) || s.Customer.Name.Contains(model.CustomerName))
                && (model.CustomerCode == null || s.Customer.Code == model.CustomerCode) &&
                (model.DateFrom == null || s.TransactionDate >= model.DateFrom) &&
                (model.DateTo == null || s.TransactionDate <= model.DateTo)
                &&
                (model.ClientBranchList == null ||
                model.ClientBranchList.Contains(s.ClientBranchId)
                )
                &&
                (model.ClientLockerList == null ||

                (s.VisaLockerId != null && model.ClientLockerList.Contains((int)s.VisaLockerId)) ||
                (s.CashLockerId != null && model.ClientLockerList.Contains((int)s.CashLockerId))


                )


                )
                .Select(s => new DailyJournalSummeryViewModel()
                {
                    Id = s.CustomerMoneyTransactionId,
                    CustomerName = s.Customer.Name,
                    Mobile = s.Customer.Mobile,
                    CustomerCode = s.Customer.Code,
                    CustomerId = s.CustomerId,
                    PayCash = s.PayCash,
                    PayVisa = s.PayVisa,
                    CashLocker = s.CashLocker == null ? null : s.CashLocker.Name,
                    VisaLocker = s.VisaLocker == null ? null : s.VisaLocker.Name,
                    ClientBranch = s.ClientBranch.Name,
                    Notes = s.Notes,
                    TransactionDate = s.TransactionDate,
                    TotalValue = s.SalesBillPayment.Where(
                       s => (model.DateFrom == null || s.SalesBill.ReleaseDate >= model.DateFrom) &&
               (model.DateTo == null || s.SalesBill.ReleaseDate <= model.DateTo)
                   )
                   .Sum(s => s.SalesBill.Total - s.SalesBill.Discount),
                    SalesBills = s.SalesBillPayment.Where(
                        s => (model.DateFrom == null || s.SalesBill.ReleaseDate >= model.DateFrom) &&
                        (model.DateTo == null || s.SalesBill.ReleaseDate <= model.DateTo)
                        ).Select(o=>new{
                            SalesBillCode=o.SalesBill.Code,
                            ReleaseDate = o.SalesBill.ReleaseDate,
                            SalesBillId = o.SalesBill.SalesBillId,
                            ActualCost = o.SalesBill.Total - o.SalesBill.Discount,
                            Total = o.SalesBill.Total ,
                            Discount = o.SalesBill.Discount ,
                            ClientBranchId = o.SalesBill.ClientBranchId,
                            ClientBranch = o.SalesBill.ClientBranch.Name,
                            Notes = o.SalesBill.Notes,
                            IsPaid = o.SalesBill.IsPaid
                        })
                });


        }
        /// <summary>
        /// Selects this client's sales bills with zero payment records, using the same customer,
        /// date and branch filters as the transaction query but on ReleaseDate. It has no locker
        /// filter. TotalValue is Total minus Discount per bill, so 200 with 20 off gives 180.
        /// SalesBills here is a single object, not a list.
        /// </summary>
        private IQueryable<DailyJournalSummeryViewModel> PostPaidBillsQuery(DailyJournalSearchModel model, int clientId)
        {
            return db.SalesBills
                .Include(s => s.Customer)
                .Include(s => s.ClientBranch)
                .Include(s=>s.SalesBillPayment)
                .Where(s => s.ClientId == clientId
                &&s.SalesBillPayment.Count==0
                &&
                (model.CustomerId == null || s.CustomerId == model.CustomerId)
                && (string.IsNullOrEmpty(model.CustomerName) || s.Customer.Name.Contains(model.CustomerName))
                && (model.CustomerCode == null || s.Customer.Code == model.CustomerCode) &&
                (model.DateFrom == null || s.ReleaseDate >= model.DateFrom) &&
                (model.DateTo == null || s.ReleaseDate <= model.DateTo)
                &&
                (model.ClientBranchList == null ||
                model.ClientBranchList.Contains(s.ClientBranchId)
                ))
                .Select(s => new DailyJournalSummeryViewModel()
                {
                    Id = s.SalesBillId,
                    CustomerName = s.Customer.Name,
                    Mobile = s.Customer.Mobile,
                    CustomerCode = s.Customer.Code,
                    CustomerId = s.CustomerId,
                    ClientBranch = s.ClientBranch.Name,
                    Notes = s.Notes,
                    TransactionDate = s.ReleaseDate,
                    TotalValue = s.Total - s.Discount,
                    SalesBills = new
                    {
                        SalesBillCode = s.Code,
                        Total = s.Total,
                        Discount = s.Discount
                    }
                 
                });
        }

        /// <summary>
        /// Total counts every match before paging. Rows are sorted newest first, and Id breaks ties
        /// so that Skip and Take give a stable order. Skip 20 with Take 10 returns matches 21 to
        /// 30.
        /// </summary>
        public async Task<SearchResponseViewModel> CustomerMoneyTransactionSummery(DailyJournalSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // This must run before the query is built, since the builder reads the filled
                // lists and adjusted dates from the returned model.
                model = await PreQuery(model, clientUserId);
                var query = CustomerMoneyTransactionSummeryQuery(model, clientId);
                return new SearchResponseViewModel()
                {
                    Total = await query.CountAsync(),
                    Data = await query.OrderByDescending(s => s.TransactionDate).ThenByDescending(s => s.Id).Skip(model.Skip).Take(model.Take).ToListAsync()
                };
            }
            catch (Exception ex)
            {
                // The model logged here is the one after PreQuery if that call succeeded. Callers
                // receive null on failure and must check for it.
                await LogError(ex, "DailyJournal/CustomerMoneyTransactionSummery", clientId, clientUserId, model);

                return null;
            }

        }
        /// <summary>
        /// Same paging and error handling as the transaction summary, applied to sales bills that
        /// have no payments.
        /// </summary>
        public async Task<SearchResponseViewModel> PostPaidBillsSummery(DailyJournalSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                model = await PreQuery(model, clientUserId);
                var query = PostPaidBillsQuery(model, clientId);
                return new SearchResponseViewModel()
                {
                    Total = await query.CountAsync(),
                    Data = await query.OrderByDescending(s => s.TransactionDate).ThenByDescending(s => s.Id).Skip(model.Skip).Take(model.Take).ToListAsync()
                };
            }
            catch (Exception ex)
            {
                await LogError(ex, "DailyJournal/PostPaidBillsSummery", clientId, clientUserId, model);

                return null;
            }

        }

        /// <summary>
        /// Unlike the paged methods, these totals cover every matching row, with no Skip or Take.
        /// Each count and sum is awaited in turn, one after another.
        /// </summary>
        public async Task<object> Statistics(DailyJournalSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                model = await PreQuery(model, clientUserId);

                // Both queries are built from the same prepared model, so the totals match the
                // filters used by the two paged listings.
                var _CustomerMoneyTransactionSummeryQuery = CustomerMoneyTransactionSummeryQuery(model, clientId);
                var _PostPaidBillsQuery = PostPaidBillsQuery(model, clientId);


                // TotalVisa and TotalCash add PayVisa and PayCash across all filtered
                // transactions. Transactions paid only one way still count toward Count.
                var CustomerMoneyTransactionSummery = new
                {
                    Count = await _CustomerMoneyTransactionSummeryQuery.CountAsync(),
                    TotalVisa = await _CustomerMoneyTransactionSummeryQuery.SumAsync(s => s.PayVisa),
                    TotalCash = await _CustomerMoneyTransactionSummeryQuery.SumAsync(s => s.PayCash)
                };

                // Total adds each unpaid bill's Total minus Discount, the same TotalValue shown
                // per row in PostPaidBillsSummery.
                var PostPaidBillsSummery = new
                {
                    Count = await _PostPaidBillsQuery.CountAsync(),
                    Total = await _PostPaidBillsQuery.SumAsync(s => s.TotalValue)
                };




                // The result is an anonymous object returned as object, so callers see the
                // property names only through serialization or reflection.
                return new
                {
                    CustomerMoneyTransactionSummery = CustomerMoneyTransactionSummery,
                    PostPaidBillsSummery = PostPaidBillsSummery
                };

            }
            catch (Exception ex)
            {
                // As in the other methods, the failure is logged with the route name and null
                // replaces both summaries.
                await LogError(ex, "DailyJournal/Statistics", clientId, clientUserId, model);

                return null;
            }

        }
    }
}
