/*
 * Records, removes and reports a client's money movements (cash in and out per branch and locker)
 * through Entity Framework, and exports a per-locker summary as a PDF. The two write paths are
 * direct inserts that save at once, and view-model inserts and edits that first check the user's
 * branch and locker before handing off to the base service. Every read goes through
 * GenerateSummeryQuery, which fills in or checks the user's branch and locker lists and widens the
 * date range to whole days. Search adds related data and a flat projection on top of it, while the
 * summary methods group the same filtered rows by day, month, year, type or locker and add up In
 * and Out.
 */
using AutoMapper;
using ClientModel.ClientSection;
using ClientPdfReports;
using ClientPdfReports.ClientSection;
using Core.Enum.Table;
using Core.Helper;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.ClientSection;
using Model.CustomerSection;
using Model.ExpenseSection;
using Model.SupplierSection;
using Mongo;
using MongoDB.Driver;

namespace ClientService.ClientSection
{
    /// <summary>
    /// Business service for ClientMoneyTransaction rows; the db context, mapper, the access checks,
    /// NextCode and LogError it uses all come from BaseBusinessService.
    /// </summary>
    public class ClientMoneyTransactionService : BaseBusinessService<ClientMoneyTransaction, ClientMoneyTransactionViewModel>, IClientMoneyTransactionService
    {
        #region Constructors

        /// <summary>
        /// Only forwards its dependencies to the base service, which holds the db context used by
        /// every method here.
        /// </summary>
        public ClientMoneyTransactionService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Creates and saves one transaction directly from amounts, with no view-model mapping and
        /// no branch or locker access check, and returns the saved entity.
        /// </summary>
        public async Task<ClientMoneyTransaction> Insert(float In, float Out, DateTime transactionDate, int clientLockerId, int clientBranchId, ClientMoneyTransactionTypeEnum type, int clientId, string clientUserId)
        {
            // At most one side may be positive: In=100, Out=0 passes, while In=100, Out=5 throws;
            // both zero passes too, and negative values are not checked here.
            if (In > 0 && Out > 0) throw new Exception("In financial movements, [In] and [Out] cannot be greater than zero");

            ClientMoneyTransaction clientMoneyTransaction = new ClientMoneyTransaction()
            {
                TransactionTypeId = type,
                Code = await NextCode<ClientMoneyTransaction>(clientId),
                ClientId = clientId,
                In = In,
                Out = Out,
                CreatedDate = DateTime.UtcNow,
                CreatedId = clientUserId,
                TransactionDate = transactionDate,
                ClientBranchId = clientBranchId,
                ClientLockerId = clientLockerId
            };

            await db.ClientMoneyTransactions.AddAsync(clientMoneyTransaction);
            // Saves at once, so the caller gets back an entity that already holds its database
            // key.
            await db.SaveChangesAsync();

            return clientMoneyTransaction;
        }

        /// <summary>
        /// Deletes a transaction only when client, id and type all match, so a caller cannot remove
        /// a row of another type by id alone; returns the SaveChanges count, or 0 when nothing
        /// matched.
        /// </summary>
        public async Task<int> Remove(int clientId, int clientMoneyTransactionId, ClientMoneyTransactionTypeEnum type)
        {
            ClientMoneyTransaction? clientMoneyTransaction = await db.ClientMoneyTransactions.FirstOrDefaultAsync(a => a.ClientId == clientId && a.ClientMoneyTransactionId == clientMoneyTransactionId && a.TransactionTypeId == type);
            if (clientMoneyTransaction != null)
            {
                db.ClientMoneyTransactions.Remove(clientMoneyTransaction);

                return await db.SaveChangesAsync();
            }

            return 0;
        }

        /// <summary>
        /// Checks the model's branch and then its locker against the user before the base insert
        /// runs, so mapping and saving happen only after both checks have been called.
        /// </summary>
        public override async Task<ClientMoneyTransactionViewModel> Insert(ClientMoneyTransactionViewModel model, int clientId, string clientUserId)
        {
            await CheckClientUserClientBranch(model.ClientBranchId, clientUserId);
            await CheckClientUserClientLocker(model.ClientLockerId, clientUserId);

            return await base.Insert(model, clientId, clientUserId);
        }

        /// <summary>
        /// Runs the same branch and locker checks as Insert before the base edit, so an edit cannot
        /// move a transaction to a branch or locker without those checks running first.
        /// </summary>
        public override async Task<ClientMoneyTransactionViewModel> Edit(ClientMoneyTransactionViewModel model, int clientId, string clientUserId)
        {
            await CheckClientUserClientBranch(model.ClientBranchId, clientUserId);
            await CheckClientUserClientLocker(model.ClientLockerId, clientUserId);

            return await base.Edit(model, clientId, clientUserId);
        }

        /// <summary>
        /// Deletes only a Transfer transaction that has no RelatedClientMoneyTransactionId; a
        /// missing id, another type or a related row all give false, as does any exception, which
        /// is logged first.
        /// </summary>
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            try
            {
                ClientMoneyTransaction? old = await db.ClientMoneyTransactions.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ClientMoneyTransactionId == id && s.RelatedClientMoneyTransactionId == null && s.TransactionTypeId == ClientMoneyTransactionTypeEnum.Transfer);
                if (old == null)
                {
                    return false;
                }

                db.ClientMoneyTransactions.Remove(old);
                await db.SaveChangesAsync();

                return true;
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/Delete", clientId, clientUserId, id);
                return false;
            }
        }

        /// <summary>
        /// Builds the filtered query shared by Search, Statistics and every summary, and changes
        /// the model in place: its branch list, locker list and dates afterwards hold the values
        /// actually used.
        /// </summary>
        private async Task<IQueryable<ClientMoneyTransaction>?> GenerateSummeryQuery(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId)
        {
            // An empty or missing branch list means all branches the user can access; a given list
            // is checked against the user instead.
            if (model.ClientBranchList == null || model.ClientBranchList.Count == 0)
            {
                model.ClientBranchList = await GetClientUserBranches(clientUserId);
            }
            else
            {
                await CheckClientUserClientBranch(model.ClientBranchList, clientUserId);
            }

            // Lockers follow the same rule as branches: none given means all of the user's
            // lockers, otherwise the given list is checked.
            if (model.ClientLockerList == null || model.ClientLockerList.Count == 0)
            {
                model.ClientLockerList = await GetClientUserLockers(clientUserId);
            }
            else
            {
                await CheckClientUserClientLocker(model.ClientLockerList, clientUserId);
            }

            // DateFrom goes to the start of its day and DateTo to 23:59:59, so DateTo = 5 March
            // still takes a row at 15:30 on 5 March, which the bare date would leave out.
            model.DateFrom = model.DateFrom.ChangeTime(0, 0, 0, 0);
            model.DateTo = model.DateTo.ChangeTime(23, 59, 59, 0);

            // Each filter applies only when its value is set: Notes matches as a substring, and
            // the type and date bounds apply only when not null; branch and locker lists are never
            // null after the steps above.
            IQueryable<ClientMoneyTransaction>? transactions = db.ClientMoneyTransactions.Where(s => s.ClientId == clientId && (model.ClientBranchList == null || model.ClientBranchList.Contains(s.ClientBranchId)) && (model.ClientLockerList == null || model.ClientLockerList.Contains(s.ClientLockerId)) && (string.IsNullOrEmpty(model.Notes) || s.Notes != null && s.Notes.Contains(model.Notes)) && (model.TransactionTypeId == null || s.TransactionTypeId == (ClientMoneyTransactionTypeEnum?)model.TransactionTypeId) && (model.DateFrom == null || s.TransactionDate >= model.DateFrom) && (model.DateTo == null || s.TransactionDate <= model.DateTo)).OrderByDescending(s => s.TransactionDate);

            return transactions;
        }

        /// <summary>
        /// Adds the related branch, locker, linked transaction, supplier, customer, expense and
        /// bank-check data to the summary query and projects each row into a flat anonymous object
        /// for the client.
        /// </summary>
        private async Task<IQueryable<object>> GenerateQuery(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId)
        {
            IQueryable<ClientMoneyTransaction> transactions = (await GenerateSummeryQuery(model, clientId, clientUserId))!.Include(s => s.ClientBranch).Include(s => s.ClientLocker).Include(s => s.RelatedClientMoneyTransaction).ThenInclude(s => s.CollectionCustomerBankCheck).Include(s => s.SupplierMoneyTransaction).ThenInclude(s => s.Supplier).ThenInclude(s => s.SupplierCompany).Include(s => s.CashCustomerMoneyTransaction).ThenInclude(s => s.Customer).Include(s => s.VisaCustomerMoneyTransaction).ThenInclude(s => s.Customer).Include(s => s.Expense).Include(s => s.CollectionCustomerBankCheck).Include(s => s.CustomerBankCheck).ThenInclude(s => s.Customer).Include(s => s.CustomerBankCheck).ThenInclude(s => s.Supplier);

            // Ordering by Code descending after the TransactionDate ordering in
            // GenerateSummeryQuery makes Code the main sort key; AsNoTracking suits this read-only
            // result.
            IQueryable<object> query = transactions.AsNoTracking().OrderByDescending(s => s.Code).Select(s => new
            {
                s.ClientMoneyTransactionId,
                s.TransactionTypeId,
                s.In,
                s.Out,
                s.Notes,
                s.Code,
                s.TransactionDate,
                ClientBranchName = s.ClientBranch.Name,
                ClientLockerName = s.ClientLocker.Name,
                s.ClientBranchId,
                s.ClientLockerId,
                s.RelatedClientMoneyTransactionId,
                VisaCustomerMoneyTransaction = s.VisaCustomerMoneyTransaction == null ? null : new
                {
                    Notes = s.VisaCustomerMoneyTransaction.Notes,
                    CustomerName = s.VisaCustomerMoneyTransaction.Customer.Name,
                    CustomerId = s.VisaCustomerMoneyTransaction.Customer.CustomerId,
                },
                CashCustomerMoneyTransaction = s.CashCustomerMoneyTransaction == null ? null : new
                {
                    Notes = s.CashCustomerMoneyTransaction.Notes,
                    CustomerName = s.CashCustomerMoneyTransaction.Customer.Name,
                    CustomerId = s.CashCustomerMoneyTransaction.Customer.CustomerId,
                },
                SupplierMoneyTransaction = s.SupplierMoneyTransaction == null ? null : new
                {
                    Notes = s.SupplierMoneyTransaction.Notes,
                    SupplierName = s.SupplierMoneyTransaction.Supplier.Name,
                    s.SupplierMoneyTransaction.SupplierId,
                    SupplierCompany = s.SupplierMoneyTransaction.Supplier.SupplierCompany == null ? null : s.SupplierMoneyTransaction.Supplier.SupplierCompany.Name,
                },
                Expense = s.Expense == null ? null : new
                {
                    Title = s.Expense.Title
                },
                CustomerBankCheck = s.CustomerBankCheck == null ? null : new
                {
                    CustomerName = s.CustomerBankCheck.Customer.Name,
                    s.CustomerBankCheck.BankCheckNo,
                    s.CustomerBankCheck.ReleaseDate,
                    s.CustomerBankCheck.DueDate,
                    s.CustomerBankCheck.SupplierId,
                    s.CustomerBankCheck.SupplierMoneyTransactionId,
                    SupplierName = s.CustomerBankCheck.Supplier == null ? null : s.CustomerBankCheck.Supplier.Name,
                },
                RelatedClientMoneyTransaction = s.RelatedClientMoneyTransaction == null ? null : new
                {
                    s.RelatedClientMoneyTransaction.ClientMoneyTransactionId,
                    s.RelatedClientMoneyTransaction.ClientLockerId,
                    s.RelatedClientMoneyTransaction.In,
                    s.RelatedClientMoneyTransaction.Out,
                    CollectionCustomerBankCheck = s.RelatedClientMoneyTransaction.CollectionCustomerBankCheck == null ? null : new
                    {
                        s.RelatedClientMoneyTransaction.CollectionCustomerBankCheck.BankCheckNo,
                        s.RelatedClientMoneyTransaction.CollectionCustomerBankCheck.CustomerBankCheckId
                    },
                },
                CollectionCustomerBankCheck = s.CollectionCustomerBankCheck == null ? null : new
                {
                    s.CollectionCustomerBankCheck.BankCheckNo,
                    s.CollectionCustomerBankCheck.CustomerBankCheckId
                }
            });

            return query;
        }

        /// <summary>
        /// Gives one page of the projected transactions plus the full matching count, or null after
        /// logging when anything throws, including a failed branch or locker check.
        /// </summary>
        public async Task<SearchResponseViewModel?> Search(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                IQueryable<object> transactions = await GenerateQuery(model, clientId, clientUserId);

                return new SearchResponseViewModel()
                {
                    Total = transactions.Count(),
                    Data = transactions.Skip(model.Skip).Take(model.Take).ToList()
                };
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/Search", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Returns the filtered In and Out totals next to TotalIn and TotalOut, which ignore dates,
        /// type and notes and add up every transaction in all of the user's branches and lockers.
        /// </summary>
        public async Task<object?> Statistics(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                List<int> clientBranchList = await GetClientUserBranches(clientUserId);
                List<int> clientLockerList = await GetClientUserLockers(clientUserId);
                IQueryable<ClientMoneyTransaction>? transactions = await GenerateSummeryQuery(model, clientId, clientUserId);
                // The overall totals use the user's full branch and locker lists, fetched before
                // GenerateSummeryQuery, so a branch picked in the model limits In and Out but not
                // TotalIn and TotalOut.
                IQueryable<ClientMoneyTransaction>? totalQuery = db.ClientMoneyTransactions.Where(s => s.ClientId == clientId && clientBranchList.Contains(s.ClientBranchId) && clientLockerList.Contains(s.ClientLockerId));
                if (transactions == null)
                {
                    return null;
                }

                // Four separate SUM queries run one after another, two on the filtered query and
                // two on the overall one.
                float In = await transactions.SumAsync(y => y.In);
                float Out = await transactions.SumAsync(y => y.Out);
                float TotalIn = await totalQuery.SumAsync(s => s.In);
                float TotalOut = await totalQuery.SumAsync(s => s.Out);

                return new { In, Out, TotalIn, TotalOut };
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/Statistics", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Groups the filtered rows by calendar day and adds up In and Out for each day.
        /// </summary>
        public async Task<SearchResponseViewModel?> SummeryByDay(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                IQueryable<ClientMoneyTransaction>? transactions = await GenerateSummeryQuery(model, clientId, clientUserId);

                // Grouping and sums run in the database, but sorting happens in memory after
                // AsEnumerable; with 40 days, Skip=10 and Take=10 gives days 11 to 20, newest
                // first, and Total is 40.
                var query = transactions.GroupBy(m => new { m.TransactionDate.Day, m.TransactionDate.Year, m.TransactionDate.Month }).Select(group => new
                {
                    group.Key.Day,
                    group.Key.Year,
                    group.Key.Month,
                    In = group.Sum(transaction => transaction.In),
                    Out = group.Sum(transaction => transaction.Out)
                }).AsEnumerable().OrderByDescending(item => item.Year).ThenByDescending(item => item.Month).ThenByDescending(item => item.Day).ToList();

                return new SearchResponseViewModel()
                {
                    Total = query.Count(),
                    Data = query.Skip(model.Skip).Take(model.Take).ToList()
                };
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/SummeryByDay", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Same as SummeryByDay with year and month as the key, so the rows of all days in a month
        /// add up into one row sorted newest month first.
        /// </summary>
        public async Task<SearchResponseViewModel?> SummeryByMonth(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                IQueryable<ClientMoneyTransaction>? transactions = await GenerateSummeryQuery(model, clientId, clientUserId);

                // Paging is done in memory on the full list of months, so Total is the number of
                // months in range, not the number of transactions.
                var query = transactions.GroupBy(m => new { m.TransactionDate.Year, m.TransactionDate.Month }).Select(group => new
                {
                    group.Key.Year,
                    group.Key.Month,
                    In = group.Sum(transaction => transaction.In),
                    Out = group.Sum(transaction => transaction.Out)
                }).AsEnumerable().OrderByDescending(item => item.Year).ThenByDescending(item => item.Month).ToList();

                return new SearchResponseViewModel()
                {
                    Total = query.Count(),
                    Data = query.Skip(model.Skip).Take(model.Take).ToList()
                };
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/SummeryByMonth", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Groups by year only; with the date filter covering two years, the result has at most two
        /// rows, the later year first.
        /// </summary>
        public async Task<SearchResponseViewModel?> SummeryByYear(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                IQueryable<ClientMoneyTransaction>? transactions = await GenerateSummeryQuery(model, clientId, clientUserId);

                var query = transactions.GroupBy(m => new { m.TransactionDate.Year }).Select(group => new
                {
                    group.Key.Year,
                    In = group.Sum(transaction => transaction.In),
                    Out = group.Sum(transaction => transaction.Out)
                }).AsEnumerable().OrderByDescending(item => item.Year).ToList();

                return new SearchResponseViewModel()
                {
                    Total = query.Count(),
                    Data = query.Skip(model.Skip).Take(model.Take).ToList()
                };
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/SummeryByYear", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Groups by transaction type with no explicit order, and unlike the date summaries, count
        /// and paging run as database queries on the grouped query.
        /// </summary>
        public async Task<SearchResponseViewModel?> SummeryByType(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                IQueryable<ClientMoneyTransaction>? transactions = await GenerateSummeryQuery(model, clientId, clientUserId);

                var query = transactions.GroupBy(m => new { m.TransactionTypeId }).Select(group => new
                {
                    group.Key.TransactionTypeId,
                    In = group.Sum(transaction => transaction.In),
                    Out = group.Sum(transaction => transaction.Out)
                });

                return new SearchResponseViewModel()
                {
                    Total = query.Count(),
                    Data = query.Skip(model.Skip).Take(model.Take).ToList()
                };
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/SummeryByType", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Gives one row per locker with its code, name and In and Out totals; it returns every
        /// group and ignores Skip and Take, so Total equals the number of lockers that have
        /// matching rows.
        /// </summary>
        public async Task<SearchResponseViewModel?> SummeryByLocker(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                IQueryable<ClientMoneyTransaction>? transactions = await GenerateSummeryQuery(model, clientId, clientUserId);

                // The locker's code and name are in the group key beside its id, so they can be
                // returned without a second lookup.
                var query = transactions.Include(s => s.ClientLocker).GroupBy(m => new { m.ClientLockerId, m.ClientLocker.Code, ClientLocker = m.ClientLocker.Name }).Select(group => new
                {
                    group.Key.ClientLockerId,
                    group.Key.Code,
                    In = group.Sum(transaction => transaction.In),
                    Out = group.Sum(transaction => transaction.Out),
                    group.Key.ClientLocker
                });

                return new SearchResponseViewModel()
                {
                    Total = await query.CountAsync(),
                    Data = await query.ToListAsync()
                };
            }
            catch (Exception e)
            {
                await LogError(e, GetType().Name + "/SummeryByLocker", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Builds the same per-locker grouping as SummeryByLocker and gives it to the PDF exporter,
        /// returning the exporter's string result, or null after logging any failure.
        /// </summary>
        public async Task<string?> ExportSummeryByLocker(ClientMoneyTransactionSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // A client id with no matching client throws, which the catch below logs before
                // returning null.
                Client client = await db.Clients.FirstOrDefaultAsync(s => s.ClientId == clientId) ?? throw new Exception("Client Not Found");

                var query = await GenerateSummeryQuery(model, clientId, clientUserId);
                // The grouped query is started without await and awaited when the report rows are
                // built below.
                var grouped = query.Include(s => s.ClientLocker).GroupBy(m => new { m.ClientLockerId, m.ClientLocker.Code, ClientLocker = m.ClientLocker.Name }).Select(group => new
                {
                    group.Key.ClientLockerId,
                    group.Key.Code,
                    In = group.Sum(transaction => transaction.In),
                    Out = group.Sum(transaction => transaction.Out),
                    group.Key.ClientLocker
                }).ToListAsync();

                // Maps each group to a LockerSummaryRow; the locker id is dropped because the row
                // has no field for it.
                var reportDataRows = (await grouped).Select(r => new LockerSummaryRow
                {
                    Code = r.Code,
                    ClientLocker = r.ClientLocker,
                    In = r.In,
                    Out = r.Out
                }).ToList();

                // The report time is UTC and formatted with the ar-EG culture, so month names and
                // digits follow that culture.
                var reportDate = DateTime.UtcNow;
                var header = new LockerSummaryReportHeader
                {
                    ClientName = client.Name,
                    ReportDate = reportDate.ToString("MMMM dd, yyyy H:mm:ss", new System.Globalization.CultureInfo("ar-EG"))
                };

                // The last argument names the report template or output for the exporter; header,
                // rows, client and user are passed through unchanged.
                return ReportPdfExporter.ExportClientMoneyTransactionSummary(
                    header,
                    reportDataRows,
                    clientId,
                    clientUserId,
                    "ClientMoneyTransactionSummeryByLockerReport");
            }
            catch (Exception e)
            {
                // Failures here are logged under the SummeryByLocker name, the same as the plain
                // summary method.
                await LogError(e, GetType().Name + "/SummeryByLocker", clientId, clientUserId, model);
                return null;
            }
        }

        #endregion Public Methods
    }
}
