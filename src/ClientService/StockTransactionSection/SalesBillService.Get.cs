/*
 * Reads, searches, creates and deletes sales bills for one client, and rebuilds their stock log.
 * Insert and Delete write the bill and its items in one SQL transaction. Only after commit do they
 * update the customer statistics, the stock transaction log, the stock statistics and the customer
 * transaction log; Delete applies the items to the statistics with the opposite sign. Insert
 * returns GetById's anonymous shape, which bundles the bill, its items, its returns and the
 * customer with the price types to offer. Every method here except GetAll catches its exceptions,
 * logs them with LogError and returns null, false or nothing, while GetAll always throws.
 */
using ClientModel.StockTransactionSection.Sales;
using ClientService.StockTransactionSection.Helper;
using Core.Enum.Table;
using Core.Helper;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.StockTransactionSection.Sales;
using Mongo.Precalculated.Customer;

namespace ClientService.StockTransactionSection
{
    public partial class SalesBillService
    {
        /// <summary>
        /// Listing every bill without filters is refused; Search pages and filters instead.
        /// </summary>
        public override Task<List<SalesBillViewModel>> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }

        /// <summary>
        /// Rewrites the stock transaction log entry of every bill of the client from its stored
        /// items, without touching the statistics. The first failure is logged and ends the loop.
        /// </summary>
        public async Task RebuildLog(int clientId, string clientUserId)
        {
            try
            {
                var list = await db.SalesBills.Where(s => s.ClientId == clientId).Include(s => s.SalesBillItem).ToListAsync();
                foreach (var bill in list)
                {
                    await stockTransactionLogHelper.Update(type, bill.SalesBillId, bill.ClientStockId, bill.ReleaseDate, bill.SalesBillItem, clientId, clientUserId);
                }
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/RebuildLog", clientId, clientUserId);
            }
        }

        public async Task<SearchResponseViewModel> Search(SalesBillSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // With no stocks given, the search covers all of the user's stocks; stocks that
                // are given are checked against the user first.
                if (model.ClientStockList == null || model.ClientStockList.Count == 0)
                {
                    model.ClientStockList = await GetClientUserStocks(clientUserId);
                }
                else
                {
                    await CheckClientUserClientStock(model.ClientStockList, clientUserId);
                }

                // Widens the date range to whole days, from midnight of the start date to 23:59:59
                // of the end date.
                model.ReleaseDateFrom = model.ReleaseDateFrom.ChangeTime(0, 0, 0, 0);
                model.ReleaseDateTo = model.ReleaseDateTo.ChangeTime(23, 59, 59, 0);

                // Each filter left null is skipped. When Notes is given, it must match exactly
                // after ReplaceAndLower is applied to both sides, not merely be contained.
                var query = db.SalesBills
                    .Include(s => s.Customer)
                    .Include(s => s.ClientStock)
                    .Include(s => s.SalesBillPayment)
                    .Where(s => s.ClientId == clientId && (string.IsNullOrEmpty(model.Notes) || CustomDBFunction.ReplaceAndLower(s.Notes).Equals(CustomDBFunction.ReplaceAndLower(model.Notes)))
                    && (model.ClientStockList == null || model.ClientStockList.Contains(s.ClientStockId))
                    && (model.CustomerId == null || s.CustomerId == model.CustomerId)
                    && (model.SellerId == null || s.SellerId == model.SellerId)
                    && (model.Code == null || s.Code == model.Code)
                    && (model.ReleaseDateFrom == null || s.ReleaseDate >= model.ReleaseDateFrom)
                    && (model.ReleaseDateTo == null || s.ReleaseDate <= model.ReleaseDateTo))
                    .AsNoTracking();
                // Sorts the newest codes first. Total is counted before paging, so it reports all
                // matches rather than the page size.
                query = query.OrderByDescending(s => s.Code);
                SearchResponseViewModel response = new();
                response.Total = await query.CountAsync();
                // TotalPaid sums the bill's payments, and the page is chosen by Skip and Take.
                response.Data = await query.Select(s => new
                {
                    s.SalesBillId,
                    s.ClientStockId,
                    s.CustomerId,
                    s.SellerId,
                    s.Notes,
                    s.Code,
                    s.ReleaseDate,
                    StockCode = s.ClientStock.Code,
                    StockName = s.ClientStock.Name,
                    CustomerCode = s.Customer.Code,
                    CustomerName = s.Customer.Name,
                    SellerName = s.Seller.Name,
                    s.Total,
                    s.Discount,
                    s.IsPaid,
                    TotalPaid = s.SalesBillPayment.Sum(s => s.Paid),
                }).Skip(model.Skip).Take(model.Take).ToListAsync();

                return response;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Search", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// Returns null when the bill is not found for this client or on error; otherwise it
        /// returns an anonymous object with the bill, its items with their returns, and the
        /// customer's price types.
        /// </summary>
        public async Task<object?> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                // FinalTotal is always 0 and SalesBillItem_Delete is an empty list, so the result
                // carries the same names that Edit later skips; Customer holds only the customer's
                // name.
                var bill = await db.SalesBills.Where(s => s.SalesBillId == id && s.ClientId == clientId)
                    .Include(s => s.Customer)
                    .ThenInclude(s => s.CustomerProductPriceType)
                    .ThenInclude(c => c.ProductPriceType)
                    .Include(s => s.ReturnedSalesBill)
                    .Include(s => s.SalesBillItem)
                    .ThenInclude(s => s.ReturnedSalesBillItem)
                    .Select(s => new
                    {
                        s.SalesBillId,
                        s.ClientStockId,
                        s.ProductPriceTypeId,
                        s.ClientBranchId,
                        s.CustomerId,
                        s.SellerId,
                        s.ReleaseDate,
                        s.DueDate,
                        s.Notes,
                        s.Total,
                        s.Discount,
                        s.Code,
                        s.ShipmentCostId,
                        s.ShipmentPrice,
                        s.AdditionalExpenses,
                        FinalTotal = 0,
                        SalesBillItem = s.SalesBillItem.Select(m => new
                        {
                            m.SalesBillItemId,
                            m.Code,
                            m.ProductId,
                            m.ProductUnitId,
                            m.Color,
                            m.Count,
                            m.ItemPrice,
                            m.SellingCommission,
                            m.ItemDiscount,
                            m.ItemVat,
                            m.Notes,
                            m.ExpirationDate,
                            ReturnedSalesBillItem = m.ReturnedSalesBillItem.Select(y => new
                            {
                                y.Count,
                                y.ItemPrice,
                                y.Notes,
                                y.Code,
                                y.ReturnedSalesBillItemId
                            })
                        }),
                        Customer = s.Customer.Name,
                        ReturnedSalesBill = s.ReturnedSalesBill.Select(x => new
                        {
                            x.ReleaseDate,
                            x.Total,
                            x.Notes,
                            x.Code,
                            x.ReturnedSalesBillId,
                        }),
                        SalesBillItem_Delete = new List<object>(),
                    })
                    .FirstOrDefaultAsync();
                if (bill == null)
                {
                    return null;
                }
                // All of the client's price types, ordered by code, are the fallback list when the
                // customer has none assigned.
                var productPriceTypeList = await db.ProductPriceTypes.Where(p => p.ClientId == clientId).OrderBy(p => p.Code).Select(p => new { id = p.ProductPriceTypeId, name = p.Name }).ToListAsync();
                var customer = await db.Customers.Where(c => c.ClientId == clientId && c.CustomerId == bill.CustomerId).Select(c => new
                {
                    c.CustomerId,
                    c.Code,
                    c.GenderId,
                    c.Name,
                    c.Mobile,
                    c.Email,
                    c.Notes,
                    assigned = c.CustomerProductPriceType.Select(x => new { id = x.ProductPriceTypeId, name = x.ProductPriceType.Name }).ToList()
                }).FirstOrDefaultAsync();

                var productPriceTypeLinked = customer?.assigned;
                // Example: a customer with two assigned price types gets just those two, and a
                // customer with none gets the client's whole list.
                var productPriceType = productPriceTypeLinked != null && productPriceTypeLinked.Count > 0 ? customer.assigned : productPriceTypeList; // in case there is no linked productpricetype


                // ProductPriceType carries the customer details together with the chosen price
                // type list, and is null when the customer is not found.
                return new
                {
                    bill.SalesBillId,
                    bill.ClientStockId,
                    bill.ProductPriceTypeId,
                    bill.ClientBranchId,
                    bill.CustomerId,
                    bill.SellerId,
                    bill.ReleaseDate,
                    bill.DueDate,
                    bill.Notes,
                    bill.Total,
                    bill.Discount,
                    bill.Code,
                    bill.ShipmentCostId,
                    bill.ShipmentPrice,
                    bill.AdditionalExpenses,
                    bill.FinalTotal,
                    bill.SalesBillItem,
                    bill.Customer,
                    bill.ReturnedSalesBill,
                    bill.SalesBillItem_Delete,
                    ProductPriceType = customer == null ? null : new
                    {
                        customer.CustomerId,
                        customer.Code,
                        customer.GenderId,
                        customer.Name,
                        customer.Mobile,
                        customer.Email,
                        customer.Notes,
                        productPriceType
                    },
                };
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/GetObjectById", clientId, clientUserId, id);
                return null;
            }
        }
        /// <summary>
        /// Returns null without starting a transaction when no items are sent; otherwise it returns
        /// GetById's result, or null after rollback and logging on failure.
        /// </summary>
        public async Task<object?> Insert(SalesBillViewModel model, int clientId, string clientUserId)
        {
            if (model.SalesBillItem == null || model.SalesBillItem.Count == 0)
            {
                return null;
            }
            var transaction = db.Database.BeginTransaction();
            try
            {
                // Without the ChangeBillPricing permission, the bill discount and all item
                // discounts are zeroed, and each item total is count times price plus VAT.
                var check = await clientUserService.CheckPermission(clientUserId, clientId, PartTypeEnum.SalesInvoices, PermissionTypeEnum.ChangeBillPricing);
                if (!check)
                {
                    model.Discount = 0;
                }
                await CheckClientUserClientStock(model.ClientStockId, clientUserId);
                SalesBill bill = Mapper.Map<SalesBill>(model);
                bill = await Set4C(bill, clientId, clientUserId);

                bill.SalesBillItem = new List<SalesBillItem>();
                // The total is rebuilt from the items and is not taken from the request.
                bill.Total = 0;
                var i = 0;

                // The next item code is read once and offset by i, so three items with nxt 40 get
                // codes 40, 41 and 42.
                int nxt = await NextCode<SalesBillItem>(clientId);

                if (model.SalesBillItem != null && model.SalesBillItem.Count > 0)
                {
                    foreach (var item in model.SalesBillItem)
                    {
                        if (!check)
                        {
                            item.ItemDiscount = 0;
                            item.ItemDiscountPercentage = 0;
                            item.IsPercentage = false;
                            float vat = item.Count * item.ItemPrice * (item.ItemVat / 100);
                            float total = item.Count * item.ItemPrice;
                            bill.Total += total + vat;
                        }
                        else
                        {
                            bill.Total += CalculateItemTotal(item);
                        }
                        var billItem = Mapper.Map<SalesBillItem>(item);
                        billItem.SellingCommission = await sellerHelper.GetSellingCommission(model.ProductPriceTypeId, item.ProductUnitId);
                        billItem.ClientId = clientId;
                        billItem.SalesBillId = bill.SalesBillId;
                        billItem.CreatedDate = DateTime.UtcNow;
                        billItem.CreatedId = clientUserId;
                        billItem.Code = nxt + i;
                        // Linking through the SalesBill navigation lets the bill and its items be
                        // saved together by the single SaveChangesAsync below.
                        billItem.SalesBill = bill;
                        bill.SalesBillItem.Add(billItem);
                        // Every product on the bill is marked IsLock, and the change is saved with
                        // the bill.
                        Model.ProductSection.Product? product = await db.Products.Where(s => s.ProductId == item.ProductId).FirstOrDefaultAsync();
                        if (product != null)
                        {
                            product.IsLock = true;
                        }
                        i++;
                    }
                }

                await db.SalesBills.AddAsync(bill);
                await db.SaveChangesAsync();
                // After this commit, a failure in the helpers below returns null but no longer
                // rolls the bill back.
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                await customerStatisticsHelper.Update(model.CustomerId, clientId, clientUserId);
                await stockTransactionLogHelper.Insert(type, bill.SalesBillId, bill.ClientStockId, bill.ReleaseDate, bill.SalesBillItem, clientId, clientUserId);
                // With inOutType at -1, the sold items are applied against the bill's stock.
                await stockTransactionStatisticsHelper.UpdateStatistics(bill.SalesBillItem, inOutType, bill.ClientStockId, clientId, clientUserId);
                await customerTransactionLogHelper.LogSalesBill(bill.SalesBillId, clientId, clientUserId);
                return await GetById(bill.SalesBillId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Insert", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns true once the bill and its items are removed and the follow-up helpers finish,
        /// or false after logging; a missing bill throws inside the try and also yields false.
        /// </summary>
        public override async Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                var data = await db.SalesBills
                    .Where(s => s.ClientId == clientId && s.SalesBillId == id)
                    .Include(s => s.SalesBillItem)
                    .FirstOrDefaultAsync() ?? throw new Exception("StockIncoming Not Found");
                // Items are removed before their bill, and both removals go in the same save.
                db.SalesBillItems.RemoveRange(data.SalesBillItem);
                db.SalesBills.Remove(data);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                await customerStatisticsHelper.Update(data.CustomerId, clientId, clientUserId);
                // data.SalesBillItem still holds the loaded items after removal, so they can be
                // applied with the opposite sign to take the sale out of the stock statistics.
                await stockTransactionStatisticsHelper.UpdateStatistics(data.SalesBillItem, inOutType * -1, data.ClientStockId, clientId, clientUserId);
                await stockTransactionLogHelper.Delete(type, id, clientId, clientUserId);
                await customerTransactionLogHelper.Delete(data.SalesBillId, CustomerTransactionLogTypeEnum.SalesBill, clientId, clientUserId);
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
                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
        }
    }
}
