/*
 * Stores, searches, edits and deletes bank checks issued to suppliers, where each check is tied to
 * one money transaction record that moves its value out of a client locker and branch. Insert,
 * Edit and Delete each run inside one database transaction, so the check row and its money
 * transaction are saved or rolled back together. Supplier statistics are refreshed only after a
 * commit. Any failure is logged and turned into a null or false result rather than thrown to the
 * caller.
 */
using AutoMapper;
using Core;
using Core.Enum.Table;
using Core.Helper;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using MongoDB.Driver;
using Mongo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Model;
using ClientModel.SupplierSection;
using ClientService.SupplierSection.Helper;
using ClientService.ClientSection;

namespace ClientService.SupplierSection
{
    public class SupplierBankCheckService : BaseBusinessService<Model.SupplierSection.SupplierBankCheck, SupplierBankCheckViewModel>,
        ISupplierBankCheckService
    {
        /// <summary>
        /// Creates, and on Delete removes, the money transaction that each check points to through
        /// ClientMoneyTransactionId.
        /// </summary>
        IClientMoneyTransactionService clientMoneyTransactionService;
        /// <summary>
        /// Recomputes a supplier's totals after every committed change to one of its checks.
        /// </summary>
        ISuppliersStatisticsHelper suppliersStatisticsHelper;
        /// <summary>
        /// Shares the base class's SqlContext, so this service and the base Insert, Edit and Delete
        /// calls see the same open transaction.
        /// </summary>
        public SupplierBankCheckService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient, IClientMoneyTransactionService clientMoneyTransactionSer, ISuppliersStatisticsHelper suppliersStatisticsHelper) : base(db, mapper, mongoDBSettings, mongoClient)
        {
            this.clientMoneyTransactionService = clientMoneyTransactionSer;
            this.suppliersStatisticsHelper = suppliersStatisticsHelper;
        }

        /// <summary>
        /// Blocks the unfiltered listing inherited from the base class by always throwing, so
        /// callers must use Search, which limits results to the user's branches and pages them.
        /// </summary>
        public override Task<List<SupplierBankCheckViewModel>> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }

        public async Task<SearchResponseViewModel> Search(SupplierBankCheckSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // Sets the time parts to 0:0:0.0 on the start date and 23:59:59.0 on the end date,
                // so a range whose two ends are the same calendar day still matches checks
                // released during that day.
                model.ReleaseDateFrom = DateTimeHelper.ChangeTime(model.ReleaseDateFrom, 0, 0, 0, 0);
                model.ReleaseDateTo = DateTimeHelper.ChangeTime(model.ReleaseDateTo, 23, 59, 59, 0);
                // With no branches given, the search is limited to the branches the user belongs
                // to; a given list is checked against the user's branches first.
                if(model.ClientBranchList == null || model.ClientBranchList.Count == 0)
                {
                    model.ClientBranchList = await GetClientUserBranches(clientUserId);
                }
                else
                {
                    await CheckClientUserClientBranch(model.ClientBranchList, clientUserId);
                }

                // Each optional filter collapses to true when its value is null, empty or default.
                // For example, a BankCheckNo of "12" matches "0123", and Notes matching skips
                // checks whose own notes are empty.
                var query = db.SupplierBankChecks.Include(s => s.ClientBank).Include(s => s.ClientLocker).Include(s => s.Supplier)
                    .Where(s => s.ClientId == clientId && 
                    (model.ClientBankId == null || s.ClientBankId == model.ClientBankId) &&
                    (string.IsNullOrEmpty(model.BankCheckNo) || s.BankCheckNo.Contains(model.BankCheckNo)) &&
                    (model.ClientBranchList == null || model.ClientBranchList.Contains(s.ClientBranchId))  &&
                    (string.IsNullOrEmpty(model.Notes) || (!string.IsNullOrEmpty(s.Notes) && s.Notes.Contains(model.Notes))) &&
                    (model.ReleaseDateFrom == default || s.ReleaseDate >= model.ReleaseDateFrom) &&
                    (model.ReleaseDateTo == default || s.ReleaseDate <= model.ReleaseDateTo));

                // Projects only the columns the list needs, with the related bank and supplier
                // mapped to null when the check has none.
                var data = query.Select(s => new
                    {
                        s.SupplierBankCheckId,
                        s.Code,

                        s.ClientBankId,

                        s.BankCheckNo,
                        s.Value,
                        s.ReleaseDate,
                        s.DueDate,
                        s.Notes,

                        s.ClientLockerId,

                        s.SupplierId,

                        s.ClientMoneyTransactionId,
                        s.ClientBranchId,

                        ClientBank = s.ClientBank == null ? null : new { s.ClientBank.Name, s.ClientBank.Code },
                        ClientLocker = new { s.ClientLocker.Name },
                        Supplier = s.Supplier == null ? null : new
                        {
                            s.Supplier.Name, s.Supplier.Code, s.Supplier.Mobile ,s.Supplier.Position
                        }
                    }).AsNoTracking();

                // Total counts every match before paging, while Data holds one page ordered by
                // Code, newest first. For example, Skip 20 and Take 10 return matches 21 to 30.
                var response = new SearchResponseViewModel()
                {
                    Total = await data.CountAsync(),
                    Data = await data.OrderByDescending(s => s.Code).Skip(model.Skip).Take(model.Take).ToListAsync(),
                };

                return response;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Search", clientId, clientUserId, model);
                // Callers cannot tell a failed search from a missing result except by the null,
                // since the error is only logged.
                return null;
            }
        }

        public override async Task<SupplierBankCheckViewModel> Insert(SupplierBankCheckViewModel model, int clientId, string clientUserId)
        {
            // The money transaction and the check must be committed together, so both inserts run
            // inside this one transaction.
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // The branch and locker are checked against the user before anything is written,
                // so a rejected value rolls back with nothing saved.
                await CheckClientUserClientBranch(model.ClientBranchId, clientUserId);
                await CheckClientUserClientLocker(model.ClientLockerId, clientUserId);
                // Passes 0 and the check's value, the same zero In and Out equal to Value that
                // Edit writes onto an existing record.
                var moneyTransaction = await clientMoneyTransactionService.Insert(0, model.Value, model.ReleaseDate, model.ClientLockerId, model.ClientBranchId, ClientMoneyTransactionTypeEnum.SupplierBankCheck, clientId, clientUserId);
                // Links the check to the new money transaction before the base insert saves it.
                model.ClientMoneyTransactionId = moneyTransaction.ClientMoneyTransactionId;
                var result = await base.Insert(model, clientId, clientUserId);
                // A missing or zero id is treated as a failed insert, and the exception sends
                // control to the rollback below.
                if (result == null || !result.SupplierBankCheckId.HasValue || result.SupplierBankCheckId == 0)
                {
                    throw new Exception("Error in Base Insert of Supplier Bank Check");
                }

                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                // Runs after the commit, so a failure here cannot undo the saved check; the catch
                // then finds no open transaction, skips the rollback and returns null.
                await suppliersStatisticsHelper.Update(model.SupplierId, clientId, clientUserId);
                return result;
            }
            catch (Exception ex)
            {
                // After a commit there is no current transaction, so the rollback only runs for
                // failures that come before it.
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Insert", clientId, clientUserId, model);
                return null;
            }
        }

        public override async Task<SupplierBankCheckViewModel> Edit(SupplierBankCheckViewModel model, int clientId, string clientUserId)
        {
            // Without an id there is nothing to edit, so the method returns null before any
            // transaction is opened.
            if (!model.SupplierBankCheckId.HasValue)
            {
                return null;
            }
            var data = await GetById(model.SupplierBankCheckId.Value, clientId);
            if (data == null)
            {
                return null;
            }

            using var transaction = db.Database.BeginTransaction();
            try
            {
                await CheckClientUserClientBranch(model.ClientBranchId, clientUserId);
                await CheckClientUserClientLocker(model.ClientLockerId, clientUserId);

                // The lookup is limited to this client and to supplier check transactions, so an
                // id from another client or another type is not reused.
                var oldMoneyTransaction = await db.ClientMoneyTransactions.FirstOrDefaultAsync(a => a.ClientId == clientId
                        && a.ClientMoneyTransactionId == model.ClientMoneyTransactionId && a.TransactionTypeId == ClientMoneyTransactionTypeEnum.SupplierBankCheck);
                // Rewrites the existing money transaction so its date, amount, branch and locker
                // follow the edited check.
                if (oldMoneyTransaction != null)
                {
                    oldMoneyTransaction.TransactionDate = model.ReleaseDate;
                    oldMoneyTransaction.In = 0;
                    oldMoneyTransaction.Out = model.Value;
                    oldMoneyTransaction.ClientBranchId = model.ClientBranchId;
                    oldMoneyTransaction.ClientLockerId = model.ClientLockerId;
                    oldMoneyTransaction.ModifiedId = clientUserId;
                    oldMoneyTransaction.ModifiedDate = DateTime.UtcNow;
                    await db.SaveChangesAsync();
                }
                else
                {
                    // When no matching money transaction exists, a new one is created and its id
                    // is stored on the model, so the base edit links the check to it.
                    var moneyTransaction = await clientMoneyTransactionService.Insert(0, model.Value, model.ReleaseDate, model.ClientLockerId, model.ClientBranchId, ClientMoneyTransactionTypeEnum.SupplierBankCheck, clientId, clientUserId);
                    model.ClientMoneyTransactionId = moneyTransaction.ClientMoneyTransactionId;
                }
                
                // A null from the base edit is turned into an exception, so the money transaction
                // change above is rolled back with it.
                var result = await base.Edit(model, clientId, clientUserId) ?? throw new Exception("Erro in BaseEdit Supplier Bank Check");
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                await suppliersStatisticsHelper.Update(model.SupplierId, clientId, clientUserId);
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

        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // Loaded before deleting, because its money transaction id and supplier id are
                // needed after the row is gone.
                var data = await GetById(id, clientId);
                if (data == null)
                {
                    // Returning inside the using block ends the transaction without a commit, so
                    // nothing is saved.
                    return false;
                }

                if (!await base.Delete(id, clientId, clientUserId))
                {
                    return false;
                }
                // The money transaction is removed only after the base delete succeeds, and both
                // are committed together below.
                await clientMoneyTransactionService.Remove(clientId, data.ClientMoneyTransactionId, ClientMoneyTransactionTypeEnum.DebtBankCheck);

                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                // Uses the supplier id taken from the loaded row, since the deleted check can no
                // longer be read.
                await suppliersStatisticsHelper.Update(data.SupplierId, clientId, clientUserId);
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
    }
}
