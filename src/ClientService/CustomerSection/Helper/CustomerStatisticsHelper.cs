/*
 * Maintains one statistics document per customer in a MongoDB collection, built from the SQL
 * tables behind the EF context. Calculate sums a customer's money transactions, sales bills,
 * returns and bank checks into a balance. The Update overloads recompute and replace stored
 * documents for one customer or for every customer of a client. GetById(customerId, clientId,
 * clientUserId) reads a stored document and computes one when none exists, while Search and
 * CustomerBalance query only what is stored, so results lag behind SQL until Update runs. Methods
 * taking clientUserId catch exceptions, log them with the caller's ids and return null.
 */
using AutoMapper;
using ClientModel.CustomerSection;
using ClientPdfReports;
using Core.Helper;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.CustomerSection;
using Model.StockTransactionSection.Sales;
using MongoDB.Bson;
using Mongo;
using Mongo.Precalculated.Customer;
using MongoDB.Driver;
using System.Text.RegularExpressions;
using System.Globalization;

namespace ClientService.CustomerSection.Helper
{
    public class CustomerStatisticsHelper : BaseService, ICustomerStatisticsHelper
    {

        /// <summary>
        /// Handle to the "CustomerStatistics" collection. The string-based filters below use
        /// camelCase element names such as clientId and customer.customerId, so they only match if
        /// the documents are stored under those names.
        /// </summary>
        private readonly IMongoCollection<CustomerStatistics> customerStatistics;

        public CustomerStatisticsHelper(SqlContext db, IMapper mapper,
               IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
            // Resolved once per instance from the database named in the settings.
            customerStatistics = mongoClient.GetDatabase(mongoDBSettings.DatabaseName).GetCollection<CustomerStatistics>("CustomerStatistics");
        }

        /// <summary>
        /// Recomputes every customer of the client and replaces the whole set. All calculations
        /// finish before anything is deleted, so an exception in Calculate leaves the old documents
        /// in place. Delete and insert are separate calls, though. Returns true on success and null
        /// after a logged error, never false.
        /// </summary>
        public async Task<bool?> Update(int clientId, string clientUserId)
        {
            try
            {
                var customers = await db.Customers.Where(s => s.ClientId == clientId).ToListAsync();

                var customerStatisticsList = new List<CustomerStatistics>();
                foreach (var item in customers)
                {
                    // This local shadows the collection field inside the loop body only; the field
                    // is in scope again after the loop.
                    var customerStatistics = await Calculate(item.CustomerId, item.ClientId);
                    customerStatisticsList.Add(customerStatistics);
                }
                await customerStatistics.DeleteManyAsync(s => s.ClientId == clientId);
                await customerStatistics.InsertManyAsync(customerStatisticsList);

                return true;
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/Update", clientId, clientUserId, null);
                return null;
            }
        }

        /// <summary>
        /// Replaces one customer's document by deleting and then inserting it, and returns the
        /// ResultObject projection rather than the stored document.
        /// </summary>
        public async Task<object> Update(int customerId, int clientId, string clientUserId)
        {
            try
            {
                var result = await Calculate(customerId, clientId);

                await customerStatistics.DeleteOneAsync(s => s.ClientId == clientId && s.Customer.CustomerId == customerId);
                await customerStatistics.InsertOneAsync(result);
                return ResultObject(result);
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/Update", clientId, clientUserId, customerId);
                return null;
            }
        }

        /// <summary>
        /// Builds the statistics on first access: when no document is stored, the Update overload
        /// computes, stores and returns it. That call logs its own errors and returns null on
        /// failure.
        /// </summary>
        public async Task<object> GetById(int customerId, int clientId, string clientUserId)
        {
            try
            {
                var result = await GetById(customerId, clientId);
                if (result == null)
                    return await Update(customerId, clientId, clientUserId);

                return ResultObject(result);
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/Get", clientId, clientUserId, customerId);
                return null;
            }
        }

        /// <summary>
        /// Every filter is combined with And, and clientId is always added, so the list is never
        /// empty. Name, mobile and email match as escaped, case-insensitive substrings, so "05"
        /// matches any mobile containing 05. Gender and code must match exactly.
        /// </summary>
        public async Task<Core.Model.SearchResponseViewModel> Search(CustomerSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                var filterBuilder = Builders<CustomerStatistics>.Filter;
                var filters = new List<FilterDefinition<CustomerStatistics>>();

                if (!string.IsNullOrEmpty(model.CustomerName))
                {
                    filters.Add(filterBuilder.Regex("customer.name",
                         new BsonRegularExpression(new Regex(Regex.Escape(model.CustomerName), RegexOptions.IgnoreCase))));
                }
                if (model.GenderId != null)
                {
                    filters.Add(filterBuilder.Eq("customer.genderId", model.GenderId));
                }
                if (model.Code != null)
                {
                    filters.Add(filterBuilder.Eq("customer.code", model.Code));
                }

                if (!string.IsNullOrEmpty(model.Mobile))
                {
                    filters.Add(filterBuilder.Regex("customer.mobile",
                         new BsonRegularExpression(new Regex(Regex.Escape(model.Mobile), RegexOptions.IgnoreCase))));
                }

                if (!string.IsNullOrEmpty(model.Email))
                {
                    filters.Add(filterBuilder.Regex("customer.email",
                         new BsonRegularExpression(new Regex(Regex.Escape(model.Email), RegexOptions.IgnoreCase))));
                }

                filters.Add(filterBuilder.Eq("clientId", clientId)); // Ensure clientId is applied

                var combinedFilter = filterBuilder.And(filters);

                // Total is a separate count using the same filter, so it ignores paging. Page 3
                // with 20 records per page skips 40 documents and returns at most 20, ordered by
                // customer code with the highest first.
                var result = new Core.Model.SearchResponseViewModel()
                {
                    Total = (int)await customerStatistics.CountDocumentsAsync(combinedFilter),
                    Data = await customerStatistics.Find(combinedFilter)
                                   .SortByDescending(s => s.Customer.Code)
                                   .Skip((model.Page - 1) * model.RecordPerPage)
                                   .Limit(model.RecordPerPage)
                                   .ToListAsync()
                };

                return result;
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/Search", clientId, clientUserId, model);
                return null;
            }
        }
        /// <summary>
        /// Builds the balance report for customers whose stored balance is not zero. When ids
        /// converts to null or an empty list, every such customer of the client is included. An
        /// unknown client throws, which is logged, and the method returns null.
        /// </summary>
        public async Task<string> CustomerBalance(string ids, int clientId, string clientUserId)
        {
            try
            {
                var customerIds = ConvertIdsStringToList(ids);
                var client = await db.Clients.FirstOrDefaultAsync(s => s.ClientId == clientId) ?? throw new Exception("Client Not Found");
                var filterBuilder = Builders<CustomerStatistics>.Filter;
                var filters = new List<FilterDefinition<CustomerStatistics>>
                {
                    filterBuilder.Eq("clientId", clientId),
                    filterBuilder.Ne("balance", 0)
                };
                if (customerIds != null && customerIds.Any())
                {
                    filters.Add(filterBuilder.In("customer.customerId", customerIds));
                }
                var filter = filterBuilder.And(filters);
                // Ascending sort puts negative balances first and the largest positive balances
                // last.
                var customers = await customerStatistics.Find(filter).SortBy(c => c.Balance).ToListAsync();

                // The timestamp is in UTC, formatted with the ar-EG culture.
                var dateTime = DateTime.UtcNow.ToString("MMMM dd, yyyy H:mm:ss", new CultureInfo("ar-EG"));
                // Positive balances sum to totalDebit and negative ones to totalCredit, which
                // stays negative. The words are built from the absolute value. For balances 150,
                // -40 and -10: totalDebit is 150, totalCredit is -50, and the credit words
                // describe 50.
                var totalDebit = customers.Where(s => s.Balance > 0).Sum(s => s.Balance);
                var totalDebitInWords = new ToWord(Math.Abs((decimal)totalDebit), new CurrencyInfo(CurrencyInfo.Currencies.SaudiArabia)).ConvertToArabic();
                var totalCredit = customers.Where(s => s.Balance < 0).Sum(s => s.Balance);
                var totalCreditInWords = new ToWord(Math.Abs((decimal)totalCredit), new CurrencyInfo(CurrencyInfo.Currencies.SaudiArabia)).ConvertToArabic();
                return ReportPdfExporter.ExportCustomerBalance(ReportPdfExporter.CreateCustomerBalanceHeader(client.Name,
                    dateTime, totalDebit, totalDebitInWords, totalCredit, totalCreditInWords), ReportPdfExporter.MapCustomerRows(customers), clientId, clientUserId, "CustomerBalanceReport");
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/CustomerBalance", clientId, clientUserId, null);
                return null;
            }
        }

        /// <summary>
        /// Plain lookup by client and customer. It returns null when nothing is stored, never
        /// computes, and lets exceptions propagate to the caller.
        /// </summary>
        public async Task<CustomerStatistics> GetById(int customerId, int clientId)
        {
            var filter = Builders<CustomerStatistics>.Filter.And(Builders<CustomerStatistics>.Filter.Eq("clientId", clientId),
                                                             Builders<CustomerStatistics>.Filter.Eq("customer.customerId", customerId));
            var result = await customerStatistics.Find(filter).FirstOrDefaultAsync();
            return result;
        }

        /// <summary>
        /// Shapes the response with camelCase member names. ClientId is not among the returned
        /// fields.
        /// </summary>
        private static object ResultObject(CustomerStatistics data)
        {
            return new
            {
                totalPayCash = data.TotalPayCash,
                totalPayVisa = data.TotalPayVisa,
                salesBillCount = data.SalesBillCount,
                salesBillTotal = data.SalesBillTotal,
                totalReturned = data.TotalReturned,
                totalBankCheck = data.TotalBankCheck,
                customer = data.Customer,
                balance = data.Balance,
                balanceByWords = data.BalanceByWords,
                previousDebt = data.PreviousDebt
            };
        }
        /// <summary>
        /// Throws when the customer does not exist for this client. Each total below is a separate
        /// SQL aggregate query, and each query is scoped to both the customer and the client.
        /// </summary>
        private async Task<CustomerStatistics> Calculate(int customerId, int clientId)
        {
            var customer = await db.Customers.FirstOrDefaultAsync(s => s.CustomerId == customerId && s.ClientId == clientId)
                                                                ?? throw new Exception("Customer Not Found");
            var query = db.CustomerMoneyTransactions.Where(s => s.CustomerId == customerId && s.ClientId == clientId);
            var queryBills = db.SalesBills.Where(s => s.CustomerId == customerId && s.ClientId == clientId);
            // Returns are linked to the customer only through their sales bill's CustomerId, while
            // the client check uses the return's own ClientId.
            var queryRefund = db.ReturnedSalesBills.Include(s => s.SalesBill).Where(s => s.SalesBill.CustomerId == customerId && s.ClientId == clientId);
            var queryCheck = db.CustomerBankChecks.Where(s => s.CustomerId == customerId && s.ClientId == clientId);

            var customerStatistics = new CustomerStatistics
            {
                PreviousDebt = customer.PreviousDebt,
                TotalPayCash = await query.SumAsync(s => s.PayCash),
                TotalPayVisa = await query.SumAsync(s => s.PayVisa),
                SalesBillCount = await queryBills.CountAsync(),
                SalesBillTotal = await queryBills.SumAsync(s => s.Total - s.Discount),
                TotalReturned = await queryRefund.SumAsync(s => s.Total),
                TotalBankCheck = await queryCheck.SumAsync(s => s.Value),
                ClientId = clientId,
                Customer = new CustomerMongo()
                {
                    CustomerId = customerId,
                    Name = customer.Name,
                    Code = customer.Code,
                    Mobile = customer.Mobile,
                    Email = customer.Email,
                    GenderId = customer.GenderId
                }
            };

            // Previous debt and net sales count against the customer, and payments, returns and
            // checks count in their favour. For example, PreviousDebt 100, SalesBillTotal 500,
            // Visa 200, Cash 250, Returned 50 and checks 0 give -100 - 500 + 200 + 250 + 50 + 0 =
            // -100.
            customerStatistics.Balance = -customerStatistics.PreviousDebt
                                        - customerStatistics.SalesBillTotal
                                        + customerStatistics.TotalPayVisa
                                        + customerStatistics.TotalPayCash
                                        + customerStatistics.TotalReturned
                                        + customerStatistics.TotalBankCheck;

            // The words come from the absolute value, so a balance of -100 and one of 100 produce
            // the same text. Only Balance keeps the sign.
            customerStatistics.BalanceByWords = new ToWord((decimal)Math.Abs(customerStatistics.Balance), new CurrencyInfo(CurrencyInfo.Currencies.SaudiArabia)).ConvertToArabic();
            return customerStatistics;
        }
    }
}
