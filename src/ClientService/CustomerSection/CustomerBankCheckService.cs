/*
 * Records customer bank checks for a client and keeps each one in step with the client
 * money-transaction ledger. Recording a check posts a money-in entry to its locker. After that the
 * check can be passed to a supplier, which books a supplier money-out entry and marks the check.
 * It can instead be collected, which books a linked out/in pair moving its value from the check's
 * locker to another locker. Each write runs in one transaction on the shared context, and
 * statistics and the customer log are refreshed after commit. A PDF report lists open checks by
 * due month.
 */
using AutoMapper;
using ClientModel.CustomerSection;
using ClientModel.SupplierSection;
using ClientPdfReports;
using ClientPdfReports.CustomerSection;
using ClientService.ClientSection;
using ClientService.CustomerSection.Helper;
using ClientService.SupplierSection;
using ClientService.SupplierSection.Helper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Model;
using Model.ClientSection;
using Model.CustomerSection;
using Model.SupplierSection;
using MongoDB.Driver;
using System.Globalization;
using System.Linq.Expressions;
using Core.Helper;
using Core.Model;
using Mongo;
using Mongo.Precalculated.Customer;

namespace ClientService.CustomerSection
{
    /// <summary>
    /// Overrides the base CRUD methods so that every change to a check also changes its ledger
    /// entry. GetById, LogError, Set4C and the branch and locker permission checks are inherited
    /// from the base service.
    /// </summary>
    public class CustomerBankCheckService : BaseBusinessService<CustomerBankCheck, CustomerBankCheckViewModel>, ICustomerBankCheckService
    {
        /// <summary>
        /// Creates and removes the CustomerBankCheckIn ledger entries that mirror a check's value
        /// in its locker.
        /// </summary>
        private readonly IClientMoneyTransactionService clientMoneyTransactionService;
        /// <summary>
        /// Used only by the supplier transfer and its cancellation, through InsertCore and
        /// DeleteCore.
        /// </summary>
        private readonly ISupplierMoneyTransactionService supplierMoneyTransactionService;
        /// <summary>
        /// The three helpers below are called only after a commit, so they work on data that has
        /// already been saved.
        /// </summary>
        private readonly ICustomerStatisticsHelper customerStatisticsHelper;
        private readonly ISuppliersStatisticsHelper suppliersStatisticsHelper;
        private readonly ICustomerTransactionLogHelper customerTransactionLogHelper;


        /// <summary>
        /// The first four arguments go to the base service; the rest are kept for ledger,
        /// statistics and log work.
        /// </summary>
        public CustomerBankCheckService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient, IClientMoneyTransactionService clientMoneyTransactionSer, ISupplierMoneyTransactionService supplierMoneyTransactionSer, ICustomerStatisticsHelper customerStatisticsHelper, ISuppliersStatisticsHelper statisticsHelper, ICustomerTransactionLogHelper customerTransactionLogHelper) : base(db, mapper, mongoDBSettings, mongoClient)
        {
            clientMoneyTransactionService = clientMoneyTransactionSer;
            supplierMoneyTransactionService = supplierMoneyTransactionSer;
            this.customerStatisticsHelper = customerStatisticsHelper;
            suppliersStatisticsHelper = statisticsHelper;
            this.customerTransactionLogHelper = customerTransactionLogHelper;
        }


        /// <summary>
        /// Always throws. Lists of checks must come through Search, which filters by the user's
        /// branches and returns one page at a time.
        /// </summary>
        public override Task<List<CustomerBankCheckViewModel>> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }

        /// <summary>
        /// Filters the client's checks by the optional criteria and returns a total count plus one
        /// page of flattened rows. On any failure the error is logged and null is returned.
        /// </summary>
        public async Task<SearchResponseViewModel> Search(CustomerBankCheckSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // Widens the range to whole days: a From time of 14:30 becomes 00:00:00 and a To
                // time becomes 23:59:59 of the same day, so both end days are fully included.
                model.ReleaseDateFrom = DateTimeHelper.ChangeTime(model.ReleaseDateFrom, 0, 0, 0);
                model.ReleaseDateTo = DateTimeHelper.ChangeTime(model.ReleaseDateTo, 23, 59, 59);
                // With no branch list, the search is limited to every branch the user holds; a
                // given list is checked against the user's branches instead.
                if (model.ClientBranchList == null || model.ClientBranchList.Count == 0)
                {
                    model.ClientBranchList = await GetClientUserBranches(clientUserId);
                }
                else
                {
                    await CheckClientUserClientBranch(model.ClientBranchList, clientUserId);
                }
                // Each null or empty criterion is skipped; set criteria must all match, with check
                // number and notes matched by substring. The projection keeps only the listed
                // fields. Bank and supplier are optional on a check and are null-guarded. The
                // collection locker shown is the locker of the related entry of the collection
                // pair, which is where the value was moved.
                var data = db.CustomerBankChecks
                    .Include(s => s.Customer)
                    .Include(s => s.ClientBank)
                    .Include(s => s.ClientLocker)
                    .Include(s => s.Supplier)
                    .Include(s => s.CollectionClientMoneyTransaction).ThenInclude(s => s.RelatedClientMoneyTransaction).ThenInclude(s => s.ClientLocker)
                    .Where(s => s.ClientId == clientId &&
                                (model.CustomerId == null || s.CustomerId == model.CustomerId) &&
                                (model.ClientBankId == null || s.ClientBankId == model.ClientBankId) &&
                                (string.IsNullOrEmpty(model.BankCheckNo) || s.BankCheckNo.Contains(model.BankCheckNo)) &&
                                (model.ClientBranchList == null || model.ClientBranchList.Contains(s.ClientBranchId)) &&
                                (string.IsNullOrEmpty(model.Notes) || (!string.IsNullOrEmpty(s.Notes) && s.Notes.Contains(model.Notes))) &&
                                (model.ReleaseDateFrom == null || s.ReleaseDate >= model.ReleaseDateFrom) &&
                                (model.ReleaseDateTo == null || s.ReleaseDate <= model.ReleaseDateTo))
                    .AsNoTracking()
                    .Select(s => new
                    {
                        s.CustomerBankCheckId,
                        s.Code,
                        s.CustomerId,
                        s.ClientBankId,
                        s.BankCheckNo,
                        s.Value,
                        s.ReleaseDate,
                        s.DueDate,
                        s.Notes,
                        s.ClientLockerId,
                        s.TransferDate,
                        s.SupplierId,
                        s.SupplierMoneyTransactionId,
                        s.ClientMoneyTransactionId,
                        s.CollectionClientMoneyTransactionId,
                        s.ClientBranchId,
                        ClientBank = s.ClientBank == null ? null : new { s.ClientBank.Name, s.ClientBank.Code },
                        Customer = new { s.Customer.Name, s.Customer.Code, s.Customer.Mobile },
                        ClientLocker = new { s.ClientLocker.Name },
                        Supplier = s.Supplier == null ? null : new { s.Supplier.Name, s.Supplier.Code, s.Supplier.Mobile, s.Supplier.Position },
                        CollectionClientMoneyTransaction = s.CollectionClientMoneyTransaction == null ? null : new
                        {
                            ClientLocker = s.CollectionClientMoneyTransaction.RelatedClientMoneyTransaction == null ? null : new { s.CollectionClientMoneyTransaction.RelatedClientMoneyTransaction.ClientLocker.Name },
                        },
                    });
                // The total is counted over the whole filtered set before paging. Skip 20 with
                // Take 10 returns rows 21–30 in descending Code order, while Total still counts
                // every match.
                var rs = new SearchResponseViewModel();
                rs.Total = await data.CountAsync();
                rs.Data = await data.OrderByDescending(s => s.Code).Skip(model.Skip).Take(model.Take).ToListAsync();

                return rs;
            }
            catch (Exception ex)
            {
                // The request model is logged with the error. Callers must treat a null result as
                // a failure.
                await LogError(ex, GetType().Name + "/Search", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Writes the ledger entry and the check in one transaction. The entry is created first so
        /// its id can be stored on the check before the base insert saves it.
        /// </summary>
        public override async Task<CustomerBankCheckViewModel> Insert(CustomerBankCheckViewModel model, int clientId, string clientUserId)
        {
            using IDbContextTransaction transaction = db.Database.BeginTransaction();
            try
            {
                // Permission checks run before any write, so a rejected branch or locker leaves
                // nothing to roll back.
                await CheckClientUserClientBranch(model.ClientBranchId, clientUserId);

                await CheckClientUserClientLocker(model.ClientLockerId, clientUserId);

                // A check adds its full value as money in (Out 0) to the chosen locker on the
                // release date. For example, a 5000 check gives In 5000, Out 0.
                var clientMoneyTransaction = await clientMoneyTransactionService.Insert(model.Value,
                    Out: 0,
                    model.ReleaseDate, model.ClientLockerId, model.ClientBranchId,
                    Core.Enum.Table.ClientMoneyTransactionTypeEnum.CustomerBankCheckIn, clientId, clientUserId);
                model.ClientMoneyTransactionId = clientMoneyTransaction.ClientMoneyTransactionId;

                var result = await base.Insert(model, clientId, clientUserId);
                // A missing result or an id of null or 0 is turned into an exception, so the
                // ledger entry made above is rolled back with it.
                if (result == null || result.CustomerBankCheckId == null || result.CustomerBankCheckId == 0)
                {
                    throw new Exception("Error in Base Insert of Customer Bank Check");
                }

                // The transaction is committed and released before the statistics and log calls,
                // so those calls run outside it.
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                await customerStatisticsHelper.Update(model.CustomerId, clientId, clientUserId);
                await customerTransactionLogHelper.LogCustomerBankCheck(result.CustomerBankCheckId!.Value, clientId, clientUserId);
                return result;
            }
            catch (Exception ex)
            {
                // Rolls back only while the transaction is still open. If the failure comes from
                // the statistics or log calls after commit, the saved check stays in place, but
                // the method still returns null.
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Insert", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Edits are refused, returning null before any transaction opens, when the id is missing,
        /// the check is not found, or the check has been transferred to a supplier.
        /// </summary>
        public override async Task<CustomerBankCheckViewModel> Edit(CustomerBankCheckViewModel model, int clientId, string clientUserId)
        {
            if (!model.CustomerBankCheckId.HasValue)
            {
                return null;
            }
            // The stored row is read to test its supplier fields and later to supply the id for
            // the log.
            var data = await GetById(model.CustomerBankCheckId.Value, clientId);
            if (data == null || data.SupplierMoneyTransactionId != null || data.SupplierId != null)
            {
                return null;
            }
            using IDbContextTransaction transaction = db.Database.BeginTransaction();
            try
            {
                await CheckClientUserClientBranch(model.ClientBranchId, clientUserId);

                await CheckClientUserClientLocker(model.ClientLockerId, clientUserId);

                // Looks up the ledger entry named by the model, limited to this client and to the
                // CustomerBankCheckIn type. A found entry is overwritten to match the new value,
                // date, branch and locker.
                var clientMoneyTransactioninDb = await db.ClientMoneyTransactions.FirstOrDefaultAsync(a => a.ClientId == clientId && a.ClientMoneyTransactionId == model.ClientMoneyTransactionId && a.TransactionTypeId == Core.Enum.Table.ClientMoneyTransactionTypeEnum.CustomerBankCheckIn);
                if (clientMoneyTransactioninDb != null)
                {
                    clientMoneyTransactioninDb.TransactionDate = model.ReleaseDate;
                    clientMoneyTransactioninDb.In = model.Value;
                    clientMoneyTransactioninDb.Out = 0;
                    clientMoneyTransactioninDb.ClientBranchId = model.ClientBranchId;
                    clientMoneyTransactioninDb.ClientLockerId = model.ClientLockerId;
                    clientMoneyTransactioninDb.ModifiedId = clientUserId;
                    clientMoneyTransactioninDb.ModifiedDate = DateTime.UtcNow;
                    await db.SaveChangesAsync();
                }
                else
                {
                    // When no matching entry exists, a fresh money-in entry is created and the
                    // model is pointed at it before the base edit saves the check.
                    var clientMoneyTransaction = await clientMoneyTransactionService.Insert(model.Value,
                                        Out: 0,
                                        model.ReleaseDate, model.ClientLockerId, model.ClientBranchId,
                                        Core.Enum.Table.ClientMoneyTransactionTypeEnum.CustomerBankCheckIn, clientId, clientUserId);
                    model.ClientMoneyTransactionId = clientMoneyTransaction.ClientMoneyTransactionId;
                }

                // A null base result becomes an exception, so the ledger change above is rolled
                // back too.
                var result = await base.Edit(model, clientId, clientUserId) ?? throw new Exception("Erro in BaseEdit Customer Bank Check");

                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                // Statistics are refreshed for the customer on the edited model.
                await customerStatisticsHelper.Update(model.CustomerId, clientId, clientUserId);
                // The log uses the id of the stored row that was read before the edit.
                await customerTransactionLogHelper.LogCustomerBankCheck(data.CustomerBankCheckId, clientId, clientUserId);
                return result;
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Edit", clientId, clientUserId, model);
                return null;
            }

        }

        /// <summary>
        /// Deletes the check and its money-in ledger entry in one transaction. It returns false
        /// when the check is not found or an error occurs.
        /// </summary>
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            using IDbContextTransaction transaction = db.Database.BeginTransaction();
            try
            {
                // A missing check returns false. The using declaration then disposes the
                // uncommitted transaction.
                var data = await GetById(id, clientId);
                if (data == null)
                {
                    return false;
                }

                // The ledger entry is removed only when the base delete reports success, and only
                // the entry of the CustomerBankCheckIn type is targeted.
                if (await base.Delete(id, clientId, clientUserId))
                {
                    await clientMoneyTransactionService.Remove(clientId, data.ClientMoneyTransactionId, Core.Enum.Table.ClientMoneyTransactionTypeEnum.CustomerBankCheckIn);
                }
                // Flushes any changes still tracked on the shared context before the commit.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                await customerStatisticsHelper.Update(data.CustomerId, clientId, clientUserId);
                // Removes the customer log record of type CustomerBankCheck for this check once
                // the delete is committed.
                await customerTransactionLogHelper.Delete(data.CustomerBankCheckId, CustomerTransactionLogTypeEnum.CustomerBankCheck, clientId, clientUserId);
                return true;
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Delete", clientId, clientUserId, id);
                return false;
            }

        }

        /// <summary>
        /// Hands a check to a supplier as payment. It returns null if the supplier or the check is
        /// not found for this client, null on any failure, and true on success, so it never returns
        /// false.
        /// </summary>
        public async Task<bool?> TransferBankCheckToSupplier(TransferMoneyToSupplierViewModel model, int clientId, string clientUserId)
        {
            var supplier = await db.Suppliers.FirstOrDefaultAsync(s => s.ClientId == clientId && s.SupplierId == model.SupplierId);
            var customerBank = await db.CustomerBankChecks.FirstOrDefaultAsync(s => s.ClientId == clientId && s.CustomerBankCheckId == model.CustomerBankCheckId);

            if (supplier == null || customerBank == null)
            {
                return null;
            }
            using IDbContextTransaction transaction = db.Database.BeginTransaction();
            try
            {
                // The supplier entry pays out the check's full value from the check's own locker
                // on the transfer date; the branch comes from the request.
                SupplierMoneyTransactionViewModel transactionvm = new()
                {
                    SupplierId = model.SupplierId,
                    Out = customerBank.Value,
                    TransactionDate = model.TransferDate,
                    ClientBranchId = model.ClientBranchId,
                    ClientLockerId = customerBank.ClientLockerId,
                };

                // A null result is turned into an exception so the transaction rolls back.
                var smt = await supplierMoneyTransactionService.InsertCore(transactionvm, clientId, clientUserId);
                if (smt == null)
                {
                    throw new Exception("Insert Supplier Money Transaction Faild");
                }
                // These three fields mark the check as transferred. Edit then refuses the check,
                // and the collection report leaves it out.
                customerBank.SupplierId = model.SupplierId;
                customerBank.SupplierMoneyTransactionId = smt.SupplierMoneyTransactionId;
                customerBank.TransferDate = model.TransferDate;
                await db.SaveChangesAsync();

                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                // Only the supplier's statistics are refreshed; the customer side is not changed
                // by a transfer.
                await suppliersStatisticsHelper.Update(model.SupplierId, clientId, clientUserId);
                return true;
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/TransferMoneyToSupplier", clientId, clientUserId, model);
                return null;
            }
        }


        /// <summary>
        /// Undoes a transfer. It needs both the supplier and the supplier entry to be set on the
        /// check, and otherwise returns null.
        /// </summary>
        public async Task<bool?> CancelTransferBankCheckToSupplier(int customerBankCheckId, int clientId, string clientUserId)
        {
            var customerBank = await db.CustomerBankChecks.FirstOrDefaultAsync(s => s.ClientId == clientId && s.CustomerBankCheckId == customerBankCheckId);

            if (customerBank == null || customerBank.SupplierId == null || customerBank.SupplierMoneyTransactionId == null)
            {
                return null;
            }
            using IDbContextTransaction transaction = db.Database.BeginTransaction();
            try
            {
                // The supplier id is captured before it is cleared below, because the statistics
                // update after commit still needs it.
                var supplierId = customerBank.SupplierId.Value;
                // If the supplier entry cannot be deleted, the exception rolls back the
                // transaction and the check keeps its transfer marks.
                if (await supplierMoneyTransactionService.DeleteCore(customerBank.SupplierMoneyTransactionId.Value, clientId, clientUserId) == false)
                {
                    throw new Exception("Can't Delete Supplier Money Transaction");
                }
                customerBank.SupplierId = null;
                customerBank.SupplierMoneyTransactionId = null;
                customerBank.TransferDate = null;
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                await suppliersStatisticsHelper.Update(supplierId, clientId, clientUserId);
                return true;
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/CancellTransferMoneyToSupplier", clientId, clientUserId, customerBankCheckId);
                return null;
            }
        }

        /// <summary>
        /// Collects a check by moving its value between lockers through two linked ledger entries.
        /// For example, a 5000 check in locker A collected into locker B gives an entry with Out
        /// 5000 in A and an entry with In 5000 in B.
        /// </summary>
        public async Task<bool?> CustomerBankCheckCollection(CustomerBankCheckCollectionViewModel model, int clientId, string clientUserId)
        {
            var customerBank = await db.CustomerBankChecks
                .Include(s => s.ClientMoneyTransaction)
                .FirstOrDefaultAsync(s => s.ClientId == clientId && s.CustomerBankCheckId == model.CustomerBankCheckId);
            if (customerBank == null)
            {
                return null;
            }
            using IDbContextTransaction transaction = db.Database.BeginTransaction();
            try
            {
                // The "minus" entry takes the value out of the locker the check was recorded in.
                ClientMoneyTransaction clientMoneyTransactionMinus = new()
                {
                    ClientBranchId = model.ClientBranchId,
                    Out = customerBank.Value,
                    In = 0,
                    TransactionDate = model.TransferDate,
                    ClientLockerId = customerBank.ClientLockerId,
                    TransactionTypeId = Core.Enum.Table.ClientMoneyTransactionTypeEnum.CustomerBankCheckMinusCollection
                };
                // Each entry is passed through Set4C with the client and user, then saved on its
                // own so that its generated id exists before the two entries are linked.
                clientMoneyTransactionMinus = await Set4C(clientMoneyTransactionMinus, clientId, clientUserId);
                await db.ClientMoneyTransactions.AddAsync(clientMoneyTransactionMinus);
                await db.SaveChangesAsync();

                // The "convert" entry puts the same value into the locker chosen in the request.
                ClientMoneyTransaction clientMoneyTransactionConvert = new()
                {
                    ClientBranchId = model.ClientBranchId,
                    Out = 0,
                    In = customerBank.Value,
                    TransactionDate = model.TransferDate,
                    ClientLockerId = model.ClientLockerId,
                    TransactionTypeId = Core.Enum.Table.ClientMoneyTransactionTypeEnum.CustomerBankCheckMinusCollection
                };
                clientMoneyTransactionConvert = await Set4C(clientMoneyTransactionConvert, clientId, clientUserId);
                await db.ClientMoneyTransactions.AddAsync(clientMoneyTransactionConvert);
                await db.SaveChangesAsync();

                // The check points at the minus entry, and a non-null pointer marks the check as
                // collected. Search reaches the target locker through this entry's related entry.
                customerBank.CollectionClientMoneyTransactionId = clientMoneyTransactionMinus.ClientMoneyTransactionId;
                customerBank.TransferDate = model.TransferDate;

                // The two entries reference each other, so either one can find its partner;
                // cancelling depends on this.
                clientMoneyTransactionMinus.RelatedClientMoneyTransactionId = clientMoneyTransactionConvert.ClientMoneyTransactionId;
                clientMoneyTransactionConvert.RelatedClientMoneyTransactionId = clientMoneyTransactionMinus.ClientMoneyTransactionId;

                // Saves the links and the check's new fields; all three saves are committed
                // together.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/CustomerBankCheckCollection", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Undoes a collection. It returns null when the check is not found or has not been
        /// collected.
        /// </summary>
        public async Task<bool?> CancelCustomerBankCheckCollection(int customerBankCheckId, int clientId, string clientUserId)
        {
            var customerBank = await db.CustomerBankChecks.FirstOrDefaultAsync(s => s.ClientId == clientId && s.CustomerBankCheckId == customerBankCheckId);
            if (customerBank == null || customerBank.CollectionClientMoneyTransactionId == null)
            {
                return null;
            }
            using IDbContextTransaction transaction = db.Database.BeginTransaction();
            try
            {
                // The minus entry is found through the check, and the convert entry through the
                // minus entry's link. If either is missing, an exception rolls everything back.
                var minus = await db.ClientMoneyTransactions.FirstOrDefaultAsync(s => s.ClientMoneyTransactionId == customerBank.CollectionClientMoneyTransactionId) ?? throw new Exception("Data Not Found");
                var convert = await db.ClientMoneyTransactions.FirstOrDefaultAsync(s => s.ClientMoneyTransactionId == minus.RelatedClientMoneyTransactionId) ?? throw new Exception("Data Not Found");

                // The check's pointer and both cross-links are cleared and saved first, so nothing
                // still refers to the two entries when they are removed in the next save.
                customerBank.CollectionClientMoneyTransactionId = null;
                customerBank.TransferDate = null;
                minus.RelatedClientMoneyTransactionId = null;
                convert.RelatedClientMoneyTransactionId = null;
                await db.SaveChangesAsync();

                // Both entries are deleted in one save, which removes the collection's effect on
                // both lockers.
                db.ClientMoneyTransactions.Remove(minus);
                db.ClientMoneyTransactions.Remove(convert);

                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/CancelCustomerBankCheckCollection", clientId, clientUserId, customerBankCheckId);
                return null;
            }
        }

        /// <summary>
        /// Builds the bank collection PDF for checks that have been neither transferred nor
        /// collected. It returns the exporter's string, or null on failure.
        /// </summary>
        public async Task<string> BankCollection(int clientId, string clientUserId)
        {
            try
            {
                var client = await db.Clients.FirstOrDefaultAsync(s => s.ClientId == clientId) ?? throw new Exception("Client Not Found");

                // This base filter is reused for the monthly totals and for each month's detail
                // query.
                var query = db.CustomerBankChecks
                    .Where(s => s.SupplierMoneyTransactionId == null
                                && s.ClientId == clientId
                                && s.CollectionClientMoneyTransactionId == null);

                List<BankCollectionReportModel> searchResult = [];

                // Sums the open checks for each due month and orders the months by year, then by
                // month.
                var result = await query
                    .GroupBy(s => new { s.DueDate.Month, s.DueDate.Year })
                    .Select(group => new BankCollectionReportModel
                    {
                        Year = group.Key.Year,
                        Month = group.Key.Month,
                        Value = group.Sum(t => t.Value)
                    })
                    .OrderBy(item => item.Year)
                    .ThenBy(item => item.Month)
                    .ToListAsync();

                // The output alternates rows: a month's summary row, then that month's checks. For
                // example, checks of 1000 and 2500 due in the same month give a summary row of
                // 3500 followed by detail rows numbered 1 and 2.
                foreach (var item in result)
                {
                    // Each value is also written out in Arabic words as an Egyptian pound amount.
                    item.ValueByWords = new ToWord((decimal)item.Value, new CurrencyInfo(CurrencyInfo.Currencies.EGP)).ConvertToArabic();
                    searchResult.Add(item);
                    // One extra query runs per month to fetch that month's checks with the
                    // customer name.
                    var data = await query
                        .Include(s => s.Customer)
                        .Include(s => s.ClientLocker)
                        .Where(s => s.DueDate.Month == item.Month && s.DueDate.Year == item.Year)
                        .Select(s => new BankCollectionReportModel
                        {
                            Year = item.Year,
                            Month = item.Month,
                            CustomerBankCheckId = s.CustomerBankCheckId,
                            Code = s.Code,
                            CustomerId = s.CustomerId,
                            BankCheckNo = s.BankCheckNo,
                            Value = s.Value,
                            DueDate = s.DueDate,
                            Notes = s.Notes,
                            CustomerName = s.Customer.Name
                        }).ToListAsync();

                    // Numbering restarts at 1 for each month.
                    var i = 1;
                    foreach (var itemInExcel in data)
                    {
                        itemInExcel.i = i;
                        itemInExcel.ValueByWords = new ToWord((decimal)itemInExcel.Value, new CurrencyInfo(CurrencyInfo.Currencies.EGP)).ConvertToArabic();
                        i++;
                    }
                    searchResult.AddRange(data);
                }

                var date = DateTime.UtcNow;
                // The report time is taken in UTC and formatted with the Egyptian Arabic culture.
                var reportDateTime = date.ToString("MMMM dd, yyyy H:mm:ss", new CultureInfo("ar-EG"));
                // The grand total is the sum of the monthly sums, so it equals the sum of all open
                // checks.
                var total = result.Sum(s => s.Value);
                var totalName = new ToWord((decimal)total, new CurrencyInfo(CurrencyInfo.Currencies.EGP));
                return ReportPdfExporter.ExportBankCollection(
                    new BankCollectionReportHeader
                    {
                        ClientName = client.Name,
                        ReportDate = reportDateTime,
                        Total = total.ToString(),
                        TotalByWords = totalName.ConvertToArabic()

                    }, searchResult, clientId, clientUserId, "CustomerBankCheckReport");
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/BankCollectionReport", clientId, clientUserId);
                return null;
            }
        }
    }
}
