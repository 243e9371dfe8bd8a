using AutoMapper;
using Core.Helper;
using Core.Model;
using ClientPdfReports;
using Mongo.Precalculated.StockTransaction;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Model;
using Model.ClientSection;
using Model.ProductSection;
using Model.SupplierSection;
using Model.StockTransactionSection.Invoice;
using ClientModel.StockTransactionSection.Invoice;
using ClientService.SupplierSection.Helper;
using Mongo;
using MongoDB.Driver;
using ClientService.StockTransactionSection.Helper;

namespace ClientService.StockTransactionSection
{
    /// <summary>
    /// Purchase invoices add stock. Each write changes the invoice, its items and the supplier
    /// money transaction in one database transaction. Supplier statistics, the stock log and stock
    /// statistics are updated only after the commit.
    /// </summary>
    public class PurchaseInvoiceService : BaseBusinessService<PurchaseInvoice, PurchaseInvoiceViewModel>, IPurchaseInvoiceService
    {
        private ISuppliersStatisticsHelper suppliersStatisticsHelper;
        private IStockTransactionLogHelper stockTransactionLogHelper;
        private IStockTransactionStatisticsHelper stockTransactionStatisticsHelper;

        private readonly string type;
        private readonly int inOutType;

        public PurchaseInvoiceService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient, ISuppliersStatisticsHelper suppliersStatisticsHelper, IStockTransactionLogHelper stockTransactionLogHelper, IStockTransactionStatisticsHelper stockTransactionStatisticsHelper) : base(db, mapper, mongoDBSettings, mongoClient)
        {
            this.suppliersStatisticsHelper = suppliersStatisticsHelper;
            this.stockTransactionLogHelper = stockTransactionLogHelper;
            this.stockTransactionStatisticsHelper = stockTransactionStatisticsHelper;

            type = StockTransactionLogTypeEnum.PurchaseInvoice;
            // 1 means the items add quantity to the stock. Edit and Delete pass -1 * inOutType to
            // take the same quantities back out.
            inOutType = 1;
        }

        public override Task<List<PurchaseInvoiceViewModel>?> GetAll(int clientId, string clientUserId)
        {
            // Always throws. Listing goes through Search, which limits results by the user's
            // stocks and pages them.
            throw new Exception("you're not allowed to call this function");
        }

        public async Task<object?> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                // Filtering on ClientId means an id owned by another client returns null.
                // TotalAfterDiscount is always 0, and PurchaseInvoiceItem_Delete and SupplierObj
                // are always empty in this response.
                var data = await db.PurchaseInvoices.Where(s => s.ClientId == clientId && s.PurchaseInvoiceId == id).Include(s => s.Supplier).Include(s => s.PurchaseInvoiceItem).ThenInclude(s => s.ReturnedPurchaseInvoiceItem).Include(s => s.ReturnedPurchaseInvoice).Select(s => new
                {
                    s.PurchaseInvoiceId,
                    s.ClientStockId,
                    s.ClientBranchId,
                    s.Code,
                    s.SupplierId,
                    s.ReleaseDate,
                    s.DueDate,
                    s.Notes,
                    s.Total,
                    s.Discount,
                    TotalAfterDiscount = 0,
                    PurchaseInvoiceItem = s.PurchaseInvoiceItem.Select(m => new
                    {
                        m.PurchaseInvoiceItemId,
                        m.Code,
                        m.ProductId,
                        m.ProductUnitId,
                        m.Count,
                        m.ItemPrice,
                        m.ItemDiscount,
                        m.Notes,
                        m.ExpirationDate,
                        ReturnedPurchaseInvoiceItem = m.ReturnedPurchaseInvoiceItem.Select(y => new
                        {
                            y.Count,
                            y.ItemPrice,
                            y.Notes,
                            y.Code,
                            y.ReturnedPurchaseInvoiceItemId
                        })
                    }),
                    Supplier = s.Supplier.Name,
                    ReturnedPurchaseInvoice = s.ReturnedPurchaseInvoice.Select(x => new
                    {
                        x.ReleaseDate,
                        x.Total,
                        x.Notes,
                        x.Code,
                        x.ReturnedPurchaseInvoiceId
                    }),
                    PurchaseInvoiceItem_Delete = new List<object>(),
                    SupplierObj = new
                    {

                    }
                }).FirstOrDefaultAsync();

                if (data == null)
                {
                    // Not found returns null, the same value as on an exception, so callers cannot
                    // tell the two apart.
                    return null;
                }

                return data;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/" + "GetById", clientId, clientUserId, id);
                return null;
            }
        }

        public async Task<object?> Insert(PurchaseInvoiceViewModel model, int clientId, string clientUserId)
        {
            //Please note that there is a constraint in sql for min PurchaseInvoiceItem, so dont save
            if (model.PurchaseInvoiceItem.Count == 0) return null;

            //creating a database transaction makes you able to revert changes in case of failure
            var transaction = db.Database.BeginTransaction();
            try
            {
                // Anything thrown from here on is caught below: the transaction is rolled back and
                // the method returns null.
                await CheckClientUserClientStock(model.ClientStockId, clientUserId);
                ClientStock? clientStock = await db.ClientStocks.FirstOrDefaultAsync(x => x.ClientStockId == model.ClientStockId && x.ClientId == clientId);
                //map ViewModel data to database Model
                PurchaseInvoice bill = Mapper.Map<PurchaseInvoice>(model);

                //here you need to map PurchaseInvoiceItem also because the bill is still tracked by entity framework
                bill = await Set4C<PurchaseInvoice>(bill, clientId, clientUserId);
                // Items are rebuilt from the view model so each one gets client, code and audit
                // fields. Whatever the mapper put into the list is discarded.
                bill.PurchaseInvoiceItem = new List<PurchaseInvoiceItem>();
                bill.ClientBranchId = model.ClientBranchId;
                // Total is always recomputed from the items; a Total sent by the caller is
                // ignored. Discount is kept from the model.
                bill.Total = 0;
                int i = 0;

                // Read once, then incremented per item. For example, nxt 40 with three items gives
                // codes 40, 41 and 42.
                int nxt = await NextCode<PurchaseInvoiceItem>(clientId);

                if (model.PurchaseInvoiceItem != null && model.PurchaseInvoiceItem.Count > 0)
                {
                    foreach (var item in model.PurchaseInvoiceItem)
                    {
                        // CalculateItemTotal writes the derived discount or percentage back into
                        // item. It must run before the Map below so the mapped item carries those
                        // values.
                        bill.Total += CalculateItemTotal(item);

                        PurchaseInvoiceItem mappedPurchaseInvoiceItem = Mapper.Map<PurchaseInvoiceItem>(item);
                        mappedPurchaseInvoiceItem.ClientId = clientId;
                        // The invoice key may not be generated yet. The navigation set two lines
                        // below is what lets EF fill in the real key when it saves.
                        mappedPurchaseInvoiceItem.PurchaseInvoiceId = bill.PurchaseInvoiceId;
                        mappedPurchaseInvoiceItem.CreatedDate = DateTime.UtcNow;
                        mappedPurchaseInvoiceItem.CreatedId = clientUserId;
                        mappedPurchaseInvoiceItem.Code = nxt + i;
                        mappedPurchaseInvoiceItem.PurchaseInvoice = bill; //this is a trick to order save changes
                        bill.PurchaseInvoiceItem.Add(mappedPurchaseInvoiceItem);
                        // A product missing for this client aborts the whole insert. Every
                        // purchased product is marked locked, and that change is saved together
                        // with the invoice.
                        Product productToLockIfNotLocked = await db.Products.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ProductId == item.ProductId) ?? throw new Exception("Product Not Found");
                        productToLockIfNotLocked.IsLock = true;
                        i++;
                    }
                }
                // Nothing is written yet. The SaveChangesAsync inside SupplierMoneyTransaction
                // saves the invoice, its items, the product locks and the money transaction in one
                // go.
                await db.PurchaseInvoices.AddAsync(bill);
                // Records In = Total - Discount. For example, Total 54 and Discount 4 give In 50.
                await SupplierMoneyTransaction(model, bill);

#region Commit

                await transaction.CommitAsync();
                await transaction.DisposeAsync();

#endregion
                //update suppliers statistics after transaction is committed
                await suppliersStatisticsHelper.Update(model.SupplierId, clientId, clientUserId);
                //add NO frequently updated (just when something changed) data such as LogEntity to Log list
                await stockTransactionLogHelper.Insert(type, bill.PurchaseInvoiceId, bill.ClientStockId, bill.ReleaseDate, bill.PurchaseInvoiceItem, clientId, clientUserId);
                //add frequently updated (even when other branches sold products) such as ProductQuantity in ProductStockStatistics to Log list
                await stockTransactionStatisticsHelper.UpdateStatistics(bill.PurchaseInvoiceItem, inOutType, bill.ClientStockId, clientId, clientUserId);

                // Re-reads the invoice so the response has the same shape as GetById.
                // PurchaseInvoiceId now holds the saved key.
                return await GetById(bill.PurchaseInvoiceId, clientId, clientUserId);

            }
            catch (Exception ex)
            {
#region Rollback
                // Failures in the helpers after the commit also land here. The committed invoice
                // stays, and the method still returns null.
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
#endregion
                await LogError(ex, GetType().Name + "/" + "Insert", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        public async Task<object?> Edit(PurchaseInvoiceViewModel model, int clientId, string clientUserId)
        {
            // An id and at least one item are required; otherwise nothing is changed.
            if (model.PurchaseInvoiceId == null || model.PurchaseInvoiceItem.Count == 0) return null;

            // Loaded before the transaction. Its item list feeds the statistics reversal below and
            // the re-application in the catch.
            PurchaseInvoice data = await db.PurchaseInvoices.Include(s => s.PurchaseInvoiceItem).Where(s => s.ClientId == clientId && s.PurchaseInvoiceId == model.PurchaseInvoiceId).FirstOrDefaultAsync() ?? throw new Exception("Purchase Invoice Not Found");

            //creating a database transaction makes you able to revert changes in case of failure
            var transaction = db.Database.BeginTransaction();
            var reversed = false;
            try
            {
                //no stock change allowed in edit request
                await CheckClientUserClientStock(model.ClientStockId, clientUserId);
                // Old quantities are taken out of the stock statistics before any change. The
                // reversed flag tells the catch to add them back if a later step fails.
                await stockTransactionStatisticsHelper.UpdateStatistics(data.PurchaseInvoiceItem, -1 * inOutType, data.ClientStockId, clientId, clientUserId);
                reversed = true;
                model.Total = 0;

                //this property is not matched by file base.Edit so it has to be skipped
                skipedProperty.AddRange(new[] { (TableName + "Item"), (TableName + "Item_Delete") });

                // A null result from base.Edit is turned into an exception so the rollback path
                // runs.
                PurchaseInvoiceViewModel? bill = await base.Edit(model, clientId, clientUserId);
                if (bill?.PurchaseInvoiceId == null) throw new Exception("Error in Base Edit Purchase Invoice");
                // Recomputed from the submitted items below. For example, items totalling 54 and
                // 30 give 84.
                model.Total = 0;

                if (model.PurchaseInvoiceItem != null && model.PurchaseInvoiceItem.Count > 0)
                {
                    foreach (var item in model.PurchaseInvoiceItem)
                    {
                        model.Total += CalculateItemTotal(item);

                        // The lookup is limited to this invoice. A null or foreign item id
                        // therefore finds nothing, and the item is inserted as new.
                        PurchaseInvoiceItem? purchaseInvoiceItem = await db.PurchaseInvoiceItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.PurchaseInvoiceId == bill.PurchaseInvoiceId && s.PurchaseInvoiceItemId == item.PurchaseInvoiceItemId);

                        Product productToLockIfNotLocked = await db.Products.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ProductId == item.ProductId) ?? throw new Exception("Product Not Found");

                        //items in a list need custom task for adding perpuse propreties, also add only if not exist
                        if (purchaseInvoiceItem == null)
                        {
                            //here you have to map the purchase invoice item before inserting to database
                            purchaseInvoiceItem = Mapper.Map<PurchaseInvoiceItem>(item);
                            purchaseInvoiceItem.ClientId = clientId;
                            purchaseInvoiceItem.PurchaseInvoiceId = (int)bill.PurchaseInvoiceId;
                            // Each new item gets its own NextCode and is saved right away, one
                            // item at a time.
                            purchaseInvoiceItem.Code = await NextCode<PurchaseInvoiceItem>(clientId);
                            purchaseInvoiceItem.CreatedId = clientUserId;
                            purchaseInvoiceItem.CreatedDate = DateTime.UtcNow;
                            db.PurchaseInvoiceItems.Add(purchaseInvoiceItem);
                            await db.SaveChangesAsync();
                        }
                        else
                        {
                            //here you have to split view properties to database properities before updating, ant all items needs to do the same
                            purchaseInvoiceItem.ProductId = item.ProductId;
                            purchaseInvoiceItem.ProductUnitId = item.ProductUnitId;
                            purchaseInvoiceItem.Count = item.Count;
                            purchaseInvoiceItem.Notes = item.Notes;
                            purchaseInvoiceItem.ExpirationDate = item.ExpirationDate;
                            purchaseInvoiceItem.ItemPrice = item.ItemPrice;
                            purchaseInvoiceItem.ItemDiscount = item.ItemDiscount;

                            //timeStamps only
                            purchaseInvoiceItem = Set2M(purchaseInvoiceItem, clientUserId);

                            //updated database
                            await db.SaveChangesAsync();
                        }


                        // The lock is stored by a later SaveChangesAsync inside this transaction.
                        productToLockIfNotLocked.IsLock = true;
                    }
                }

                if (model.PurchaseInvoiceItem_Delete != null && model.PurchaseInvoiceItem_Delete.Count > 0)
                {
                    foreach (var item in model.PurchaseInvoiceItem_Delete)
                    {
                        // Only items of this invoice can be deleted. Unknown ids are skipped. The
                        // removals are saved with the total update below.
                        PurchaseInvoiceItem? purchaseInvoiceItem = await db.PurchaseInvoiceItems.FirstOrDefaultAsync(s => s.ClientId == clientId && s.PurchaseInvoiceId == bill.PurchaseInvoiceId && s.PurchaseInvoiceItemId == item);

                        //same as before custom things will be done here, removed database items cannot be mapped
                        if (purchaseInvoiceItem != null)
                        {
                            db.PurchaseInvoiceItems.Remove(purchaseInvoiceItem);
                        }
                    }
                }

                //database total has to be retrieved after items change is completed
                data = await db.PurchaseInvoices.FirstOrDefaultAsync(s => s.PurchaseInvoiceId == model.PurchaseInvoiceId) ?? throw new Exception("Purchase Invoice Not Found");

                //database total has to be updated based on model total before making money transaction
                data.Total = model.Total;
                db.PurchaseInvoices.Update(data);
                await db.SaveChangesAsync();
                

                //check if money transaction is empty in database
                SupplierMoneyTransaction? supplierMoneyTransaction = await db.SupplierMoneyTransactions.FirstOrDefaultAsync(a => a.ClientId == clientId && a.PurchaseInvoiceId == model.PurchaseInvoiceId);
                
                // An invoice that has no money transaction yet gets one created now, using the new
                // total.
                if (supplierMoneyTransaction == null)
                {
                    //insert a new money transaction for this purchase invoice
                    await SupplierMoneyTransaction(model, data);
                }
                else
                {
                    //update existing money transaction for this purchase invoice
                    supplierMoneyTransaction.In = data.Total - data.Discount;
                    supplierMoneyTransaction.ClientBranchId = model.ClientBranchId;
                    supplierMoneyTransaction.ModifiedDate = DateTime.UtcNow;
                    supplierMoneyTransaction.ModifiedId = clientUserId;
                    supplierMoneyTransaction.SupplierId = model.SupplierId;
                    // The release date comes from base.Edit's result rather than from the reloaded
                    // entity.
                    supplierMoneyTransaction.TransactionDate = bill.ReleaseDate;
                }

                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                //update suppliers statistics after transaction is committed
                await suppliersStatisticsHelper.Update(model.SupplierId, clientId, clientUserId);
                //add NO frequently updated (just when something changed) data such as LogEntity to Log list
                List<PurchaseInvoiceItem> newItemList = await db.PurchaseInvoiceItems.Where(s => s.ClientId == clientId && s.PurchaseInvoiceId == data.PurchaseInvoiceId).ToListAsync();
                // The log and the statistics use the items re-queried after the commit, so they
                // reflect inserts, updates and deletions.
                await stockTransactionLogHelper.Update(type, data.PurchaseInvoiceId, bill.ClientStockId, bill.ReleaseDate, newItemList, clientId, clientUserId);
                //add frequently updated (even when other branches sold products) such as ProductQuantity in ProductStockStatistics to Log list
                await stockTransactionStatisticsHelper.UpdateStatistics(newItemList, inOutType, bill.ClientStockId, clientId, clientUserId);
                // Cleared only after the new quantities are applied. If that application throws,
                // the catch still restores the old quantities.
                reversed = false;

                return await GetById(data.PurchaseInvoiceId, clientId, clientUserId);

            }
            catch (Exception ex)
            {
#region Rollback
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                // Adds back the quantities removed at the start, because the edit did not
                // complete.
                if (reversed)
                {
                    await stockTransactionStatisticsHelper.UpdateStatistics(data.PurchaseInvoiceItem, inOutType, data.ClientStockId, clientId, clientUserId);
                }
                #endregion
                await LogError(ex, GetType().Name + "/" + "Edit", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                transaction?.Dispose();
            }

        }

        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            //creating a database transaction makes you able to revert changes in case of failure
            var transaction = db.Database.BeginTransaction();
            try
            {
                // A missing invoice throws inside the try, so Delete returns false rather than
                // propagating the exception.
                PurchaseInvoice? data = await db.PurchaseInvoices.Include(s => s.PurchaseInvoiceItem).Where(s => s.ClientId == clientId && s.PurchaseInvoiceId == id).FirstOrDefaultAsync() ?? throw new Exception("Purchase Invoice Not Found");

                // Matched on the invoice's current supplier as well. A money transaction stored
                // under another supplier is not removed.
                SupplierMoneyTransaction? supplierMoneyTransaction = await db.SupplierMoneyTransactions.FirstOrDefaultAsync(s => s.ClientId == clientId && s.PurchaseInvoiceId == id && s.SupplierId == data.SupplierId);

                //here you delete the purchase invoice items list using database item list
                db.PurchaseInvoiceItems.RemoveRange(data.PurchaseInvoiceItem);
                //then you delete the purchase invoice itself
                db.PurchaseInvoices.Remove(data);

                if (supplierMoneyTransaction != null)
                {
                    db.SupplierMoneyTransactions.Remove(supplierMoneyTransaction);
                }

                // One save removes the items, the invoice and the money transaction together.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                //update suppliers statistics after transaction is committed
                await suppliersStatisticsHelper.Update(data.SupplierId, clientId, clientUserId);
                //add frequently updated (even when other branches bought products) such as ProductQuantity in ProductStockStatistics to Log list
                await stockTransactionStatisticsHelper.UpdateStatistics(data.PurchaseInvoiceItem, -1 * inOutType, data.ClientStockId, clientId, clientUserId);
                //remove NO frequently updated (just when something changed) data such as LogEntity to Log list
                await stockTransactionLogHelper.Delete(type, id, clientId, clientUserId);
                return true;
            }
            catch (Exception ex)
            {
#region Rollback
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
#endregion
                await LogError(ex, GetType().Name + "/" + "Delete", clientId, clientUserId, id);
                return false;
            }
            finally
            {
                transaction?.Dispose();
            }

        }

        /// <summary>
        /// Rewrites the log entry of every invoice of the client through Update and does not touch
        /// stock statistics. An error stops the loop, and entries already rewritten stay rewritten.
        /// </summary>
        public async Task RebuildLog(int clientId, string clientUserId)
        {
            try
            {
                List<PurchaseInvoice> data = await db.PurchaseInvoices.Where(s => s.ClientId == clientId).Include(s => s.PurchaseInvoiceItem).ToListAsync();
                foreach (PurchaseInvoice item in data)
                {
                    await stockTransactionLogHelper.Update(type, item.PurchaseInvoiceId, item.ClientStockId, item.ReleaseDate, item.PurchaseInvoiceItem, clientId, clientUserId);
                }
                return;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/" + "RebuildLog", clientId, clientUserId, null);
                return;
            }

        }

        public async Task<SearchResponseViewModel> Search(PurchaseInvoiceSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                //allowing only current user stocks if the search becomes empty
                if (model.ClientStockList == null || model.ClientStockList.Count == 0)
                {
                    // An empty filter is replaced by the user's own stocks, so a search is never
                    // unrestricted by stock.
                    model.ClientStockList = await GetClientUserStocks(clientUserId);
                }
                else
                {
                    await CheckClientUserClientStock(model.ClientStockList, clientUserId);
                }
                //The DateTime filter here asw changed to set at beginning of the day for data form
                //and the end of the day for the second date
                model.ReleaseDateFrom = DateTimeHelper.ChangeTime(model.ReleaseDateFrom, 0, 0, 0, 0);
                model.ReleaseDateTo = DateTimeHelper.ChangeTime(model.ReleaseDateTo, 23, 59, 59, 0);

                // Notes must match exactly after ReplaceAndLower is applied to both sides; it is
                // not a substring search. Newest release date comes first. The count is taken
                // before Skip/Take, so Total is the full number of matches. Each row's Total is
                // Total - Discount, for example 84 - 4 = 80.
                IOrderedQueryable<PurchaseInvoice> data = db.PurchaseInvoices.Include(pi => pi.ClientStock).Include(pi => pi.Supplier)
                .Where(s =>
                //filtering using client
                s.ClientId == clientId &&

                //seaching by Notes
                (string.IsNullOrEmpty(model.Notes) || ((Model.CustomDBFunction.ReplaceAndLower(s.Notes) == (Model.CustomDBFunction.ReplaceAndLower(model.Notes))))) &&

                //search using stock list from front means allowing current user to see stock will be enough if client sending empty list
                ((model.ClientStockList == null || model.ClientStockList.Contains(s.ClientStockId))) &&

                //seaching by SupplierId
                (model.SupplierId == null || (s.SupplierId == model.SupplierId)) &&

                //seaching by Code
                (model.Code == null || (s.Code == model.Code)) &&

                //searching with acording to release date
                ((model.ReleaseDateFrom == null || (s.ReleaseDate >= model.ReleaseDateFrom))
                && (model.ReleaseDateTo == null || (s.ReleaseDate <= model.ReleaseDateTo)))).AsNoTracking().OrderByDescending(s => s.ReleaseDate);

                //passing data result with total count to response variable
                SearchResponseViewModel response = new SearchResponseViewModel();

                //data result is the data array items filtered by the skip and take model property
                response.Total = await data.CountAsync();

                //select the result and convert it to "anonymous type" depends on what you want  
                //here we have filtered the "count" before the skip and take in the request(SearchModel)
                //and now it will also filtered bay the select function
                response.Data = await data.Select(pi => new
                {
                    pi.PurchaseInvoiceId,
                    pi.ClientStockId,
                    pi.SupplierId,
                    pi.Notes,
                    pi.Code,
                    pi.ClientId,
                    pi.ReleaseDate,
                    Total = pi.Total - pi.Discount,
                    StockCode = pi.ClientStock.Code,
                    StockName = pi.ClientStock.Name,
                    SupplierCode = pi.Supplier.Code,
                    SupplierName = pi.Supplier.Name,
                })
                .Skip(model.Skip).Take(model.Take).AsNoTracking().ToListAsync();

                return response;


            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/" + "Search", clientId, clientUserId, model);
                // On error the caller receives null instead of a response object.
                return null;
            }
        }

        public async Task<string?> ExportReport(int id, int clientId, string clientUserId)
        {
            try
            {
                // Both queries are limited by ClientId. Each report line total is Count *
                // (ItemPrice - ItemDiscount), for example 3 * (20 - 2) = 54, the same formula as
                // CalculateItemTotal.
                var data = await db.PurchaseInvoices
                    .Include(s => s.Supplier)
                    .Include(s => s.Client)
                    .Where(s => s.PurchaseInvoiceId == id && s.ClientId == clientId)
                    .FirstOrDefaultAsync();

                if (data == null)
                {
                    return null;
                }
                //here you need to convert to clientmodel with select
                List<PurchaseInvoiceItemReportModel> items = await db.PurchaseInvoiceItems
                    .Include(s => s.Product)
                    .Include(s => s.ProductUnit).ThenInclude(s => s.Unit)
                    .Where(s => s.PurchaseInvoiceId == id && s.ClientId == clientId)
                    .Select(s => new PurchaseInvoiceItemReportModel
                    {
                        ProductName = s.Product.Name,
                        ProductUnit = s.ProductUnit.Unit.Name,
                        BarCode = s.Product.BarCode,
                        Count = s.Count,
                        ItemPrice = s.ItemPrice,
                        ItemDiscount = s.ItemDiscount,
                        Total = s.Count * (s.ItemPrice - s.ItemDiscount),
                    }).ToListAsync();

                return ReportPdfExporter.ExportPurchaseInvoice(new ClientPdfReports.StockTransactionSection.PurchaseInvoiceReportHeader
                {
                    InvoiceCode = data.Code.ToString(),
                    SupplierName = data.Supplier.Name,
                    SupplierCode = data.Supplier.Code.ToString(),
                    SupplierMobile = data.Supplier.Mobile,
                    ReleaseDate = data.ReleaseDate,
                    ClientName = data.Client.Name,
                }, items, clientId, clientUserId, GetType().Name + "Report");

            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/" + "ExportReport", clientId, clientUserId, id);
                return null;
            }

        }

        //////////////////////////////////Custom Methodes////////////////////////////////

        private async Task<int> SupplierMoneyTransaction(PurchaseInvoiceViewModel model, PurchaseInvoice bill)
        {
            //insert a new money transaction for this purchase invoice
            SupplierMoneyTransaction supplierMoneyTransaction = new SupplierMoneyTransaction()
            {
                SupplierId = model.SupplierId,
                In = bill.Total - bill.Discount,
                Code = await NextCode<SupplierMoneyTransaction>(bill.ClientId),
                ClientId = bill.ClientId,
                CreatedDate = bill.CreatedDate,
                CreatedId = bill.CreatedId,
                ModifiedId = bill.ModifiedId,
                ModifiedDate = bill.ModifiedDate,
                PurchaseInvoice = bill,
                TransactionDate = bill.ReleaseDate,
                ClientBranchId = model.ClientBranchId
            };
            // The SaveChangesAsync below flushes every tracked change in the context, not only
            // this row. It returns the number of entries written.
            await db.SupplierMoneyTransactions.AddAsync(supplierMoneyTransaction);
            return await db.SaveChangesAsync();
        }

        /// <summary>
        /// Mutates the given item: it fills in whichever of ItemDiscount and ItemDiscountPercentage
        /// was not supplied, then returns Count * (ItemPrice - ItemDiscount).
        /// </summary>
        private static float CalculateItemTotal(PurchaseInvoiceItemViewModel item)
        {
            //NOTE: calculating item discount
            if (item.IsPercentage)
            {
                // For example, 10% of price 20 gives ItemDiscount 2, and Count 3 then gives 3 * 18
                // = 54.
                item.ItemDiscount = (item.ItemDiscountPercentage * item.ItemPrice) / 100;
            }
            else
            {
                // For example, discount 5 on price 20 gives 25%. With ItemPrice 0 the float
                // division yields infinity or NaN instead of throwing.
                item.ItemDiscountPercentage = (item.ItemDiscount * 100) / item.ItemPrice;
            }

            //NOTE: calculating invoice total
            return item.Count * (item.ItemPrice - item.ItemDiscount);
        }
    }
}
