/*
 * Moves an amount between two lockers of a client by recording a pair of linked money
 * transactions: an outgoing row (Out) on the source locker and an incoming row (In) on the target,
 * each pointing at the other through RelatedClientMoneyTransactionId. Insert builds the pair, Edit
 * rewrites amount, notes and date on both sides, and Delete unlinks and removes both. Each method
 * runs in one database transaction on the inherited SqlContext. It returns true after commit and
 * null when a row is not found or an exception is caught; caught exceptions are also rolled back
 * and logged.
 */
using AutoMapper;
using ClientModel.ClientSection;
using Core.Enum.Table;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.ClientSection;
using Mongo;
using MongoDB.Driver;

namespace ClientService.ClientSection
{
    public class ClientMoneyTransferService : BaseService, IClientMoneyTransferService
    {
        public ClientMoneyTransferService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }
        /// <summary>
        /// Only the source row is scoped by clientId; it must be linked and of type HwaleMossarfeh,
        /// and its partner is reached by following its RelatedClientMoneyTransactionId.
        /// </summary>
        public async Task<bool?> Delete(int clientMoneyTransactionId, int clientId, string? clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                //from
                ClientMoneyTransaction? from = await db.ClientMoneyTransactions.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ClientMoneyTransactionId == clientMoneyTransactionId && s.RelatedClientMoneyTransactionId != null && s.TransactionTypeId == ClientMoneyTransactionTypeEnum.HwaleMossarfeh);
                if (from == null)
                {
                    await transaction.RollbackAsync();
                    return null;
                }
                //to
                ClientMoneyTransaction? to = await db.ClientMoneyTransactions.FirstOrDefaultAsync(s => s.ClientMoneyTransactionId == from.RelatedClientMoneyTransactionId && s.RelatedClientMoneyTransactionId != null && s.TransactionTypeId == ClientMoneyTransactionTypeEnum.HwaleMossarfeh);
                if (to == null)
                {
                    await transaction.RollbackAsync();
                    return null;
                }
                // Both links are cleared and saved first, so neither row still references the
                // other when the removals are saved.
                from.RelatedClientMoneyTransactionId = null;
                to.RelatedClientMoneyTransactionId = null;
                await db.SaveChangesAsync();
                db.ClientMoneyTransactions.Remove(from);
                db.ClientMoneyTransactions.Remove(to);
                await db.SaveChangesAsync();
                // Commit comes only after both saves, so any exception before it rolls back and
                // neither row disappears on its own.
                await transaction.CommitAsync();
                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await LogError(ex, "ClientMoneyTransfer/Delete", clientId, clientUserId, (clientMoneyTransactionId));
                return null;
            }
            finally
            {
                transaction?.Dispose();
            }
        }
        /// <summary>
        /// The model names both row ids; the source must belong to the client, carry Out &gt; 0,
        /// sit on ClientLockerFrom and be linked.
        /// </summary>
        public async Task<bool?> Edit(ClientMoneyTransferViewModel model, int clientId, string? clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                //from
                ClientMoneyTransaction? from = await db.ClientMoneyTransactions.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ClientMoneyTransactionId == model.ClientMoneyTransactionFromId && s.Out > 0 && s.ClientLockerId == model.ClientLockerFrom && s.RelatedClientMoneyTransactionId != null);
                if (from == null)
                {
                    await transaction.RollbackAsync();
                    return null;
                }
                // The same Amount goes to Out here and to In on the target, keeping both sides of
                // the pair equal.
                from.Out = model.Amount;
                from.Notes = model.Notes;
                from.TransactionDate = model.TransactionDate;
                // Set2M's return value replaces the tracked entity reference.
                from = Set2M(from, clientUserId);
                //to
                ClientMoneyTransaction? to = await db.ClientMoneyTransactions.FirstOrDefaultAsync(s => s.ClientMoneyTransactionId == model.ClientMoneyTransactionToId && s.In > 0 && s.ClientLockerId == model.ClientLockerTo && s.RelatedClientMoneyTransactionId == from.ClientMoneyTransactionId);
                if (to == null)
                {
                    await transaction.RollbackAsync();
                    return null;
                }
                to.In = model.Amount;
                to.Notes = model.Notes;
                to.TransactionDate = model.TransactionDate;
                to = Set2M(to, clientUserId);
                // One save writes both sides' changes together.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await LogError(ex, "ClientMoneyTransfer/Edit", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                transaction?.Dispose();
            }
        }
        public async Task<bool?> Insert(ClientMoneyTransferViewModel model, int clientId, string? clientUserId)
        {
            // Rejects the transfer before any transaction opens, e.g. ClientLockerFrom =
            // ClientLockerTo = 3, or Amount = 0.
            if (model.ClientLockerFrom == model.ClientLockerTo || model.Amount <= 0)
            {
                return null;
            }
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // واریز از
                ClientMoneyTransaction from = new()
                {
                    ClientBranchId = model.ClientBranchId,
                    Notes = model.Notes,
                    TransactionDate = model.TransactionDate,
                    ClientLockerId = model.ClientLockerFrom,
                    TransactionTypeId = ClientMoneyTransactionTypeEnum.HwaleMossarfeh,
                    Out = model.Amount
                };
                // Set4C is awaited and its return value is the entity that gets added.
                from = await Set4C(from, clientId, clientUserId);
                await db.ClientMoneyTransactions.AddAsync(from);
                // Saving the source first gives it the ClientMoneyTransactionId that the target
                // stores as its RelatedClientMoneyTransactionId.
                await db.SaveChangesAsync();
                // واریز به
                ClientMoneyTransaction to = new()
                {
                    ClientBranchId = model.ClientBranchId,
                    Notes = model.Notes,
                    TransactionDate = model.TransactionDate,
                    ClientLockerId = model.ClientLockerTo,
                    TransactionTypeId = ClientMoneyTransactionTypeEnum.HwaleMossarfeh,
                    In = model.Amount,
                    RelatedClientMoneyTransactionId = from.ClientMoneyTransactionId
                };
                to = await Set4C(to, clientId, clientUserId);
                await db.ClientMoneyTransactions.AddAsync(to);
                await db.SaveChangesAsync();
                // The back-link can only be set once the target is saved and has its id; this
                // third save completes the two-way link.
                from.RelatedClientMoneyTransactionId = to.ClientMoneyTransactionId;
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                return true;
            }
            catch (Exception ex)
            {
                // Rollback also discards the earlier saves, so a failure after the first insert
                // leaves no half-built pair.
                await transaction.RollbackAsync();
                await LogError(ex, "ClientMoneyTransfer/Insert", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                transaction?.Dispose();
            }
        }
    }
}
