/*
 * Handles customer payments, split into a cash part and a visa part, each tied to a locker. Search
 * builds a query scoped to the user's branches and lockers, counts the matches, then returns one
 * ordered page of them. Insert and Delete run their database work inside an explicit transaction.
 * They commit it before updating customer statistics and the customer transaction log, so those
 * two steps run outside the transaction. Delete also unlinks sales-bill payments and removes the
 * linked client money transactions.
 */
using AutoMapper;
using ClientModel.CustomerSection;
using ClientPdfReports.CustomerSection;
using ClientService.ClientSection;
using ClientService.CustomerSection.Helper;
using Core.Enum.Table;
using Core.Helper;
using Core.Model;
using DevExpress.XtraPrinting;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Model;
using Model.CustomerSection;
using Model.StockTransactionSection.Sales;
using Mongo;
using MongoDB.Driver;
using Mongo.Precalculated.Customer;

namespace ClientService.CustomerSection
{
    /// <summary>
    /// GetById, LogError and the CheckClientUser and GetClientUser helpers are called unqualified,
    /// so they come from the BaseBusinessService base class.
    /// </summary>
    public class CustomerMoneyTransactionService(
        SqlContext db,
        IMapper mapper,
        IMongoDatabaseSettings mongoDBSettings,
        IMongoClient mongoClient,
        ICustomerMoneyTransactionInsertHelper insertHelper,
        ICustomerTransactionLogHelper customerTransactionLogHelper,
        ICustomerStatisticsHelper helper,
         IClientMoneyTransactionService clientMoneyTransactionSer) :
        BaseBusinessService<CustomerMoneyTransaction, CustomerMoneyTransactionViewModel>(db,
            mapper, mongoDBSettings, mongoClient),
        ICustomerMoneyTransactionService
    {
        /// <summary>
        /// These fields hold the injected collaborators that the primary-constructor parameters
        /// pass in.
        /// </summary>
        private ICustomerMoneyTransactionInsertHelper moneyTransactionInsertHelper = insertHelper;
        private ICustomerTransactionLogHelper transactionLogHelper = customerTransactionLogHelper;
        private ICustomerStatisticsHelper statisticsHelper = helper;
        private IClientMoneyTransactionService clientMoneyTransactionService = clientMoneyTransactionSer;

        /// <summary>
        /// Always throws, so unscoped listing is blocked and callers must go through Search.
        /// </summary>
        public override Task<List<CustomerMoneyTransactionViewModel>> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }

        public async Task<SearchResponseViewModel> Search(CustomerMoneyTransactionSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // GenerateQuery may overwrite the model's branch and locker lists and its date
                // bounds before the query is built.
                var query = await GenerateQuery(model, clientId, clientUserId);

                // The total is counted before Skip and Take, so it covers every match rather than
                // only the returned page.
                var result = new SearchResponseViewModel
                {
                    Total = await query.CountAsync()
                };

                // Paging runs after ordering by Code descending, so Skip 20 with Take 10 returns
                // matches 21 to 30 in that order. The projection uses a null check for each locker
                // name and the payment list.
                result.Data = await query.OrderByDescending(s => s.Code).Select(s => new
                {
                    s.CustomerMoneyTransactionId,
                    s.CustomerId,
                    s.TransactionDate,
                    s.PayCash,
                    s.PayVisa,
                    s.Notes,
                    s.ClientBranchId,
                    s.VisaLockerId,
                    s.CashLockerId,
                    s.VisaClientMoneyTransactionId,
                    s.CashClientMoneyTransactionId,
                    s.Code,
                    CashLocer = s.CashLocker == null ? null : s.CashLocker.Name,
                    VisaLocker = s.VisaLocker == null ? null : s.VisaLocker.Name,
                    SalesBillPayment = s.SalesBillPayment == null ? null : s.SalesBillPayment.Select(m => new
                    {
                        m.SalesBillId,
                        SalesBill = new
                        {
                            m.SalesBill.ReleaseDate,
                            m.SalesBill.Code,
                            m.SalesBill.Notes,
                        }
                    })
                })
               .Skip(model.Skip)
               .Take(model.Take)
               .ToListAsync();

                return result;
            }
            catch (Exception e)
            {
                // A failure is logged together with the search model, and the method returns null
                // instead of throwing.
                await LogError(e, GetType().Name + "/Search", clientId, clientUserId, model); return null;
            }
        }

        public async Task<bool?> Insert(CustomerMoneyTransactionViewModel model, int clientId, string clientUserId)
        {
            // At least one locker is required; without one the method returns false before any
            // transaction is opened.
            if (model.VisaLockerId == null && model.CashLockerId == null)
                return false;

            using var transaction = db.Database.BeginTransaction();
            try
            {
                #region Validation
                // Any exception from these checks reaches the catch block, which rolls back the
                // transaction and returns false.
                if (model.CashLockerId != null)
                    await CheckClientUserClientLocker(model.CashLockerId!.Value, clientUserId);
                if (model.VisaLockerId != null)
                    await CheckClientUserClientLocker(model.VisaLockerId!.Value, clientUserId);
                await CheckClientUserClientBranch(model.ClientBranchId, clientUserId);
                #endregion

                // A null result from InsertCore becomes an exception, so the rollback path runs.
                var data = await moneyTransactionInsertHelper.InsertCore(model, clientId, clientUserId) ?? throw new Exception("Error in Insert Core");
                // The transaction is committed and disposed here, so the statistics update and log
                // entry below are not covered by it.
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                await statisticsHelper.Update(model.CustomerId, clientId, clientUserId);
                await transactionLogHelper.LogCustomerMoneyTransaction(data.CustomerMoneyTransactionId, clientId, clientUserId);

                return true;
            }
            catch (Exception e)
            {
                // The rollback is attempted only while the context still reports an open
                // transaction. That check matters once the commit and dispose above have already
                // run.
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(e, GetType().Name + "/Insert", clientId, clientUserId, model);
                return false;
            }
        }
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // The record is loaded first so that its CustomerId is still available for the
                // statistics update after DeleteCore removes it.
                var data = await GetById(id, clientId) ?? throw new Exception("CustomerMoneyTransaction Not Found");
                if (!await DeleteCore(id, clientId))
                {
                    throw new Exception("Delete Core faild");
                }
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                await statisticsHelper.Update(data.CustomerId, clientId, clientUserId);
                // The log entries of both payment kinds are cleared for this transaction id.
                await transactionLogHelper.Delete(data.CustomerMoneyTransactionId, [CustomerTransactionLogTypeEnum.CashPayment, CustomerTransactionLogTypeEnum.VisaPayment], clientId, clientUserId);
                return true;
            }
            catch (Exception e)
            {
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(e, GetType().Name + "/Delete", clientId, clientUserId, id); return false;
            }
        }

        /// <summary>
        /// Returns false when the record is not found for this client. Otherwise it removes the
        /// record and its bill links, saves, then removes the linked client money transactions.
        /// </summary>
        private async Task<bool> DeleteCore(int id, int clientId)
        {
            var data = await GetById(id, clientId);

            if (data == null)
            {
                return false;
            }

            // These are the sales-bill payments that this money transaction paid.
            var salesBillPayments = await db.SalesBillPayments.Where(s => s.ClientId == clientId && s.CustomerMoneyTransactionId ==
                data.CustomerMoneyTransactionId).ToListAsync();

            foreach (var item in salesBillPayments)
            {
                var salesBill = await db.SalesBills.FirstOrDefaultAsync(s => s.SalesBillId == item.SalesBillId && s.ClientId == clientId);

                // A payment row is removed only when its bill is found under the same client. If
                // the bill is not found, the payment row stays.
                if (salesBill != null)
                {
                    // Removing the payment marks its bill as unpaid again.
                    salesBill.IsPaid = false;
                    db.SalesBillPayments.Remove(item);
                }
            }

            db.CustomerMoneyTransactions.Remove(data);
            // The removals are saved before the client money transactions are removed.
            await db.SaveChangesAsync();

            // The cash side and the visa side each have their own client money transaction, and
            // each is removed only when its id is set.
            if (data.VisaClientMoneyTransactionId != null)
                await clientMoneyTransactionService.Remove(clientId, data.VisaClientMoneyTransactionId.Value, ClientMoneyTransactionTypeEnum.Customer);

            if (data.CashClientMoneyTransactionId != null)
                await clientMoneyTransactionService.Remove(clientId, data.CashClientMoneyTransactionId.Value, ClientMoneyTransactionTypeEnum.Customer);
            // A second save follows the Remove calls.
            await db.SaveChangesAsync();


            return true;
        }

        private async Task<IQueryable<CustomerMoneyTransaction>> GenerateQuery(CustomerMoneyTransactionSearchModel model, int clientId, string clientUserId)
        {
            // An empty or null branch list is replaced by the user's branches. A supplied list is
            // validated against the user instead. Lockers are handled the same way below.
            if (model.ClientBranchList == null || model.ClientBranchList.Count == 0)
            {
                model.ClientBranchList = await GetClientUserBranches(clientUserId);
            }
            else
            {
                await CheckClientUserClientBranch(model.ClientBranchList, clientUserId);
            }

            if (model.ClientLockerList == null || model.ClientLockerList.Count == 0)
            {
                model.ClientLockerList = await GetClientUserLockers(clientUserId);
            }
            else
            {
                await CheckClientUserClientLocker(model.ClientLockerList, clientUserId);
            }

            // DateFrom is moved to 00:00:00 and DateTo to 23:59:59. A DateTo at 10:15 therefore
            // still includes that whole day.
            model.DateFrom = DateTimeHelper.ChangeTime(model.DateFrom, 0, 0, 0, 0);
            model.DateTo = DateTimeHelper.ChangeTime(model.DateTo, 23, 59, 59, 0);

            // A transaction matches when either its visa or its cash locker is in the list. A null
            // locker id is compared as 0. The notes filter is a substring match that skips records
            // with empty notes.
            var query = db.CustomerMoneyTransactions.Include(s => s.VisaLocker).Include(s => s.CashLocker).Include(s => s.ClientBranch)
                .Include(s => s.SalesBillPayment)
                .ThenInclude(s => s.SalesBill)
                .AsNoTracking()
                .Where(s => s.ClientId == clientId

                && (model.CustomerId == null || s.CustomerId == model.CustomerId)

               && (model.ClientBranchList == null || model.ClientBranchList.Contains(s.ClientBranchId))

               && (model.ClientLockerList == null || model.ClientLockerList.Contains(s.VisaLockerId ?? 0) || model.ClientLockerList.Contains(s.CashLockerId ?? 0))

               && (string.IsNullOrEmpty(model.Notes) || (!string.IsNullOrEmpty(s.Notes) && s.Notes.Contains(model.Notes)))

               && (model.DateFrom == null || s.TransactionDate >= model.DateFrom)
               && (model.DateTo == null || s.TransactionDate <= model.DateTo)
                );

            return query;
        }
    }
}
