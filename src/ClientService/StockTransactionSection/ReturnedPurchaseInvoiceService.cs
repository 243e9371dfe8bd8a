/*
 * Records goods sent back to a supplier against an earlier purchase invoice and keeps three side
 * records in step with each returned invoice: a supplier money transaction, supplier statistics,
 * and a stock log plus stock statistics. Insert, Edit and Delete change the relational rows and
 * the money transaction inside one database transaction, commit, and only then call the stock and
 * supplier helpers. GenerateStockItemList turns the stored returned items into stock movements for
 * those helpers. The validation helpers run before any row is written, so a bad date or an
 * over-return throws and rolls back. Reads come back as anonymous projections that pair an invoice
 * with its sibling returns.
 */
using AutoMapper;
using ClientModel.StockTransactionSection.Invoice;
using ClientService.StockTransactionSection.Helper;
using Core.Helper;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Model;
using Model.StockTransactionSection.Invoice;
using MongoDB.Driver;

namespace ClientService.StockTransactionSection;

/// <summary>
/// Service for returned purchase invoices; the generic arguments pair the entity with its view
/// model for the base class.
/// </summary>
public class ReturnedPurchaseInvoiceService
    : BaseBusinessService<ReturnedPurchaseInvoice, ReturnedPurchaseInvoiceViewModel>, IReturnedPurchaseInvoiceService
{
    #region 1- Prop
    /// <summary>
    /// Writes and rewrites the per-document stock movement log, keyed by type and invoice id.
    /// </summary>
    IStockTransactionLogHelper stockTransactionLogHelper;
    /// <summary>
    /// Recomputes a supplier's statistics after any change to a return.
    /// </summary>
    SupplierSection.Helper.ISuppliersStatisticsHelper suppliersStatisticsHelper;
    /// <summary>
    /// Applies stock movements to stock statistics, with a sign given by the caller.
    /// </summary>
    IStockTransactionStatisticsHelper stockTransactionStatisticsHelper;

    /// <summary>
    /// Log type key passed to every stockTransactionLogHelper call, so log entries from this
    /// service can be found again by Update and Delete.
    /// </summary>
    readonly string type;
    /// <summary>
    /// Direction of stock movement for a return: -1 because returned goods leave the stock. Passing
    /// inOutType * -1 (that is +1) undoes an earlier application.
    /// </summary>
    readonly int inOutType;
    #endregion

    public ReturnedPurchaseInvoiceService(SqlContext db, IMapper mapper, Mongo.IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient
        , IStockTransactionLogHelper stockTransactionLogHelper
        , SupplierSection.Helper.ISuppliersStatisticsHelper suppliersStatisticsHelper
        , IStockTransactionStatisticsHelper stockTransactionStatisticsHelper) : base(db, mapper, mongoDBSettings, mongoClient)
    {
        this.stockTransactionLogHelper = stockTransactionLogHelper;
        this.suppliersStatisticsHelper = suppliersStatisticsHelper;
        this.stockTransactionStatisticsHelper = stockTransactionStatisticsHelper;

        // Fixed for the service's lifetime; the log helper identifies this document kind by this
        // value.
        type = global::Mongo.Precalculated.StockTransaction.StockTransactionLogTypeEnum.ReturnedPurchaseInvoice;
        // Kept as a field so the apply (-1) and undo (+1) calls in Edit and Delete stay opposite
        // in sign.
        inOutType = -1;
    }

    #region 2- CURD BASIC Methods
    /// <summary>
    /// Listing every returned invoice is blocked; callers are expected to use Search, which pages
    /// results.
    /// </summary>
    public override Task<List<ReturnedPurchaseInvoiceViewModel>> GetAll(int clientId, string clientUserId)
    {
        throw new Exception("you're not allowed to call this function");
    }
    /// <summary>
    /// Returns the GetById projection of the new invoice, or null when there are no items or when
    /// any step throws (the error is logged, not rethrown).
    /// </summary>
    public async Task<object?> Insert(ReturnedPurchaseInvoiceViewModel model, int clientId, string clientUserId)
    {
        // An empty return is refused before a transaction is opened, so nothing is written.
        if (model.ReturnedPurchaseInvoiceItem.Count == 0)
            return null;

        // The invoice, its items and the supplier money transaction are saved under this one
        // transaction.
        IDbContextTransaction transaction = db.Database.BeginTransaction();
        try
        {
            // Throws if the purchase invoice is missing for this client or if the return date is
            // earlier than the purchase date.
            await ReturnedPurchaseInvoiceValidation(model, clientId);

            var bill = Mapper.Map<ReturnedPurchaseInvoice>(model);
            bill = await Set4C<ReturnedPurchaseInvoice>(bill, clientId, clientUserId);
            // The mapped item collection is replaced by one built below, so only items that pass
            // validation and carry server-set fields are saved.
            bill.ReturnedPurchaseInvoiceItem = new List<ReturnedPurchaseInvoiceItem>();

            int i = 0;
            // Item codes are numbered one after another from the next free code: with nxt 40 and
            // three items the codes are 40, 41 and 42.
            int nxt = await NextCode<ReturnedPurchaseInvoiceItem>(clientId);

            foreach (var item in model.ReturnedPurchaseInvoiceItem)
            {
                // Throws when this count is more than what is still returnable on that purchase
                // line. Example: 10 bought and 6 returned on other returns leaves 4, so a count of
                // 5 throws.
                await ReturnedPurchaseInvoiceItemValidation(item.Count, item.PurchaseInvoiceItemId, model.PurchaseInvoiceId, bill.ReturnedPurchaseInvoiceId);
                var r = Mapper.Map<ReturnedPurchaseInvoiceItem>(item);

                r.ClientId = clientId;
                r.ReturnedPurchaseInvoiceId = bill.ReturnedPurchaseInvoiceId;
                r.CreatedDate = DateTime.UtcNow;
                r.CreatedId = clientUserId;
                r.Code = nxt + i;
                r.ReturnedPurchaseInvoice = bill;

                bill.ReturnedPurchaseInvoiceItem.Add(r);
                i++;
            }
            // Total is the sum of Count * ItemPrice over the request items, e.g. 2 at 5 and 3 at 4
            // gives 22; no discount is applied here.
            bill.Total = model.ReturnedPurchaseInvoiceItem.Select(item => item.Count * item.ItemPrice).Sum();

            await db.ReturnedPurchaseInvoices.AddAsync(bill);
            // Saved before the money transaction so the invoice has its id for
            // SupplierMoneyTransaction to link to.
            await db.SaveChangesAsync();

            // Adds an Out entry equal to the return total to the supplier's money record, within
            // the same transaction.
            await SupplierMoneyTransaction(bill);

            // Work after this commit is outside the transaction: if it throws, the catch finds no
            // current transaction to roll back, logs, and returns null while the saved invoice
            // stays.
            await transaction.CommitAsync();
            await transaction.DisposeAsync();

            // Loaded again to get the supplier and the stock the goods came from, which the return
            // itself does not hold.
            var invoice = await db.PurchaseInvoices.Where(s => s.PurchaseInvoiceId == model.PurchaseInvoiceId && s.ClientId == clientId).FirstOrDefaultAsync()
                ?? throw new Exception("Purchase Invoice Not Found");

            await suppliersStatisticsHelper.Update(invoice.SupplierId, clientId, clientUserId);

            // Built from the saved rows, so each item's product, unit and expiration come from its
            // purchase line.
            var list = await GenerateStockItemList(bill.ReturnedPurchaseInvoiceId, clientId);
            await stockTransactionLogHelper.Insert(type, bill.ReturnedPurchaseInvoiceId, invoice.ClientStockId, bill.ReleaseDate, list, clientId, clientUserId);

            // Applies the returned quantities with inOutType -1, taking them out of the purchase
            // invoice's stock.
            await stockTransactionStatisticsHelper.UpdateStatistics(list, inOutType, invoice.ClientStockId, clientId, clientUserId);

            return await GetById(bill.ReturnedPurchaseInvoiceId, clientId, clientUserId);
        }
        catch (Exception ex)
        {
            // Rollback only while a transaction is still open; after a commit there is nothing to
            // undo.
            if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
            await transaction.DisposeAsync();
            await LogError(ex, GetType().Name + "/Insert", clientId, clientUserId, model);
            return null;
        }
        finally
        {
            if (transaction is not null)
                transaction.Dispose();
        }
    }
    /// <summary>
    /// Replaces the base Edit for this type. The invoice's existing stock movement is first undone,
    /// the rows are edited, then the new movement is applied; reversed tracks whether the undo has
    /// been done so a failure can put the old movement back.
    /// </summary>
    public new async Task<object?> Edit(ReturnedPurchaseInvoiceViewModel model, int clientId, string clientUserId)
    {
        // A missing id or an empty item list returns null before anything is loaded or changed.
        if (model.ReturnedPurchaseInvoiceId == null || model.ReturnedPurchaseInvoiceItem == null || model.ReturnedPurchaseInvoiceItem.Count == 0)
            return null;

        // Loaded before the transaction and outside the try, so a missing invoice throws to the
        // caller without being logged here.
        var data = await db.ReturnedPurchaseInvoices.Include(s => s.ReturnedPurchaseInvoiceItem).ThenInclude(s => s.PurchaseInvoiceItem).Include(s => s.PurchaseInvoice)
            .Where(s => s.ClientId == clientId && s.ReturnedPurchaseInvoiceId == model.ReturnedPurchaseInvoiceId)
            .FirstOrDefaultAsync() ?? throw new Exception("Returned Purchase Invoice Not Found");

        IDbContextTransaction transaction = db.Database.BeginTransaction();
        var reversed = false;
        try
        {
            await ReturnedPurchaseInvoiceValidation(model, clientId);

            var list = await GenerateStockItemList(data.ReturnedPurchaseInvoiceId, clientId);
            // Undoes the current stock effect with +1 (inOutType * -1), using the items as stored
            // before this edit.
            await stockTransactionStatisticsHelper.UpdateStatistics(list, inOutType * -1, data.PurchaseInvoice!.ClientStockId, clientId, clientUserId);
            // From here on, a failure must reapply the old movement, which the catch does.
            reversed = true;

            // The two item collections are named in skipedProperty before base.Edit, and the loop
            // below writes the items itself.
            skipedProperty.AddRange(new string[] { "ReturnedPurchaseInvoiceItem", "ReturnedPurchaseInvoiceItem_Delete" });

            // Base edit writes the invoice header; a null result or a missing id is turned into an
            // exception so the transaction rolls back.
            var bill = await base.Edit(model, clientId, clientUserId);
            if (bill is null || bill.ReturnedPurchaseInvoiceId == null)
                throw new Exception("Base Edit Failed Returned Purchase Invoice");

            foreach (var item in model.ReturnedPurchaseInvoiceItem)
            {
                // The current invoice id is passed so its own stored counts are left out of the
                // already-returned sum and the item is checked against its new count.
                await ReturnedPurchaseInvoiceItemValidation(item.Count, item.PurchaseInvoiceItemId, model.PurchaseInvoiceId, data.ReturnedPurchaseInvoiceId);

                // Looked up under this invoice and client only, so an item id from another invoice
                // is treated as new and added.
                var r = await db.ReturnedPurchaseInvoiceItems.Where(s => s.ClientId == clientId
                    && s.ReturnedPurchaseInvoiceId == data.ReturnedPurchaseInvoiceId && s.ReturnedPurchaseInvoiceItemId == item.ReturnedPurchaseInvoiceItemId)
                    .FirstOrDefaultAsync();

                // No matching row: the request item is mapped and saved as a new line of this
                // invoice.
                if (r is null)
                {
                    // Add
                    r = Mapper.Map<ReturnedPurchaseInvoiceItem>(item);
                    r.ReturnedPurchaseInvoiceId = data.ReturnedPurchaseInvoiceId;
                    r = await Set4C<ReturnedPurchaseInvoiceItem>(r, clientId, clientUserId);

                    await db.ReturnedPurchaseInvoiceItems.AddAsync(r);
                    await db.SaveChangesAsync();
                }
                else
                {
                    // Edit
                    r.Count = item.Count;
                    r.Notes = item.Notes;
                    r.ItemPrice = item.ItemPrice;
                    r = Set2M(r, clientUserId);

                    await db.SaveChangesAsync();
                }
            }
            // Ids listed for removal that do not match a line of this invoice are skipped without
            // error.
            if (model.ReturnedPurchaseInvoiceItem_Delete is not null && model.ReturnedPurchaseInvoiceItem_Delete.Count > 0)
            {
                foreach (var item in model.ReturnedPurchaseInvoiceItem_Delete)
                {
                    var r = await db.ReturnedPurchaseInvoiceItems.Where(s => s.ClientId == clientId
                    && s.ReturnedPurchaseInvoiceId == data.ReturnedPurchaseInvoiceId && s.ReturnedPurchaseInvoiceItemId == item)
                    .FirstOrDefaultAsync();
                    if (r is not null)
                    {
                        db.ReturnedPurchaseInvoiceItems.Remove(r);
                    }
                }
            }

            // Total is recomputed from the request items only, so removed lines do not count; both
            // the tracked entity and the returned header get it.
            data.Total = bill.Total = model.ReturnedPurchaseInvoiceItem.Select(item => item.Count * item.ItemPrice).Sum();
            await db.SaveChangesAsync();


            // At most one money transaction is expected per return; it is updated in place, or
            // created if it does not exist yet.
            var moneyTransaction = await db.SupplierMoneyTransactions.Where(a => a.ClientId == clientId && a.ReturnedPurchaseInvoiceId == model.ReturnedPurchaseInvoiceId).FirstOrDefaultAsync();
            if (moneyTransaction == null)
            {
                await SupplierMoneyTransaction(data);
            }
            else
            {
                // The supplier's Out amount and transaction date follow the edited total and
                // release date.
                moneyTransaction.Out = bill.Total;
                moneyTransaction.ModifiedDate = DateTime.UtcNow;
                moneyTransaction.ModifiedId = clientUserId;
                moneyTransaction.TransactionDate = bill.ReleaseDate;
            }
            await db.SaveChangesAsync();

            await transaction.CommitAsync();
            await transaction.DisposeAsync();

            // Rebuilt after the commit so the stock log and statistics see the items as now
            // stored.
            list = await GenerateStockItemList(data.ReturnedPurchaseInvoiceId, clientId);
            await suppliersStatisticsHelper.Update(data.PurchaseInvoice!.SupplierId, clientId, clientUserId);
            await stockTransactionLogHelper.Update(type, data.ReturnedPurchaseInvoiceId, data.PurchaseInvoice!.ClientStockId, bill.ReleaseDate, await GenerateStockItemList(data.ReturnedPurchaseInvoiceId, clientId), clientId, clientUserId);
            // Applies the new movement with -1, completing the undo and redo begun above.
            await stockTransactionStatisticsHelper.UpdateStatistics(list, inOutType, data.PurchaseInvoice!.ClientStockId, clientId, clientUserId);
            // Cleared only after the new movement is applied, so a failure before this point still
            // restores the old one in the catch.
            reversed = false;

            return await GetById(data.ReturnedPurchaseInvoiceId, clientId, clientUserId);
        }
        catch (Exception ex)
        {
            if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
            await transaction.DisposeAsync();

            // After rollback the stored items are the ones from before the edit again, so applying
            // them with -1 restores the stock as it was.
            if (reversed)
            {
                var list = await GenerateStockItemList(data.ReturnedPurchaseInvoiceId, clientId);
                await stockTransactionStatisticsHelper.UpdateStatistics(list, inOutType, data.PurchaseInvoice!.ClientStockId, clientId, clientUserId);
            }

            await LogError(ex, GetType().Name + "/Edit", clientId, clientUserId, model);
            return null;
        }
        finally
        {
            if (transaction is not null)
                transaction.Dispose();
        }
    }
    /// <summary>
    /// Returns true on success; on any exception it rolls back if possible, logs, and returns
    /// false.
    /// </summary>
    public override async Task<bool> Delete(int id, int clientId, string clientUserId)
    {
        IDbContextTransaction transaction = db.Database.BeginTransaction();
        try
        {
            // Items and the purchase invoice are loaded with it: the items for RemoveRange, the
            // purchase invoice for the supplier and stock used after the commit.
            var data = await db.ReturnedPurchaseInvoices.Include(s => s.ReturnedPurchaseInvoiceItem).ThenInclude(s => s.PurchaseInvoiceItem).Include(s => s.PurchaseInvoice)
                .Where(s => s.ClientId == clientId && s.ReturnedPurchaseInvoiceId == id)
                .FirstOrDefaultAsync() ?? throw new Exception("Returned Purchase Invoice Not Found");

            // Must be built before the rows are removed, since it reads the stored items; it is
            // used after the commit to undo the stock movement.
            var list = await GenerateStockItemList(id, clientId);

            #region Delete All Log
            // The linked supplier money transaction is removed in the same save, so the supplier's
            // record no longer shows this return.
            var r = await db.SupplierMoneyTransactions.Where(s => s.ClientId == clientId && s.ReturnedPurchaseInvoiceId == id)
            .FirstOrDefaultAsync();
            if (r is not null)
            {
                db.SupplierMoneyTransactions.Remove(r);
            }
            #endregion

            // Items are removed explicitly together with their invoice in one SaveChanges.
            db.ReturnedPurchaseInvoiceItems.RemoveRange(data.ReturnedPurchaseInvoiceItem!);
            db.ReturnedPurchaseInvoices.Remove(data);
            await db.SaveChangesAsync();
            await transaction.CommitAsync();
            await transaction.DisposeAsync();

            // The in-memory entity still holds its purchase invoice after removal, so the supplier
            // and stock ids can be read.
            await suppliersStatisticsHelper.Update(data.PurchaseInvoice!.SupplierId, clientId, clientUserId);
            // Adds the returned quantities back to the stock with +1.
            await stockTransactionStatisticsHelper.UpdateStatistics(list, inOutType * -1, data.PurchaseInvoice!.ClientStockId, clientId, clientUserId);
            await stockTransactionLogHelper.Delete(type, id, clientId, clientUserId);

            return true;
        }
        catch (Exception ex)
        {
            if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
            await transaction.DisposeAsync();
            await LogError(ex, GetType().Name + "/Delete", clientId, clientUserId, id);
            return false;
        }
        finally
        {
            if (transaction is not null)
                transaction.Dispose();
        }
    }
    /// <summary>
    /// Returns an anonymous object with the requested return as returned and the purchase invoice's
    /// other returns as returnedPurchaseInvoice, or null when the id is not found for this client
    /// or the query throws.
    /// </summary>
    public async Task<object?> GetById(int id, int clientId, string clientUserId)
    {
        try
        {
            // The Include chains sit in front of a Select projection; the projection decides which
            // related data is read.
            var returned = await db.ReturnedPurchaseInvoices.Include(s => s.PurchaseInvoice).ThenInclude(s => s.Supplier).Include(s => s.PurchaseInvoice).ThenInclude(s => s.PurchaseInvoiceItem).ThenInclude(s => s.Product).Include(s => s.PurchaseInvoice).ThenInclude(s => s.PurchaseInvoiceItem).ThenInclude(s => s.ProductUnit).ThenInclude(s => s.Unit).Include(s => s.ReturnedPurchaseInvoiceItem).ThenInclude(s => s.PurchaseInvoiceItem).Include(s => s.PurchaseInvoice).ThenInclude(s => s.PurchaseInvoiceItem).ThenInclude(s => s.ReturnedPurchaseInvoiceItem)
            .Where(s => s.ClientId == clientId && s.ReturnedPurchaseInvoiceId == id)
            .Select(s => new
            {
                s.ReturnedPurchaseInvoiceId,
                s.Code,
                s.PurchaseInvoiceId,
                s.ReleaseDate,
                s.Notes,
                s.Total,
                PurchaseInvoice = new
                {
                    s.PurchaseInvoiceId,
                    s.PurchaseInvoice!.Code,
                    s.PurchaseInvoice.ReleaseDate,
                    s.PurchaseInvoice.Notes,
                    s.PurchaseInvoice.Total,
                    Supplier = s.PurchaseInvoice.Supplier!.Name,
                    s.PurchaseInvoice.Supplier.SupplierId,
                    PurchaseInvoiceItem = s.PurchaseInvoice.PurchaseInvoiceItem!.Select(m => new
                    {
                        m.PurchaseInvoiceItemId,
                        m.Code,
                        m.ProductId,
                        Product = m.Product!.Name,
                        Unit = m.ProductUnit!.Unit!.Name,
                        m.Product.BarCode,
                        m.ProductUnitId,
                        m.Count,
                        UsedCount = m.ReturnedPurchaseInvoiceItem!.Sum(x => x.Count),
                        m.ItemPrice,
                        m.ItemDiscount,
                        m.Notes,
                        m.ExpirationDate
                    })
                },
                ReturnedPurchaseInvoiceItem = s.ReturnedPurchaseInvoiceItem!.Select(m => new
                {
                    m.ReturnedPurchaseInvoiceItemId,
                    m.Code,
                    m.PurchaseInvoiceItemId,
                    m.Count,
                    m.ItemPrice,
                    m.Notes,
                    PurchaseInvoiceItem = new
                    {
                        m.PurchaseInvoiceItem!.PurchaseInvoiceItemId,
                        m.PurchaseInvoiceItem.Code,
                        m.PurchaseInvoiceItem.ProductId,
                        m.PurchaseInvoiceItem.ProductUnitId,
                        m.PurchaseInvoiceItem.Count,
                        m.PurchaseInvoiceItem.ItemPrice,
                        m.PurchaseInvoiceItem.ItemDiscount,
                        m.PurchaseInvoiceItem.Notes,
                        m.PurchaseInvoiceItem.ExpirationDate
                    }
                }),
                ReturnedPurchaseInvoiceItem_Delete = new List<object>()
            }).FirstOrDefaultAsync();

            if (returned is null)
                return null;

            // Every other return of the same purchase invoice, excluding this one.
            var otherReturns = await db.ReturnedPurchaseInvoices.Include(s => s.PurchaseInvoice)
                .Where(s => s.PurchaseInvoice!.PurchaseInvoiceId == returned.PurchaseInvoiceId && s.ClientId == clientId && s.ReturnedPurchaseInvoiceId != id)
                .Select(s => new
                {
                    s.ReturnedPurchaseInvoiceId,
                    s.Code,
                    s.PurchaseInvoiceId,
                    s.ReleaseDate,
                    s.Notes,
                    s.Total
                }).ToListAsync();

            var result = new
            {
                returned,
                returnedPurchaseInvoice = otherReturns
            };
            return result;
        }
        catch (Exception ex)
        {
            await LogError(ex, GetType().Name + "/GetObjectById", clientId, clientUserId, id);
            return null;
        }
    }

    #endregion

    #region 3- Methods
    /// <summary>
    /// Looks up a purchase invoice by its code within a branch and returns it with all returns
    /// already made against it, as a starting point for a new return. On a missing invoice or any
    /// error it logs and returns null.
    /// </summary>
    public async Task<object> CheckReturnedPurchaseInvoice(int purchaseInvoiceCode, int clientBranchId, int clientId, string clientUserId)
    {
        try
        {
            // Matched on code, client and branch, because codes are compared only within that
            // scope here.
            var purchaseInvoice = await db.PurchaseInvoices.Include(s => s.PurchaseInvoiceItem).ThenInclude(s => s.ReturnedPurchaseInvoiceItem).Include(s => s.Supplier).Include(s => s.PurchaseInvoiceItem).ThenInclude(s => s.Product).ThenInclude(s => s.ProductUnit).ThenInclude(s => s.Unit).Include(s => s.PurchaseInvoiceItem).ThenInclude(s => s.ProductUnit).ThenInclude(s => s.Unit)
                    .Where(s => s.Code == purchaseInvoiceCode && s.ClientId == clientId && s.ClientBranchId == clientBranchId)
                    .Select(s => new
                    {
                        s.PurchaseInvoiceId,
                        s.Code,
                        s.ReleaseDate,
                        s.Notes,
                        s.Total,
                        Supplier = s.Supplier!.Name,
                        PurchaseInvoiceItem = s.PurchaseInvoiceItem.Select(s => new
                        {
                            s.PurchaseInvoiceItemId,
                            s.Code,
                            s.ProductId,
                            Product = s.Product.Name,
                            Unit = s.ProductUnit!.Unit!.Name,
                            s.ProductUnitId,
                            s.Count,
                            UsedCount = s.ReturnedPurchaseInvoiceItem.Sum(x => x.Count),
                            s.ItemPrice,
                            s.ItemDiscount,
                            s.Notes,
                            s.ExpirationDate
                        })
                    })
                .FirstOrDefaultAsync() ?? throw new Exception("PurchaseInvoice Not Found");

            // Lists every return of this purchase invoice, with no id excluded because no return
            // is being edited.
            var returned = await db.ReturnedPurchaseInvoices.Include(s => s.PurchaseInvoice)
                .Where(s => s.PurchaseInvoiceId == purchaseInvoice.PurchaseInvoiceId && s.ClientId == clientId)
                .Select(s => new
                {
                    s.ReturnedPurchaseInvoiceId,
                    s.Code,
                    s.PurchaseInvoiceId,
                    s.ReleaseDate,
                    s.Notes,
                    s.Total
                })
                .ToListAsync();


            var result = new
            {
                returned,
                purchaseInvoice
            };

            return result;
        }
        catch (Exception ex)
        {
            await LogError(ex, GetType().Name + "/CheckReturnedPurchaseInvoice", clientId, clientUserId, purchaseInvoiceCode);
            return null!;
        }
    }
    /// <summary>
    /// Filters returns by notes, supplier, code and release date range and returns one page plus
    /// the full match count; on error it logs and returns null.
    /// </summary>
    public async Task<SearchResponseViewModel> Search(ReturnedPurchaseInvoiceSearchModel model, int clientId, string clientUserId)
    {
        try
        {
            // The from date is given a time of 0,0,0,0 and the to date 23,59,59,0, so both ends of
            // the range take in the whole day.
            model.DateFrom = DateTimeHelper.ChangeTime(model.DateFrom, 0, 0, 0, 0);
            model.DateTo = DateTimeHelper.ChangeTime(model.DateTo, 23, 59, 59, 0);

            // Each filter applies only when its value is given; null or empty values match
            // everything.
            var query = db.ReturnedPurchaseInvoices.Include(s => s.PurchaseInvoice).ThenInclude(s => s.Supplier).AsNoTracking().Where(s => s.ClientId == clientId
                && (string.IsNullOrEmpty(model.Notes) || CustomDBFunction.ReplaceAndLower(s.Notes) == CustomDBFunction.ReplaceAndLower(model.Notes))
                && (model.SupplierId == null || s.PurchaseInvoice!.SupplierId == model.SupplierId)
                && (model.Code == null || s.Code == model.Code)
                && (model.DateFrom == null || s.ReleaseDate >= model.DateFrom)
                && (model.DateTo == null || s.ReleaseDate <= model.DateTo)
            );

            // Newest codes come first, and the order is fixed before Skip and Take so paging is
            // stable.
            var orderedQuery = query.OrderByDescending(s => s.Code);

            var res = new SearchResponseViewModel();
            // Counted before paging, so Total is the number of all matches and not the page size.
            res.Total = await orderedQuery.CountAsync();

            var r = await orderedQuery.Select(s => new
            {
                s.ReturnedPurchaseInvoiceId,
                s.Notes,
                s.Code,
                s.ReleaseDate,
                s.Total,
                PurchaseInvoice = new
                {
                    s.PurchaseInvoiceId,
                    s.PurchaseInvoice!.Code,
                    s.PurchaseInvoice.ReleaseDate,
                    s.PurchaseInvoice.SupplierId,
                    SupplierCode = s.PurchaseInvoice.Supplier!.Code,
                    SupplierName = s.PurchaseInvoice.Supplier.Name
                }
            }).Skip(model.Skip).Take(model.Take).ToListAsync();

            res.Data = r;

            return res;
        }
        catch (Exception ex)
        {
            await LogError(ex, GetType().Name + "/Search", clientId, clientUserId, model);
            return null!;
        }
    }

    /// <summary>
    /// Rewrites the stock log entry of every return for this client from its stored items; stock
    /// statistics and money transactions are not touched.
    /// </summary>
    public async Task RebuildLog(int clientId, string clientUserId)
    {
        try
        {
            var list = await db.ReturnedPurchaseInvoices.Include(s => s.ReturnedPurchaseInvoiceItem).Where(s => s.ClientId == clientId).Include(s => s.PurchaseInvoice)
                .ToListAsync();

            // The catch is outside the loop, so the first failure ends the rebuild; entries
            // already rewritten stay.
            foreach (var item in list)
            {
                await stockTransactionLogHelper.Update(type, item.ReturnedPurchaseInvoiceId, item.PurchaseInvoice!.ClientStockId, item.ReleaseDate,
                    await GenerateStockItemList(item.ReturnedPurchaseInvoiceId, clientId), clientId, clientUserId);
            }
        }
        catch (Exception ex)
        {
            await LogError(ex, GetType().Name + "/RebuildLog", clientId, clientUserId, null);
        }
    }
    #endregion

    #region Helper
    /// <summary>
    /// Adds the supplier money entry for a return, taking the supplier and branch from its purchase
    /// invoice and the amount and audit fields from the return, and returns the SaveChanges count.
    /// The caller's transaction, if any, covers it.
    /// </summary>
    async Task<int> SupplierMoneyTransaction(ReturnedPurchaseInvoice model)
    {
        // Throws if the purchase invoice is missing; inside Insert or Edit this rolls back the
        // whole operation.
        var data = await db.PurchaseInvoices.Where(s => s.PurchaseInvoiceId == model.PurchaseInvoiceId && s.ClientId == model.ClientId).FirstOrDefaultAsync()
            ?? throw new Exception("It is not possible ... purchase invoice not found");

        var moneyTransaction = new global::Model.SupplierSection.SupplierMoneyTransaction
        {
            // A return reduces what is owed to the supplier, so the total goes to Out and In stays
            // 0.
            SupplierId = data.SupplierId,
            In = 0,
            Out = model.Total,
            Code = await NextCode<global::Model.SupplierSection.SupplierMoneyTransaction>(model.ClientId),
            ClientId = model.ClientId,
            CreatedDate = model.CreatedDate,
            CreatedId = model.CreatedId,
            ModifiedId = model.ModifiedId,
            ModifiedDate = model.ModifiedDate,
            TransactionDate = model.ReleaseDate,
            ClientBranchId = data.ClientBranchId,
            ReturnedPurchaseInvoice = model,
            ReturnedPurchaseInvoiceId = model.ReturnedPurchaseInvoiceId,
        };
        await db.SupplierMoneyTransactions.AddAsync(moneyTransaction);
        return await db.SaveChangesAsync();
    }

    /// <summary>
    /// Throws unless the purchase invoice exists for this client and the return is dated on or
    /// after it; the same date passes.
    /// </summary>
    async Task ReturnedPurchaseInvoiceValidation(ReturnedPurchaseInvoiceViewModel model, int clientId)
    {
        var purchase = await db.PurchaseInvoices.Where(s => s.PurchaseInvoiceId == model.PurchaseInvoiceId && s.ClientId == clientId).FirstOrDefaultAsync()
             ?? throw new Exception("It is not possible ... purchase invoice not found");

        if (purchase.ReleaseDate > model.ReleaseDate)
        {
            throw new Exception("Date of Returned Cannot be Smaller Than purchase invoice");
        }
    }
    /// <summary>
    /// Throws unless the purchase line belongs to the given purchase invoice and count does not
    /// exceed the bought count minus the counts on all other returns. Example: 10 bought and 7
    /// returned elsewhere lets a count up to 3 through.
    /// </summary>
    async Task ReturnedPurchaseInvoiceItemValidation(float count, int purchaseInvoiceItemId, int purchaseInvoiceId, int returnedPurchaseInvoiceId)
    {
        var purchase = await db.PurchaseInvoiceItems.Where(s => s.PurchaseInvoiceItemId == purchaseInvoiceItemId && s.PurchaseInvoiceId == purchaseInvoiceId).ToListAsync();
        // Lines of the invoice named by returnedPurchaseInvoiceId are left out of the sum, so an
        // edited return is not counted against itself.
        var returned = await db.ReturnedPurchaseInvoiceItems.Where(s => s.PurchaseInvoiceItemId == purchaseInvoiceItemId && s.ReturnedPurchaseInvoiceId != returnedPurchaseInvoiceId).SumAsync(s => s.Count);
        if (purchase == null || purchase.Count == 0 || count > purchase.Sum(s => s.Count) - returned)
            throw new Exception("It is not possible to return an item that is not on the purchase invoice");
    }

    /// <summary>
    /// Builds one stock movement per stored item of the return, in positive counts; callers choose
    /// the sign. Throws if the return is not found, and an invoice with no items gives an empty
    /// list.
    /// </summary>
    async Task<List<Core.Model.StockItemModel>> GenerateStockItemList(int id, int clientId)
    {
        // Read without tracking, so the entities that Edit and Delete are changing in the same
        // context are not affected.
        var data = await db.ReturnedPurchaseInvoices.AsNoTracking().Include(s => s.ReturnedPurchaseInvoiceItem).ThenInclude(s => s.PurchaseInvoiceItem).Where(s => s.ReturnedPurchaseInvoiceId == id && s.ClientId == clientId)
            .FirstOrDefaultAsync();

        if (data is null)
            throw new Exception("Returned Purchase Invoice Not Found");


        List<Core.Model.StockItemModel> list = new List<Core.Model.StockItemModel>();
        foreach (var item in data.ReturnedPurchaseInvoiceItem!)
        {
            // Count and notes come from the returned item; product, unit and expiration come from
            // the purchase line it returns, so the stock movement matches the stock that was
            // bought.
            var r = new Core.Model.StockItemModel
            {
                Count = item.Count,
                ProductId = item.PurchaseInvoiceItem!.ProductId,
                ExpirationDate = item.PurchaseInvoiceItem.ExpirationDate,
                ProductUnitId = item.PurchaseInvoiceItem.ProductUnitId,
                Notes = item.Notes
            };
            list.Add(r);
        }
        return list;
    }
    #endregion
}
