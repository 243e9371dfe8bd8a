/*
 * Records returns of sold goods against an existing sales bill. It also lets callers search them,
 * fetch one, look up the sales bill to return from, and export one as a PDF. Insert, Edit and
 * Delete change the SQL rows inside a database transaction and commit. Only after the commit do
 * they bring derived data in line through four helpers: customer statistics, the stock transaction
 * log, stock statistics and the customer transaction log. Stock statistics are signed by
 * inOutType. Edit and Delete first remove a bill's old items from them with the negated value, and
 * Insert and Edit then add the current items back with the positive value.
 */
using ClientModel.StockTransactionSection.Sales;
using Core.Helper;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Model;
using Model.StockTransactionSection.Sales;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using Mongo;
using Mongo.Precalculated.Customer;
using Mongo.Precalculated.StockTransaction;
using AutoMapper;
using ClientModel.StockTransactionSection;
using Core;
using System.Linq;
using System.Threading.Tasks;
using ClientService.CustomerSection.Helper;
using ClientService.StockTransactionSection.Helper;
using ClientPdfReports;
using ClientPdfReports.StockTransactionSection;
using ClientModel;

namespace ClientService.StockTransactionSection
{
    public partial class ReturnedSalesBillService : BaseBusinessService<ReturnedSalesBill, ReturnedSalesBillViewModel>, IReturnedSalesBillService
    {
        private ICustomerStatisticsHelper _customerStatisticsHelper;
        private IStockTransactionLogHelper _stockTransactionLogHelper;
        private IStockTransactionStatisticsHelper _stockTransactionStatisticsHelper;
        private ICustomerTransactionLogHelper _customerTransactionLogHelper;
        /// <summary>
        /// Log type passed to the stock transaction log helper on insert, update and delete, so its
        /// entries are keyed to returned sales bills.
        /// </summary>
        private readonly string type;
        /// <summary>
        /// Sign given to stock statistics updates: 1 adds this bill's items, and -1 * inOutType (as
        /// in Edit and Delete) takes them back out.
        /// </summary>
        private readonly int inOutType;

        public ReturnedSalesBillService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings,
            IMongoClient mongoClient, ICustomerStatisticsHelper customerStatisticsHelper,
            IStockTransactionLogHelper stockTransactionLogHelper, 
            IStockTransactionStatisticsHelper stockTransactionStatisticsHelper, 
            ICustomerTransactionLogHelper customerTransactionLogHelper)
            : base(db, mapper, mongoDBSettings, mongoClient)
        {
            _customerStatisticsHelper = customerStatisticsHelper;
            _stockTransactionLogHelper = stockTransactionLogHelper;
            _stockTransactionStatisticsHelper = stockTransactionStatisticsHelper;
            _customerTransactionLogHelper = customerTransactionLogHelper;
            type = StockTransactionLogTypeEnum.ReturnedSalesBill;
            inOutType = 1;
        }

        /// <summary>
        /// Listing every return is blocked outright; callers must use Search, which is scoped to a
        /// client and optionally to one sales bill.
        /// </summary>
        public override Task<List<ReturnedSalesBillViewModel>> GetAll(int clientId, string clientUserId) => throw new Exception("you're not allowed to call this function");

        public async Task<SearchResponseViewModel> Search(ReturnedSalesBillSearchModel model, int clientId, string clientUserId)
        {
            // With model.SalesBillId null, the filter keeps every return of the client; otherwise
            // only returns of that sales bill. ItemsCount is the sum of item quantities, not the
            // number of item rows.
            var list = await db.ReturnedSalesBills
                .Where(s => s.ClientId == clientId && (model.SalesBillId == null || s==null || s.SalesBillId == model.SalesBillId))
                .Select(s => new ReturnedSalesBillViewModel
                {
                    ReturnedSalesBillId = s.ReturnedSalesBillId,
                    Code = s.Code,
                    SalesBillId = s.SalesBillId,
                    SalesBillCode = s.SalesBill.Code,
                    CustomerName = s.SalesBill.Customer.Name,
                    ReleaseDate = s.ReleaseDate,
                    Total = s.Total,
                    ItemsCount = s.ReturnedSalesBillItem.Sum(s => s.Count)
                })
                .ToListAsync();
            // No paging is applied, so Total is simply the number of rows returned.
            return new SearchResponseViewModel
            {
                Data = list,
                Total = list.Count
            };
        }

        public async Task<object> Insert(ReturnedSalesBillViewModel model, int clientId, string clientUserId)
        {
            // A return with no items is rejected with null before any transaction is opened.
            if (model.ReturnedSalesBillItem.Count == 0)
                return null;
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // Any exception from validation or the steps below reaches the catch, which rolls
                // back and returns null.
                await ReturnedSalesBillValidation(model, clientId);
                ReturnedSalesBill bill = Mapper.Map<ReturnedSalesBill>(model);
                bill = await Set4C(bill, clientId, clientUserId);
                // The mapped item collection is replaced with an empty one, so only the items
                // built in the loop, with their server-set fields, are saved.
                bill.ReturnedSalesBillItem = [];
                var i = 0;
                // Item codes run on from one fetched start value: with nxt = 40 and three items,
                // they get codes 40, 41 and 42.
                int nxt = await NextCode<ReturnedSalesBillItem>(clientId);
                foreach (var item in model.ReturnedSalesBillItem)
                {
                    // Each item is validated against its sales bill item and the sales bill; one
                    // failure aborts the whole insert.
                    await ReturnedSalesBillItemValidation(item.Count, item.SalesBillItemId, model.SalesBillId, bill.ReturnedSalesBillId);
                    ReturnedSalesBillItem r = Mapper.Map<ReturnedSalesBillItem>(item);
                    r.ClientId = clientId;
                    r.ReturnedSalesBillId = bill.ReturnedSalesBillId;
                    r.CreatedDate = DateTime.UtcNow;
                    r.CreatedId = clientUserId;
                    r.Code = nxt + i;
                    // Linking the navigation property lets EF Core fill the item's foreign key
                    // once the bill gets its key on save.
                    r.ReturnedSalesBill = bill;
                    bill.ReturnedSalesBillItem.Add(r);
                    i++;
                }
                // The total is the plain sum of Count × ItemPrice over the submitted items, e.g. 2
                // × 5.5 + 1 × 3 = 14; discount and VAT are not applied.
                bill.Total = model.ReturnedSalesBillItem.Select(item => item.Count * item.ItemPrice).Sum();
                await db.ReturnedSalesBills.AddAsync(bill);
                await db.SaveChangesAsync();
                // The sales bill is read while the transaction is still open, so a missing sales
                // bill rolls back the bill just saved.
                SalesBill salesBill = await db.SalesBills
                    .FirstOrDefaultAsync(s => s.SalesBillId == model.SalesBillId)
                    ?? throw new Exception("Salesbill Not Found");
                // From here on the helper calls run outside the transaction. If one of them fails,
                // the saved bill stays, because committing clears CurrentTransaction and the catch
                // skips the rollback; the method still returns null.
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                // One stock item list, built from the saved items, feeds both the stock log and
                // the stock statistics, so the two stay consistent.
                var list = await GenerateStockItemList(bill.ReturnedSalesBillId, clientId);

                await _customerStatisticsHelper.Update(salesBill.CustomerId, clientId, clientUserId);
                await _stockTransactionLogHelper.Insert(type, bill.ReturnedSalesBillId, salesBill.ClientStockId, bill.ReleaseDate, list, clientId, clientUserId);
                await _stockTransactionStatisticsHelper.UpdateStatistics(list, inOutType, salesBill.ClientStockId, clientId, clientUserId);
                await _customerTransactionLogHelper.LogReturnSalesBill(bill.ReturnedSalesBillId, clientId, clientUserId);
                // The string third argument selects the GetById overload that returns the view
                // model.
                return await GetById(bill.ReturnedSalesBillId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                // Rollback only happens while the transaction is still current, i.e. the failure
                // came before the commit.
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Insert", clientId, clientUserId, model);
                return null;
            }
        }

        public async Task<object> Edit(ReturnedSalesBillViewModel model, int clientId, string clientUserId)
        {
            // Edit needs an existing bill id and at least one item; otherwise it returns null
            // without touching anything.
            if (model.ReturnedSalesBillId == null || model.ReturnedSalesBillItem == null || model.ReturnedSalesBillItem.Count == 0)
                return null;

            // The bill is loaded before the try block, so a missing bill throws straight to the
            // caller instead of being logged. SalesBill is included for its ClientStockId and
            // CustomerId.
            var data = await db.ReturnedSalesBills
                .Where(s => s.ClientId == clientId && s.ReturnedSalesBillId == model.ReturnedSalesBillId)
                .Include(s => s.SalesBill)
                .Include(s => s.ReturnedSalesBillItem)
                    .ThenInclude(s => s.SalesBillItem)
                .FirstOrDefaultAsync() ?? throw new Exception("Returned Sales Bill Invoice Not Found");

            using var transaction = db.Database.BeginTransaction();
            // Tracks whether the old items have been taken out of the stock statistics, so the
            // catch knows whether to add them back.
            var reversed = false;
            try
            {
                await ReturnedSalesBillValidation(model, clientId);
                // The old items are listed and removed from stock statistics before any row
                // changes, so the later re-add reflects only the edited items.
                var list = await GenerateStockItemList(data.ReturnedSalesBillId, clientId);
                await _stockTransactionStatisticsHelper.UpdateStatistics(list, -1 * inOutType, data.SalesBill.ClientStockId, clientId, clientUserId);
                reversed = true;

                // The two item collections are listed in skipedProperty before base.Edit and are
                // handled row by row below instead.
                skipedProperty.AddRange(["ReturnedSalesBillItem", "ReturnedSalesBillItem_Delete"]);
                var bill = await base.Edit(model, clientId, clientUserId);
                // A failed base edit throws, which rolls back and restores the reversed statistics
                // in the catch.
                if (bill == null || bill.ReturnedSalesBillId == null)
                    throw new Exception("Base Edit Failed Returned Sales Bill");

                foreach (var item in model.ReturnedSalesBillItem)
                {
                    await ReturnedSalesBillItemValidation(item.Count, item.SalesBillItemId, model.SalesBillId, data.ReturnedSalesBillId);
                    // The lookup is scoped to this client and this bill, so an item id that
                    // belongs elsewhere, or is not set, is treated as a new item.
                    var returnedItem = await db.ReturnedSalesBillItems
                        .Where(s => s.ClientId == clientId && s.ReturnedSalesBillId == data.ReturnedSalesBillId &&
                            s.ReturnedSalesBillItemId == item.ReturnedSalesBillItemId)
                        .FirstOrDefaultAsync();
                    // New items are mapped, passed through Set4C, saved at once, and the loop
                    // moves on.
                    if (returnedItem == null)
                    {
                        returnedItem = Mapper.Map<ReturnedSalesBillItem>(item);
                        returnedItem.ReturnedSalesBillId = data.ReturnedSalesBillId;
                        returnedItem = await Set4C(returnedItem, clientId, clientUserId);
                        await db.ReturnedSalesBillItems.AddAsync(returnedItem);
                        await db.SaveChangesAsync();
                        continue;
                    }
                    // Existing items change only Count, Notes and ItemPrice; the linked sales bill
                    // item stays as first saved.
                    returnedItem.Count = item.Count;
                    returnedItem.Notes = item.Notes;
                    returnedItem.ItemPrice = item.ItemPrice;

                    returnedItem = Set2M(returnedItem, clientUserId);
                    await db.SaveChangesAsync();
                }

                // The ids listed for deletion are removed only if they belong to this bill; other
                // ids are ignored. The removals are saved together with the total below.
                if (model.ReturnedSalesBillItem_Delete != null && model.ReturnedSalesBillItem_Delete.Count > 0)
                {
                    foreach (var item in model.ReturnedSalesBillItem_Delete)
                    {
                        var returnedItem = await db.ReturnedSalesBillItems
                            .Where(s => s.ClientId == clientId && s.ReturnedSalesBillId == data.ReturnedSalesBillId &&
                                s.ReturnedSalesBillItemId == item)
                            .FirstOrDefaultAsync();
                        if (returnedItem != null)
                        {
                            db.ReturnedSalesBillItems.Remove(returnedItem);
                        }
                    }
                }
                // The total is recomputed from the submitted items alone, e.g. 3 × 4 + 2 × 1.5 =
                // 15, and set on both the loaded entity and the edited one.
                data.Total = bill.Total = model.ReturnedSalesBillItem.Select(item => item.Count * item.ItemPrice).Sum();
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                await _customerStatisticsHelper.Update(data.SalesBill.CustomerId, clientId, clientUserId);

                // The list is rebuilt from the items now stored, so the log and statistics reflect
                // the edited bill.
                list = await GenerateStockItemList(data.ReturnedSalesBillId, clientId);

                await _stockTransactionLogHelper.Update(type, data.ReturnedSalesBillId, data.SalesBill.ClientStockId,
                    bill.ReleaseDate, list, clientId, clientUserId);
                await _stockTransactionStatisticsHelper.UpdateStatistics(list, inOutType, data.SalesBill.ClientStockId, clientId, clientUserId);
                // Once the new items are back in the statistics, a later failure must not add the
                // old ones again, so the flag is cleared.
                reversed = false;
                await _customerTransactionLogHelper.LogReturnSalesBill(data.ReturnedSalesBillId, clientId, clientUserId);
                return await GetById(data.ReturnedSalesBillId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                if (reversed)
                {
                    // The list is rebuilt from what the database holds at this point; after a
                    // rollback that is the old items, and adding them back restores the statistics
                    // to their state before Edit.
                    var list = await GenerateStockItemList(data.ReturnedSalesBillId, clientId);
                    await _stockTransactionStatisticsHelper.UpdateStatistics(list, inOutType, data.SalesBill.ClientStockId, clientId, clientUserId);
                }
                await LogError(ex, GetType().Name + "/Edit", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Finds a sales bill by its code within one branch of the client and returns its header
        /// and items to start a return from; null when there is no match.
        /// </summary>
        public async Task<object> CheckReturnedSalesBill(int salesBillCode, int clientBranchId, int clientId, string clientUserId)
        {
            var res = await db.SalesBills
                .Where(s => s.ClientId == clientId && s.Code == salesBillCode && s.ClientBranchId == clientBranchId)
                .Select(s => new SalesBillViewModel
                {
                    SalesBillId = s.SalesBillId,
                    Code = s.Code,
                    ReleaseDate = s.ReleaseDate,
                    PayDate = s.PayDate,
                    Total = s.Total,
                    Discount = s.Discount,
                    DiscountRatio = s.DiscountRatio,
                    PayedPricce = s.PayedPricce,
                    BankWire = s.BankWire,
                    CustomerId = s.CustomerId,
                    CustomerName = s.Customer.Name,
                    BasicEmployeeId = s.BasicEmployeeId,
                    BasicEmployeeName = s.BasicEmployee.Name,
                    ClientBranchId = s.ClientBranchId,
                    ClientStockId = s.ClientStockId,
                    ClientStockCode = s.ClientStock.Code,
                    ClientStockName = s.ClientStock.Name,
                })
                .FirstOrDefaultAsync();

            if (res == null)
                return null;

            // Items carry their sold quantity only; already returned quantities are not included
            // here.
            var list = await db.SalesBillItems
                .Where(s => s.ClientId == clientId && s.SalesBillId == res.SalesBillId)
                .Select(s => new SalesBillItemViewModel()
                {
                    SalesBillItemId = s.SalesBillItemId,
                    SalesBillId = s.SalesBillId,
                    ProductId = s.ProductId,
                    Count = s.Count,
                    ItemPrice = s.ItemPrice,
                    Notes = s.Notes,
                    ProductName = s.Product.Name,
                    ProductCode = s.Product.Code,
                    ProductUnitId = s.ProductUnitId,
                    UnitName = s.ProductUnit.Unit.Name,
                })
                .ToListAsync();
            return new {
                detail = res, 
                items = list
            };
        }

        /// <summary>
        /// Returns the view model with items and an ItemsCount that sums the item quantities, or
        /// null when the bill is not found; errors are not caught here.
        /// </summary>
        public async Task<object> GetById(int id, int clientId, string clientUserId)
        {
            var data = await db.ReturnedSalesBills
                .Where(s => s.ClientId == clientId && s.ReturnedSalesBillId == id)
                .Select(s => new ReturnedSalesBillViewModel
                {
                    ReturnedSalesBillId = s.ReturnedSalesBillId,
                    Code = s.Code,
                    SalesBillId = s.SalesBillId,
                    SalesBillCode = s.SalesBill.Code,
                    CustomerName = s.SalesBill.Customer.Name,
                    ReleaseDate = s.ReleaseDate,
                    Notes = s.Notes,
                    Total = s.Total,
                    ItemsCount = s.ReturnedSalesBillItem.Sum(s => s.Count),
                    ReturnedSalesBillItem = s.ReturnedSalesBillItem.Select(s => new ReturnedSalesBillItemViewModel()
                    {
                        ReturnedSalesBillItemId = s.ReturnedSalesBillItemId,
                        Code = s.Code,
                        ReturnedSalesBillId = s.ReturnedSalesBillId,
                        SalesBillItemId = s.SalesBillItemId,
                        Count = s.Count,
                        ItemPrice = s.ItemPrice,
                        ProductName = s.SalesBillItem.Product.Name,
                        ProductId = s.SalesBillItem.ProductId,
                        Notes = s.Notes,
                        ProductUnitName = s.SalesBillItem.ProductUnit.Unit.Name
                    }).ToList()
                })
                .FirstOrDefaultAsync();

            return data;
        }

        public async Task<string> ExportReport(int id, int clientId, string clientUserId)
        {
            try
            {
                // The customer is loaded through the sales bill for the report header.
                var data = await db.ReturnedSalesBills
                    .Include(s=>s.SalesBill)
                    .ThenInclude(s=>s.Customer)
                    .Where(s => s.ReturnedSalesBillId == id && s.ClientId == clientId)
                    .FirstOrDefaultAsync();
                // A missing bill returns null, the same result as an error.
                if (data == null)
                    return null;
                // Each report line's Total is Count × ItemPrice, e.g. 4 × 2.25 = 9.
                var list = await db.ReturnedSalesBillItems
                    .Include(s => s.SalesBillItem)
                    .ThenInclude(s => s.Product)
                    .Include(s => s.SalesBillItem)
                    .ThenInclude(s=>s.ProductUnit)
                    .ThenInclude(s=>s.Unit)
                    .Where(s => s.ReturnedSalesBillId == id && s.ClientId == clientId)
                    .Select(s => new ReturnedSalesBillDetailsReportModel()
                    {
                        ProductName = s.SalesBillItem.Product.Name,
                        ProductUnit = s.SalesBillItem.ProductUnit.Unit.Name,
                        BarCode = s.SalesBillItem.Product.BarCode,
                        Count = s.Count,
                        ItemPrice = s.ItemPrice,
                        Total = s.Count * s.ItemPrice
                    })
                    .ToListAsync();
                // The stored bill total, not the sum of the line totals, is the amount spelled out
                // in words with the OMR currency info.
                var total = (decimal)data.Total;
                ToWord word = new ToWord(total, new CurrencyInfo(CurrencyInfo.Currencies.OMR));
                // ItemsCount in the header sums quantities, e.g. lines of 2 and 3 give 5; the
                // exporter's string result is returned as is.
                return ReportPdfExporter.ExportReturnedSalesBill(
                    new ReturnedSalesBillReportHeader()
                    {
                        Code = data.Code.ToString(),
                        SalesBillCode = data.SalesBill.Code.ToString(),
                        CustomerName = data.SalesBill.Customer.Name,
                        CustomerCode = data.SalesBill.Customer.Code.ToString(),
                        ReleaseDate = data.ReleaseDate,
                        Total = data.Total,
                        MoneyWord = word.ConvertToArabic(),
                        ItemsCount = list.Sum(s => s.Count)
                    },
                    list,
                    clientId,
                    clientUserId,
                    "ReturnedSalesBillReport");

            }
            catch (Exception ex)
            {
                // Errors are logged under the "SalesBill/ExportReport" label, not this class name.
                await LogError(ex, "SalesBill/ExportReport", clientId, clientUserId, id);
                return null;
            }
        }

        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            using var transaction = db.Database.BeginTransaction();
            try
            {
                // A missing bill throws inside the try block, so it is logged and Delete returns
                // false.
                var data = await db.ReturnedSalesBills
                    .Where(s => s.ClientId == clientId && s.ReturnedSalesBillId == id)
                    .Include(s => s.SalesBill)
                    .Include(s => s.ReturnedSalesBillItem)
                    .ThenInclude(s => s.SalesBillItem)
                    .FirstOrDefaultAsync() ?? throw new Exception("Returned Sales Bill Invoice Not Found");
                // The stock item list is built before the items are removed, since afterwards
                // there would be nothing to list.
                var list = await GenerateStockItemList(id, clientId);
                // The items and the bill are removed together and saved in one call, inside the
                // transaction.
                db.ReturnedSalesBillItems.RemoveRange(data.ReturnedSalesBillItem);
                db.ReturnedSalesBills.Remove(data);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                
                await _customerStatisticsHelper.Update(data.SalesBill.CustomerId, clientId, clientUserId);
                // After the commit, the deleted items are taken back out of stock statistics with
                // the negated sign, and both transaction logs drop their entries for this bill.
                await _stockTransactionStatisticsHelper.UpdateStatistics(list, -1 * inOutType, data.SalesBill.ClientStockId, clientId, clientUserId);
                await _stockTransactionLogHelper.Delete(type, id, clientId, clientUserId);
                await _customerTransactionLogHelper.Delete(data.ReturnedSalesBillId, CustomerTransactionLogTypeEnum.ReturnedSalesBill, clientId, clientUserId);
                return true;
            }
            catch (Exception ex)
            {
                // As in Insert, rollback only applies when the failure came before the commit; a
                // failure in the helpers leaves the deletion saved while returning false.
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Delete", clientId, clientUserId, id);
                return false;
            }
        }
    }
}
