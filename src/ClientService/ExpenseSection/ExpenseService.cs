/*
 * Keeps expense records tied to client money transactions, so that every recorded expense has a
 * matching money movement for its branch and locker. Insert, Edit and Delete each open a database
 * transaction on the shared SqlContext. They first write the money transaction, either through the
 * injected money-transaction service or directly on the context. They then call the base service
 * for the expense row itself, and roll everything back if either step fails. Search builds a
 * filtered, paged projection, limited to the caller's client and to the branches and lockers the
 * user may access.
 */
using AutoMapper;
using ClientModel.ExpenseSection;
using ClientService.ClientSection;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.ClientSection;
using Model.ExpenseSection;
using Mongo;
using MongoDB.Driver;

namespace ClientService.ExpenseSection
{
    public class ExpenseService : BaseBusinessService<Expense, ExpenseViewModel>, IExpenseService
    {
        /// <summary>
        /// Creates and removes the money transaction that belongs to each expense; its writes share
        /// the db transaction opened here.
        /// </summary>
        private IClientMoneyTransactionService _clientMoneyTransactionService;

        /// <summary>
        /// The context, mapper and Mongo settings go to the base service, which supplies db, the
        /// Check and Get user-scope helpers, and LogError.
        /// </summary>
        public ExpenseService(
            SqlContext db,
            IMapper mapper,
            IClientMoneyTransactionService clientMoneyTransactionService,
            IMongoDatabaseSettings mongoDBSettings,
            IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
            _clientMoneyTransactionService = clientMoneyTransactionService;
        }
        /// <summary>
        /// Listing every expense unpaged is blocked on purpose, so callers must use Search, which
        /// pages and limits results by branch and locker.
        /// </summary>
        public override Task<List<ExpenseViewModel>> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }
        public override async Task<ExpenseViewModel> Insert(ExpenseViewModel model, int clientId, string clientUserId)
        {
            // Opened before any write so the money transaction and the expense row commit or roll
            // back together.
            var transaction = db.Database.BeginTransaction();

            try
            {
                // Both access checks run before anything is written, so a user cannot book an
                // expense against another branch's or locker's balance.
                await CheckClientUserClientBranch(model.ClientBranchId, clientUserId);
                await CheckClientUserClientLocker(model.ClientLockerId, clientUserId);
                // The first amount is 0 and the second is Money, matching Edit, which sets In to 0
                // and Out to Money. An expense of 500 is therefore stored as In 0, Out 500.
                ClientMoneyTransaction clientMoneyTransaction = await _clientMoneyTransactionService.Insert(
                    0,
                    model.Money,
                    model.ExpenseDate,
                    model.ClientLockerId,
                    model.ClientBranchId,
                    Core.Enum.Table.ClientMoneyTransactionTypeEnum.هزینه,
                    clientId,
                    clientUserId
                    );

                // The new transaction id must be on the model before base.Insert, so that the
                // saved expense row points at its money transaction.
                model.ClientMoneyTransactionId = clientMoneyTransaction.ClientMoneyTransactionId;
                ExpenseViewModel result = await base.Insert(model, clientId, clientUserId);
                // A null from the base insert means the expense was not saved, so the rollback
                // also undoes the money transaction created above.
                if (result == null)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                }
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                return result;
            }
            catch (Exception error)
            {
                // Any failure, including a failed access check, rolls back both writes, logs the
                // model and returns null rather than throwing to the caller.
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(error, "Expense/Insert", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                transaction?.Dispose();
            }
        }
        public override async Task<ExpenseViewModel> Edit(ExpenseViewModel model, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                await CheckClientUserClientBranch(model.ClientBranchId, clientUserId);
                await CheckClientUserClientLocker(model.ClientLockerId, clientUserId);

                // The lookup is limited to the caller's client and the هزینه type, so an id
                // belonging to another client or another kind of transaction is not found. That
                // case falls into the else branch instead of being modified.
                ClientMoneyTransaction data = await db.ClientMoneyTransactions.FirstOrDefaultAsync(a => a.ClientId == clientId
                && a.ClientMoneyTransactionId == model.ClientMoneyTransactionId
                && a.TransactionTypeId == Core.Enum.Table.ClientMoneyTransactionTypeEnum.هزینه);
                if (data != null)
                {
                    data.TransactionDate = model.ExpenseDate;
                    data.In = 0;
                    data.Out = model.Money;
                    data.ClientBranchId = model.ClientBranchId;
                    data.ClientLockerId = model.ClientLockerId;
                    data.ModifiedId = clientUserId;
                    data.ModifiedDate = DateTime.UtcNow;
                    // Saved here, inside the open transaction, so a later failure in base.Edit
                    // still rolls back this change.
                    await db.SaveChangesAsync();
                }
                else
                {
                    // When no matching money transaction exists, a new one is created and the
                    // model is repointed at it before the expense is saved.
                    ClientMoneyTransaction clientMoneyTransaction = await _clientMoneyTransactionService.Insert(
                        0,
                        model.Money,
                        model.ExpenseDate,
                        model.ClientLockerId,
                        model.ClientBranchId,
                        Core.Enum.Table.ClientMoneyTransactionTypeEnum.هزینه,
                        clientId,
                        clientUserId
                        );
                    model.ClientMoneyTransactionId = clientMoneyTransaction.ClientMoneyTransactionId;
                }

                var result = await base.Edit(model, clientId, clientUserId);
                if (result == null)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                }

                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                return result;
            }
            catch (Exception error)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(error, "Expense/Edit", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                transaction?.Dispose();
            }
        }
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();

            try
            {
                // Loaded before deletion because its ClientMoneyTransactionId is needed after the
                // expense row is gone. An unknown id returns false.
                Expense data = await base.GetById(id, clientId);
                if (data == null)
                    return false;

                if (!await base.Delete(id, clientId, clientUserId))
                    return false;
                // The money transaction is removed only after the expense delete succeeds, and it
                // is looked up by client, id and type.
                await _clientMoneyTransactionService.Remove(clientId, data.ClientMoneyTransactionId, Core.Enum.Table.ClientMoneyTransactionTypeEnum.هزینه);

                // Saves any changes still tracked after the delete and remove, then commits them
                // as one unit.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                return true;
            }
            catch (Exception error)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(error, "Expense/Delete", clientId, clientUserId, id);
                return false;
            }
            finally
            {
                transaction?.Dispose();
            }
        }
        public async Task<SearchResponseViewModel> Search(ExpenseSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // When no branches are given, the filter falls back to every branch the user may
                // access. Branches that are given are checked instead, so a search can never reach
                // beyond the user's scope. Lockers follow the same rule below.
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

                // The from bound gets time 0,0,0 and the to bound 23,59,59 through ChangeTime.
                // Both are compared inclusively to ExpenseDate, and a null bound drops that
                // condition.
                model.ReleaseDateFrom = Core.Helper.DateTimeHelper.ChangeTime(model.ReleaseDateFrom, 0, 0, 0);
                model.ReleaseDateTo = Core.Helper.DateTimeHelper.ChangeTime(model.ReleaseDateTo, 23, 59, 59);
                // Always limited to clientId, and read without tracking because the rows are only
                // projected and returned.
                var Query = db.Expenses
                .Include(s => s.ExpenseCategory)
                .Include(s => s.ClientLocker)
                .Where(s =>
                    s.ClientId == clientId
                    && (string.IsNullOrEmpty(model.Title) || (s.Title.Contains(model.Title)))
                    && (model.ClientBranchList == null || model.ClientBranchList.Contains(s.ClientBranchId))
                    && (model.ClientLockerList == null || model.ClientLockerList.Contains(s.ClientLockerId))
                    && (model.ReleaseDateFrom == null || (s.ExpenseDate >= model.ReleaseDateFrom))
                    && (model.ReleaseDateTo == null || (s.ExpenseDate <= model.ReleaseDateTo))
                ).AsNoTracking();

                SearchResponseViewModel result = new();
                // Counted before Skip and Take, so Total is the full number of matches for paging.
                // With 42 matches, Skip 20 and Take 10, Total is 42 and Data holds matches 21 to
                // 30.
                result.Total = await Query.CountAsync();
                result.Data = await Query
                .Skip(model.Skip)
                .Take(model.Take)
                .Select(s => new
                {
                    s.ExpenseId,
                    s.ExpenseCategoryId,
                    s.ExpenseDate,
                    s.Code,
                    s.Title,
                    s.Money,
                    s.ClientLockerId,
                    s.ClientBranchId,
                    s.ClientMoneyTransactionId,
                    ClientLocker = s.ClientLocker != null ? s.ClientLocker.Name : null,
                    ExpenseCategory = s.ExpenseCategory != null ? s.ExpenseCategory.Name : null
                }).ToListAsync();

                return result;

            }
            catch (Exception error)
            {
                // Errors, including failed branch or locker checks, are logged with the search
                // model and return null instead of an empty result.
                await LogError(error, "Expense/Search", clientId, clientUserId, model);
                return null;
            }
        }
    }
}
