/*
 * Records money paid to or received from suppliers, mirroring each outgoing payment drawn from a
 * locker as a linked client money movement of the supplier-transactions type. Insert, Edit and
 * Delete each open a database transaction around their core work, commit it, and only then refresh
 * the supplier's statistics, so a statistics failure lands in the catch block after the data is
 * already committed. Errors are logged and reported as a null or false result rather than thrown.
 * Search builds a filtered, paged, newest-first list joined to purchase invoices.
 */
using AutoMapper;
using ClientModel.SupplierSection;
using ClientService.ClientSection;
using ClientService.SupplierSection.Helper;
using Core.Enum.Table;
using Core.Helper;
using Core.Model;
using Model;
using Model.SupplierSection;
using Mongo;
using MongoDB.Driver;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace ClientService.SupplierSection
{
    /// <summary>
    /// Extends the generic business service, whose Insert, Edit, Delete and GetById do the actual
    /// row work for the supplier transaction itself.
    /// </summary>
    public class SupplierMoneyTransactionService : BaseBusinessService<SupplierMoneyTransaction, SupplierMoneyTransactionViewModel>, ISupplierMoneyTransactionService
    {
        #region Services
        /// <summary>
        /// Creates and removes the locker movements that mirror outgoing supplier payments.
        /// </summary>
        private readonly IClientMoneyTransactionService clientMoneyTransactionSer;

        #region Helper
        /// <summary>
        /// Recomputes a supplier's aggregate figures after a committed change.
        /// </summary>
        private readonly ISuppliersStatisticsHelper suppliersStatisticsHelper;
        #endregion
        #endregion

        #region Constructors
        public SupplierMoneyTransactionService(SqlContext db, IMapper mapper, IClientMoneyTransactionService clientMoneyTransactionSer, ISuppliersStatisticsHelper statisticsHelper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient)
            : base(db, mapper, mongoDBSettings, mongoClient)
        {
            this.clientMoneyTransactionSer = clientMoneyTransactionSer;

            suppliersStatisticsHelper = statisticsHelper;
        }
        #endregion

        #region Methods

        #region Edit

        #region InsertCore
        /// <summary>
        /// Opens no transaction of its own, so a caller must wrap it in one; the locker movement
        /// and the supplier row are otherwise saved independently. Only a payment with Out above
        /// zero and a locker creates a movement, recorded with In 0 and the same Out, and its id is
        /// stored on the model before base.Insert so the new row carries the link.
        /// </summary>
        public async Task<SupplierMoneyTransactionViewModel> InsertCore(SupplierMoneyTransactionViewModel model, int clientId, string clientUserId)
        {
            await CheckClientUserClientBranch(model.ClientBranchId, clientUserId);

            if (model.Out > 0)
                if (model.ClientLockerId is not null)
                {
                    // add to client money transactions 
                    await CheckClientUserClientLocker(model.ClientLockerId.Value, clientUserId);

                    // Creates the mirror movement in the selected locker and branch with the
                    // payment's date.
                    var item = await clientMoneyTransactionSer.Insert(0, model.Out, model.TransactionDate, model.ClientLockerId.Value, model.ClientBranchId, ClientMoneyTransactionTypeEnum.SupplierTransactions, clientId, clientUserId);
                    model.ClientMoneyTransactionId = item.ClientMoneyTransactionId;
                }

            return await base.Insert(model, clientId, clientUserId);
        }
        #endregion

        /// <summary>
        /// Rejects a payment with Out above zero but no locker, since there would be nowhere to
        /// draw the money from. Money coming in never touches a locker, so any locker sent with In
        /// above zero is dropped before saving.
        /// </summary>
        public override async Task<SupplierMoneyTransactionViewModel> Insert(SupplierMoneyTransactionViewModel model, int clientId, string clientUserId)
        {
            if (model.Out > 0 && model.ClientLockerId is null)
                return null;
            if (model.In > 0)
                model.ClientLockerId = null;

            var transaction = db.Database.BeginTransaction();

            try
            {
                var result = await InsertCore(model, clientId, clientUserId);

                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                // Runs after commit, so statistics only see committed rows.
                await suppliersStatisticsHelper.Update(model.SupplierId, clientId, clientUserId);

                return result;
            }
            catch (Exception ex)
            {
                // Rolls back only if the transaction is still open; after a commit there is
                // nothing left to undo.
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, $"{this.GetType().Name}/Insert", clientId, clientUserId, model);

                return null;
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }

        /// <summary>
        /// Brings the linked locker movement in line with the edited payment in one of three ways:
        /// update the existing movement, create one if none is linked, or remove it when the
        /// payment no longer draws from a locker. Example: a payment edited from Out 100 with a
        /// locker to In 50 has its locker cleared, takes the removal branch, and ends with
        /// ClientMoneyTransactionId null.
        /// </summary>
        public override async Task<SupplierMoneyTransactionViewModel> Edit(SupplierMoneyTransactionViewModel model, int clientId, string clientUserId)
        {
            // Without an id there is no row to edit.
            if (model.SupplierMoneyTransactionId is null)
                return null;
            if (model.In > 0)
                model.ClientLockerId = null;

            var transaction = db.Database.BeginTransaction();

            try
            {
                await CheckClientUserClientBranch(model.ClientBranchId, clientUserId);

                // Rechecks locker access, since the edit may have moved the payment to another
                // locker.
                if (model.Out > 0 && model.ClientLockerId is not null)
                {
                    await CheckClientUserClientLocker(model.ClientLockerId.Value, clientUserId);

                    // add to client money transactions 
                    var item = await db.ClientMoneyTransactions.FirstOrDefaultAsync(
                    a => a.ClientId == clientId
                    && a.ClientMoneyTransactionId == model.ClientMoneyTransactionId
                    && a.TransactionTypeId == ClientMoneyTransactionTypeEnum.SupplierTransactions);

                    // The lookup also requires the same client and the supplier-transactions type,
                    // so a link to another client's or another kind of movement is never updated
                    // here.
                    if (item is not null)
                    {
                        item.In = 0;
                        item.Out = model.Out;
                        item.ClientLockerId = model.ClientLockerId.Value;
                        item.ClientBranchId = model.ClientBranchId;
                        item.TransactionDate = model.TransactionDate;

                        item.ModifiedId = clientUserId;
                        item.ModifiedDate = DateTime.UtcNow;

                        db.ClientMoneyTransactions.Update(item);
                        await db.SaveChangesAsync();
                    }
                    else
                    {
                        // No matching movement exists yet, for example when the payment previously
                        // had no locker, so a new one is created and linked.
                        var item2 = await clientMoneyTransactionSer.Insert(0, model.Out, model.TransactionDate, model.ClientLockerId.Value, model.ClientBranchId, ClientMoneyTransactionTypeEnum.SupplierTransactions, clientId, clientUserId);
                        model.ClientMoneyTransactionId = item2.ClientMoneyTransactionId;
                    }
                }
                else if (model.ClientMoneyTransactionId is not null)
                {
                    // the record, once tracked, lets go of the movement when the movement is removed
                    await GetById(model.SupplierMoneyTransactionId.Value, clientId);
                    // Clears the link on the model after the movement is gone so base.Edit does
                    // not save a dangling id.
                    await clientMoneyTransactionSer.Remove(clientId, model.ClientMoneyTransactionId!.Value, ClientMoneyTransactionTypeEnum.SupplierTransactions);
                    model.ClientMoneyTransactionId = null;
                }

                var result = await base.Edit(model, clientId, clientUserId);
                // A failed base edit rolls back the movement changes made above, keeping locker
                // and supplier records consistent.
                if (result is null)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                }

                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                await suppliersStatisticsHelper.Update(model.SupplierId, clientId, clientUserId);

                // Maps the base result back to the view model type.
                return Mapper.Map<SupplierMoneyTransactionViewModel>(result);
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, $"{this.GetType().Name}/Edit", clientId, clientUserId, model);

                return null;
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }
        #endregion

        #region Delete

        #region DeleteCore
        /// <summary>
        /// Opens no transaction of its own, so the caller must supply one. The row is read first
        /// because its ClientMoneyTransactionId is needed after base.Delete removes it. The linked
        /// locker movement is removed only once the base delete succeeds.
        /// </summary>
        public async Task<bool> DeleteCore(int id, int clientId, string clientUserId)
        {
            var data = await GetById(id, clientId);
            if (data is null)
                return false;

            if (!await base.Delete(id, clientId, clientUserId))
                return false;
            if (data.ClientMoneyTransactionId != null)
                await clientMoneyTransactionSer.Remove(clientId, data.ClientMoneyTransactionId.Value, ClientMoneyTransactionTypeEnum.SupplierTransactions);

            await db.SaveChangesAsync();

            return true;
        }
        #endregion

        /// <summary>
        /// The supplier id is captured before deletion, because the row cannot be read afterwards
        /// to refresh statistics.
        /// </summary>
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();

            try
            {
                var supplierId = (await GetById(id, clientId))?.SupplierId;

                var result = await DeleteCore(id, clientId, clientUserId);
                // A false result from DeleteCore, such as a missing row, rolls back any partial
                // change.
                if (!result)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return false;
                }

                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                if (supplierId is not null)
                    await suppliersStatisticsHelper.Update(supplierId.Value, clientId, clientUserId);

                return true;
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, $"{this.GetType().Name}/Delete", clientId, clientUserId, id);

                return false;
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }
        #endregion

        #region Search
        /// <summary>
        /// Widens DateFrom to the start of its day and DateTo to the end of its day, so a DateTo of
        /// a given day still matches a transaction at 18:30 that day. This writes back into the
        /// caller's search model. A null filter value means that condition is skipped. Notes is
        /// matched as a substring.
        /// </summary>
        private IQueryable<SupplierMoneyTransactionDto> GenerateQuery(SupplierMoneyTransactionsSearchModel model, int clientId)
        {
            model.DateFrom = DateTimeHelper.ChangeTime(model.DateFrom, 0, 0, 0);
            model.DateTo = DateTimeHelper.ChangeTime(model.DateTo, 23, 59, 59);

            var query = db.SupplierMoneyTransactions.
                Include(a => a.CustomerBankCheck).
                ThenInclude(a => a.Customer).
                Include(a => a.ReturnedPurchaseInvoice).
                Where(a =>
                a.ClientId == clientId &&
                (model.SupplierId == null || a.SupplierId == model.SupplierId) &&
                (model.ClientBranchList == null || model.ClientBranchList.Contains(a.ClientBranchId)) &&

                (string.IsNullOrEmpty(model.Notes) || a.Notes != null && a.Notes.Contains(model.Notes)) &&
                (model.DateFrom == null || a.TransactionDate >= model.DateFrom) &&
                (model.DateTo == null || a.TransactionDate <= model.DateTo));

            // نحضر كل فواتير الممون في النظام
            var purchaseInvoices = db.PurchaseInvoices;

            // A group join followed by SelectMany with DefaultIfEmpty acts as a left join, so
            // transactions without a purchase invoice are kept with null invoice notes and id.
            var joined = from smt in query
                         join pi in purchaseInvoices on smt.PurchaseInvoiceId equals pi.PurchaseInvoiceId into prInvJoined
                         select new
                         {
                             // The locker name is fetched by a correlated subquery and is null
                             // when the transaction has no locker.
                             smt,
                             purchaseInvoices = prInvJoined
                         };

            return joined.SelectMany(x => x.purchaseInvoices.DefaultIfEmpty(),
                (x, pi) => new SupplierMoneyTransactionDto
                {
                    SupplierMoneyTransactionId = x.smt.SupplierMoneyTransactionId,
                    SupplierId = x.smt.SupplierId,
                    In = x.smt.In,
                    Out = x.smt.Out,
                    ClientLockerId = x.smt.ClientLockerId,
                    ClientLocker = db.ClientLockers.Where(cl => cl.ClientLockerId == x.smt.ClientLockerId).Select(cl => cl.Name).FirstOrDefault(),
                    Notes = x.smt.Notes,
                    TransactionDate = x.smt.TransactionDate,
                    Code = x.smt.Code,
                    ClientBranchId = x.smt.ClientBranchId,
                    ClientMoneyTransactionId = x.smt.ClientMoneyTransactionId,
                    PurchaseInvoiceNotes = pi != null ? pi.Notes : null,
                    PurchaseInvoiceId = pi != null ? pi.PurchaseInvoiceId : null,
                    ReturnedPurchaseInvoiceId = x.smt.ReturnedPurchaseInvoiceId,
                    CustomerBankCheck = x.smt.CustomerBankCheck == null ? null : new
                    {
                        x.smt.CustomerBankCheck.BankCheckNo,
                        x.smt.CustomerBankCheck.ReleaseDate,
                        x.smt.CustomerBankCheck.DueDate,
                        x.smt.CustomerBankCheck.TransferDate,
                        Customer = new
                        {
                            x.smt.CustomerBankCheck.Customer.Name,
                            x.smt.CustomerBankCheck.Customer.Code
                        }
                    }
                }).OrderByDescending(s => s.TransactionDate).AsNoTracking();
        }

        /// <summary>
        /// Without a branch list, the search is limited to the branches the user may access.
        /// Otherwise each requested branch is checked against the user's access before querying.
        /// </summary>
        public async Task<SearchResponseViewModel> Search(SupplierMoneyTransactionsSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                if (model.ClientBranchList == null || model.ClientBranchList.Count == 0)
                    model.ClientBranchList = await this.GetClientUserBranches(clientUserId);
                else
                    await this.CheckClientUserClientBranch(model.ClientBranchList, clientUserId);

                // The same query is executed twice: once for the unpaged total and once for the
                // Skip/Take page. The page is ordered newest first.
                var query = GenerateQuery(model, clientId);

                return new SearchResponseViewModel()
                {
                    Total = await query.CountAsync(),
                    Data = await query.Skip(model.Skip).Take(model.Take).ToListAsync()
                };
            }
            catch (Exception ex)
            {
                // Any failure, including a denied branch check, is logged and returned as null.
                await LogError(ex, $"{this.GetType().Name}/Search", clientId, clientUserId, model);
                return null;
            }
        }
        #endregion
        #endregion
    }
}
