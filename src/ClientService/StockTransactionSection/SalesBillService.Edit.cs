/*
 * Updates an existing sales bill and its items inside one SQL transaction while keeping the stock
 * statistics in step. The stored items are first applied to the stock statistics with the opposite
 * of inOutType. Each submitted item is then updated or added, listed ids are removed, the bill
 * total is rebuilt from the items, and the base Edit saves the header. After commit, the customer
 * statistics, stock log and stock statistics are refreshed from the items as now stored, and the
 * bill is returned in GetById's shape. On any exception the transaction is rolled back, the old
 * statistics are applied again if they were taken out, and null is returned.
 */
using ClientModel.StockTransactionSection.Sales;
using Core.Enum.Table;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.StockTransactionSection.Sales;
using Mongo.Precalculated.StockTransaction;

namespace ClientService.StockTransactionSection
{
    public partial class SalesBillService
    {
        /// <summary>
        /// Returns null without changing anything when the bill id or items are missing, when the
        /// customer or seller id is not positive, or when no bill with that id belongs to clientId;
        /// otherwise it returns GetById's result, or null on failure.
        /// </summary>
        public async Task<object?> Edit(SalesBillViewModel model, int clientId, string clientUserId)
        {
            if (model.SalesBillId == null || model.SalesBillItem == null || model.SalesBillItem.Count == 0)
            {
                return null;
            }
            if (model.CustomerId <= 0 || model.SellerId <= 0)
            {
                return null;
            }
            SalesBill? data = await db.SalesBills
               .Include(e => e.SalesBillItem)
               .Where(s => s.ClientId == clientId && s.SalesBillId == model.SalesBillId)
               .FirstOrDefaultAsync();
            if (data == null)
            {
                return null;
            }

            var transaction = db.Database.BeginTransaction();
            // Records whether the old items have already been taken out of the stock statistics,
            // so the catch knows whether to apply them again.
            var reversed = false;
            try
            {
                // Undoes the stored bill's effect first: with inOutType at -1, the old items are
                // passed with +1 against the bill's stored stock, before any item is changed.
                await stockTransactionStatisticsHelper.UpdateStatistics(data.SalesBillItem, inOutType * -1, data.ClientStockId, clientId, clientUserId);
                reversed = true;

                // Without the ChangeBillPricing permission, the bill discount and every item
                // discount are forced to zero, so pricing sent in the request is not kept.
                var check = await clientUserService.CheckPermission(clientUserId, clientId, PartTypeEnum.SalesInvoices, PermissionTypeEnum.ChangeBillPricing);
                if (!check)
                {
                    model.Discount = 0;
                }
                await CheckClientUserClientStock(model.ClientStockId, clientUserId);

                // The total is rebuilt from the submitted items, and any Total in the request is
                // discarded.
                model.Total = 0;

                if (model.SalesBillItem != null && model.SalesBillItem.Count > 0)
                {
                    foreach (var item in model.SalesBillItem)
                    {
                        if (!check)
                        {
                            item.ItemDiscount = 0;
                            item.ItemDiscountPercentage = 0;
                            item.IsPercentage = false;

                            // Example: Count 2, ItemPrice 100 and ItemVat 14 give a vat of 28 and
                            // a total of 200, so 228 is added to the bill total.
                            float vat = item.Count * item.ItemPrice * (item.ItemVat / 100);
                            float total = item.Count * item.ItemPrice;

                            model.Total += total + vat;
                        }
                        else
                        {
                            // CalculateItemTotal also writes the derived discount fields back onto
                            // the item, and the mapping or copy below then stores them.
                            model.Total += CalculateItemTotal(item);
                        }


                        SalesBillItem? obj = null;
                        // Only an item with a positive id that belongs to this client and bill is
                        // updated; any other item, including one whose id is not found, is
                        // inserted as new.
                        if (item.SalesBillItemId.GetValueOrDefault() > 0)
                        {
                            obj = await db.SalesBillItems.Where(s => s.ClientId == clientId && s.SalesBillId == data.SalesBillId && s.SalesBillItemId == item.SalesBillItemId).FirstOrDefaultAsync();
                        }
                        if (obj == null)
                        {
                            obj = Mapper.Map<SalesBillItem>(item);
                            obj.SellingCommission = await sellerHelper.GetSellingCommission(model.ProductPriceTypeId,item.ProductUnitId);
                            obj.ClientId = clientId;
                            obj.SalesBillId = data.SalesBillId;
                            // Each new item gets the client's next item code and is saved at once,
                            // inside the open transaction, before the loop moves on.
                            obj.Code = await NextCode<SalesBillItem>(clientId);
                            obj.CreatedId = clientUserId;
                            obj.CreatedDate = DateTime.UtcNow;
                            db.SalesBillItems.Add(obj);
                            await db.SaveChangesAsync();
                        }
                        else
                        {
                            // Only these fields are copied; the stored item's other columns keep
                            // their values.
                            obj.ProductId = item.ProductId;
                            obj.ProductUnitId = item.ProductUnitId;
                            obj.Color = item.Color;
                            obj.Count = item.Count;
                            obj.Notes = item.Notes;
                            obj.ItemPrice = item.ItemPrice;
                            obj.ItemDiscount = item.ItemDiscount;
                            obj.ItemVat = item.ItemVat;
                            obj.ExpirationDate = item.ExpirationDate;
                            obj.SellingCommission = await sellerHelper.GetSellingCommission(model.ProductPriceTypeId, item.ProductUnitId);
                            obj = Set2M(obj, clientUserId);
                            await db.SaveChangesAsync();
                        }

                        // Every product sold on the bill is marked IsLock, and the change is saved
                        // by a later SaveChangesAsync.
                        Model.ProductSection.Product? product = await db.Products.Where(s => s.ProductId == item.ProductId).FirstOrDefaultAsync();
                        if (product != null)
                        {
                            product.IsLock = true;
                        }
                    }
                }
                // Ids in SalesBillItem_Delete that match no item of this bill and client are
                // ignored.
                if (model.SalesBillItem_Delete != null && model.SalesBillItem_Delete.Count > 0)
                {
                    foreach (var item in model.SalesBillItem_Delete)
                    {
                        SalesBillItem? obj = await db.SalesBillItems.Where(s => s.ClientId == clientId && s.SalesBillId == data.SalesBillId && s.SalesBillItemId == item).FirstOrDefaultAsync();
                        if (obj != null)
                        {
                            db.Remove(obj);
                        }
                    }
                }

                // Without a code in the request, the bill keeps its stored code.
                if (model.Code == null)
                {
                    model.Code = data.Code;
                }

                // The item lists, Customer and FinalTotal are added to skipedProperty before the
                // base Edit, which receives the whole view model.
                skipedProperty.AddRange(new List<string> { "SalesBillItem", "SalesBillItem_Delete", "Customer", "FinalTotal" });
                var bill = await base.Edit(model, clientId, clientUserId) ?? throw new Exception("Sales Bill Not Found");
                if (bill?.SalesBillId == null)
                {
                    throw new Exception("Sales Bill Not Found");
                }
                await db.SaveChangesAsync();
                // Committing here means the customer statistics, stock log and statistics below
                // run only after the SQL changes are final.
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                await customerStatisticsHelper.Update(model.CustomerId, clientId, clientUserId);

                // Items are read again from the database, so the log and statistics reflect
                // additions, updates and removals alike.
                var newItemList = await db.SalesBillItems.Where(s => s.ClientId == clientId && s.SalesBillId == data.SalesBillId).ToListAsync();
                await stockTransactionLogHelper.Update(type, data.SalesBillId, bill.ClientStockId, bill.ReleaseDate, newItemList, clientId, clientUserId);
                await stockTransactionStatisticsHelper.UpdateStatistics(newItemList, inOutType, bill.ClientStockId, clientId, clientUserId);
                // Cleared once the new items are applied, so a later failure does not add the old
                // items back on top of them.
                reversed = false;
                await customerTransactionLogHelper.LogSalesBill(data.SalesBillId, clientId, clientUserId);
                return await GetById(data.SalesBillId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                // After commit there is no current transaction, so a rollback is attempted only
                // when the failure came before the commit.
                if (db.Database.CurrentTransaction != null) await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                if (reversed)
                {
                    // data.SalesBillItem still holds the items loaded at the start, so the old
                    // state is applied again against the original stock.
                    await stockTransactionStatisticsHelper.UpdateStatistics(data.SalesBillItem, inOutType, data.ClientStockId, clientId, clientUserId);
                }
                await LogError(ex, GetType().Name + "/Edit", clientId, clientUserId, model);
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
    }
}
