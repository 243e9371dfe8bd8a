/*
 * Keeps a per-client MongoDB collection of running stock balances, one document per product, stock
 * location and expiration day, in step with SQL stock movements. Every movement goes through
 * UpdateStatisticsCore, which finds the matching document with GetCore and then either creates it
 * with InsertCore or adjusts it with UpdateCore. A movement's sign is passed as type: +1 adds
 * stock and -1 removes it. Both write paths convert the item's count to the product's smallest
 * unit and rebuild the per-unit breakdown with Units. Recalculate clears a client's documents and
 * replays all of its SQL history, and Search pages through the result.
 */
using AutoMapper;
using ClientModel.StockTransactionSection;
using ClientService.ProductSection.Helper;
using Core.Helper;
using Core.Interface;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.ClientSection;
using Model.ProductSection;
using Model.StockTransactionSection;
using Model.StockTransactionSection.Invoice;
using Model.StockTransactionSection.Sales;
using MongoDB.Bson;
using MongoDB.Driver;
using Mongo;
using Mongo.Precalculated.StockTransaction;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace ClientService.StockTransactionSection.Helper;

public class StockTransactionStatisticsHelper : BaseService, IStockTransactionStatisticsHelper
{
    /// <summary>
    /// Handle to the "StockTransactionStatistics" collection in the configured database. Every
    /// read, insert and delete in this class goes through it.
    /// </summary>
    private readonly IMongoCollection<StockTransactionStatistics> stockTransactionStatistics;
    /// <summary>
    /// Supplies the factor that converts one of an item's units into the product's smallest unit.
    /// </summary>
    private IProductHelper productHelper;
    public StockTransactionStatisticsHelper(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient, IProductHelper productHelper)
        : base(db, mapper, mongoDBSettings, mongoClient)
    {
        this.productHelper = productHelper;
        stockTransactionStatistics = mongoClient.GetDatabase(mongoDBSettings.DatabaseName).GetCollection<StockTransactionStatistics>("StockTransactionStatistics");
    }

    /// <summary>
    /// Rebuilds the client's balances from scratch and returns true, or null after logging if any
    /// step throws. Documents written before a failure stay in place, because the delete at the
    /// start is not undone.
    /// </summary>
    public async Task<bool?> Recalculate(int clientId, string clientUserId)
    {
        try
        {
            FilterDefinition<StockTransactionStatistics> filter = MongoDB.Driver.Builders<StockTransactionStatistics>.Filter.Eq(s => s.ClientId, clientId);
            // Removes every balance document for the client so that the replay below starts from
            // zero instead of adding onto old totals.
            await stockTransactionStatistics.DeleteManyAsync(filter);

            //STOCK TRANSACTIONS
            List<StockIncomingItem> stockIncomingItemList = await db.StockIncomingItems
                .Include(s => s.StockIncoming)
                .Where(s => s.ClientId == clientId)
                .ToListAsync();
            foreach (var item in stockIncomingItemList)
            {
                await UpdateStatisticsCore(item, 1, item.StockIncoming!.ClientStockId, clientId);
            }

            List<StockOutcomingItem> stockOutcomingItemList = await db.StockOutcomingItems
                .Include(s => s.StockOutcoming)
                .Where(s => s.ClientId == clientId)
                .ToListAsync();
            foreach (var item in stockOutcomingItemList)
            {
                await UpdateStatisticsCore(item, -1, item.StockOutcoming!.ClientStockId, clientId);
            }

            List<SalesBillItem> salesBillItemList = await db.SalesBillItems
                .Include(s => s.SalesBill)
                .Where(s => s.ClientId == clientId)
                .ToListAsync();
            foreach (var item in salesBillItemList)
            {
                await UpdateStatisticsCore(item, -1, item.SalesBill!.ClientStockId, clientId);
            }

            List<PurchaseInvoiceItem> purchaseInvoiceItemList = await db.PurchaseInvoiceItems
                .Include(s => s.PurchaseInvoice)
                .Where(s => s.ClientId == clientId)
                .ToListAsync();
            foreach (var item in purchaseInvoiceItemList)
            {
                await UpdateStatisticsCore(item, 1, item.PurchaseInvoice!.ClientStockId, clientId);
            }

            List<StockTransferItem> stockTransferItemList = await db.StockTransferItems
                .Include(s => s.StockTransfer)
                .Where(s => s.ClientId == clientId)
                .ToListAsync();
            foreach (var item in stockTransferItemList)
            {
                // A transfer is applied twice: it removes stock from the source location and adds
                // the same amount to the destination location.
                await UpdateStatisticsCore(item, -1, item.StockTransfer!.FromClientStockId, clientId);
                await UpdateStatisticsCore(item, 1, item.StockTransfer!.ToClientStockId, clientId);
            }

            List<ReturnedSalesBillItem> returnedSalesBillItemList = await db.ReturnedSalesBillItems
                .Include(s => s.SalesBillItem)
                .Include(s => s.ReturnedSalesBill)
                .ThenInclude(s => s.SalesBill)
                .Where(s => s.ClientId == clientId)
                .ToListAsync();
            foreach (var item in returnedSalesBillItemList)
            {
                // A returned line keeps only its own count and notes. Product, unit and expiration
                // come from the original sale line, so the return lands on the same balance
                // document as that sale.
                StockItemModel model = new StockItemModel { ProductId = item.SalesBillItem.ProductId, ProductUnitId = item.SalesBillItem.ProductUnitId, Count = item.Count, ExpirationDate = item.SalesBillItem.ExpirationDate, Notes = item.Notes };
                // Returned goods go back into the stock the original sales bill took them from, so
                // the sign is +1.
                await UpdateStatisticsCore(model, 1, item.ReturnedSalesBill.SalesBill.ClientStockId, clientId);
            }

            List<ReturnedPurchaseInvoiceItem> returnedPurchaseInvoiceItemList = await db.ReturnedPurchaseInvoiceItems
                .Include(s => s.PurchaseInvoiceItem)
                .Include(s => s.ReturnedPurchaseInvoice)
                .ThenInclude(s => s.PurchaseInvoice)
                .Where(s => s.ClientId == clientId)
                .ToListAsync();
            foreach (var item in returnedPurchaseInvoiceItemList)
            {
                StockItemModel model = new StockItemModel { ProductId = item.PurchaseInvoiceItem.ProductId, ProductUnitId = item.PurchaseInvoiceItem.ProductUnitId, Count = item.Count, ExpirationDate = item.PurchaseInvoiceItem.ExpirationDate, Notes = item.Notes };
                // Goods returned to a supplier leave the stock the purchase invoice filled, so the
                // sign is -1.
                await UpdateStatisticsCore(model, -1, item.ReturnedPurchaseInvoice.PurchaseInvoice.ClientStockId, clientId);
            }

            return true;

        }
        catch (Exception ex)
        {
            await LogError(ex, GetType().Name + "/Recalculate", clientId, clientUserId, null);
            return null;
        }
    }

    /// <summary>
    /// Applies a caller's list of items to one stock location, one item at a time. Exceptions are
    /// logged but not rethrown, so items processed before a failure stay applied and the caller
    /// gets no error.
    /// </summary>
    public async Task UpdateStatistics<T>(ICollection<T> list, int type, int clientStockId, int clientId, string clientUserId) where T : class, IStockItemInterface
    {
        try
        {
            foreach (T item in list)
            {
                await UpdateStatisticsCore(item, type, clientStockId, clientId);
            }
        }
        catch (Exception ex)
        {
            await LogError(ex, GetType().Name + "/UpdateStatistics", clientId, clientUserId, new { list = list, type = type, clientStockId = clientStockId });
        }
    }

    /// <summary>
    /// Returns one page of the client's balances that match every filter that is set. Null or empty
    /// lists and values add no condition. Returns null after logging if anything throws.
    /// </summary>
    public async Task<SearchResponseViewModel> Search(StockTransactionReportSearchModel model, int clientId, string clientUserId)
    {
        try
        {
            FilterDefinitionBuilder<StockTransactionStatistics> builder = MongoDB.Driver.Builders<StockTransactionStatistics>.Filter;

            FilterDefinition<StockTransactionStatistics> filter = builder.Eq(s => s.ClientId, clientId);

            if (model.ClientStockList != null && model.ClientStockList.Any())
                filter &= builder.In(s => s.ClientStockId, model.ClientStockList);

            if (model.ProductCategoryList != null && model.ProductCategoryList.Any())
                filter &= builder.In(s => s.ProductCategoryId, model.ProductCategoryList.Cast<int?>()) & builder.Ne(s => s.ProductCategoryId, null);

            if (model.ProductId != null)
                filter &= builder.Eq(s => s.ProductId, model.ProductId.Value);

            if (model.ExpirationDate.HasValue)
                filter &= builder.Eq(s => s.ExpirationDate, model.ExpirationDate.Value);

            if (model.ProductList != null && model.ProductList.Any())
                filter &= builder.In(s => s.ProductId, model.ProductList);

            if (!string.IsNullOrEmpty(model.ProductName))
                filter &= builder.Regex(s => s.ProductName, new BsonRegularExpression(Regex.Escape(model.ProductName), "i"));

            List<StockTransactionStatistics> list = await stockTransactionStatistics.Find(filter)
                .Skip((model.Page - 1) * model.RecordPerPage)
                .Limit(model.RecordPerPage)
                .ToListAsync();

            return new SearchResponseViewModel
            {
                Total = (int)await stockTransactionStatistics.CountDocumentsAsync(filter),
                Data = list.Select(s => new
                {
                    s.ProductId,
                    s.ProductName,
                    s.Quantity,
                    s.ExpirationDate,
                    s.ProductCategoryId,
                    s.ProductCategoryName,
                    s.ClientStockId,
                    s.ClientStockName,
                    s.CreatedDate,
                    s.ModifiedDate,
                    s.Units
                })
            };
        }
        catch (Exception ex)
        {
            await LogError(ex, GetType().Name + "/Search", clientId, clientUserId, model);
            return null;
        }
    }

    /// <summary>
    /// Creates the first balance document for a product, location and expiration day. It throws if
    /// the stock location or the product does not belong to the client.
    /// </summary>
    private async Task InsertCore<T>(T item, int type, int clientStockId, int clientId) where T : class, IStockItemInterface
    {
        ClientStock clientStock = await db.ClientStocks.Where(s => s.ClientStockId == clientStockId && s.ClientId == clientId).FirstOrDefaultAsync() ?? throw new Exception("Client Stock Id " + clientStockId + " Not Found");

        Product product = await db.Products
                            .Include(s => s.ProductCategory)
                            .Where(s => s.ProductId == item.ProductId && s.ClientId == clientId).FirstOrDefaultAsync() ?? throw new Exception("Product Id " + item.ProductId + " Not Found");

        // Gives the number of smallest units in one of the item's units, for example 12 if one
        // pack holds 12 pieces.
        double quantity = await productHelper.ConvertToSmallUnit(clientId, item.ProductId, item.ProductUnitId);


        StockTransactionStatistics obj = new()
        {
            ClientId = clientId,
            ClientStockId = clientStockId,
            ClientStockName = clientStock.Name,
            Quantity = item.Count * quantity * type,
            ProductId = item.ProductId,
            ProductName = product.Name,
            ProductCategoryId = product.ProductCategoryId,
            ProductCategoryName = product.ProductCategory?.Name,
            ExpirationDate = DateTimeHelper.ResetTime(item.ExpirationDate),
            CreatedDate = DateTime.UtcNow
        };
        obj.Units = await Units(item.ProductId, obj.Quantity);

        await stockTransactionStatistics.InsertOneAsync(obj);
    }

    /// <summary>
    /// Adds the signed movement to an existing document and recomputes its unit breakdown. It then
    /// replaces the stored document by deleting the one that matches the key and inserting the
    /// modified object.
    /// </summary>
    private async Task UpdateCore<T>(StockTransactionStatistics obj, T item, int type, int clientStockId, int clientId) where T : class, IStockItemInterface
    {
        double quantity = await productHelper.ConvertToSmallUnit(clientId, item.ProductId, item.ProductUnitId);
        // Uses the same smallest-unit arithmetic as InsertCore, so the running total stays in one
        // unit.
        obj.Quantity += item.Count * quantity * type;
        obj.ModifiedDate = DateTime.UtcNow;
        obj.Units = await Units(item.ProductId, obj.Quantity);

        FilterDefinitionBuilder<StockTransactionStatistics> builder = MongoDB.Driver.Builders<StockTransactionStatistics>.Filter;

        FilterDefinition<StockTransactionStatistics> filter = builder.And(
            builder.Eq(log => log.ClientStockId, clientStockId),
            builder.Eq(log => log.ProductId, item.ProductId),
            builder.Eq(log => log.ExpirationDate, DateTimeHelper.ResetTime(item.ExpirationDate)),
            builder.Eq(log => log.ClientId, clientId));
        await stockTransactionStatistics.DeleteOneAsync(filter);
        await stockTransactionStatistics.InsertOneAsync(obj);
    }

    /// <summary>
    /// Finds the balance document for a product, location and expiration day, or returns null if
    /// there is none.
    /// </summary>
    private async Task<StockTransactionStatistics?> GetCore(int productId, int clientStockId, DateTime? expirationDate)
    {
        // Resetting the time here matches the day-level values stored by InsertCore. A null
        // expiration date stays null and matches only documents whose expiration is null.
        expirationDate = DateTimeHelper.ResetTime(expirationDate);
        FilterDefinitionBuilder<StockTransactionStatistics> builder = MongoDB.Driver.Builders<StockTransactionStatistics>.Filter;

        FilterDefinition<StockTransactionStatistics> filter = builder.Empty;

        filter &= builder.Eq(log => log.ProductId, productId);
        filter &= builder.Eq(log => log.ClientStockId, clientStockId);

        filter &= builder.Eq(log => log.ExpirationDate, expirationDate);

        return await stockTransactionStatistics.Find(filter).FirstOrDefaultAsync();
    }

    /// <summary>
    /// Splits a quantity in smallest units into whole counts of each of the product's units, in the
    /// order the query returns them. For example, take box (Order 1, factor 10), pack (Order 2,
    /// factor 12) and piece (factor 0) with quantity 250. Box gets 250/120 = 2 with 10 left over,
    /// pack gets 10/12 = 0 with 10 left over, and piece gets 10.
    /// </summary>
    private async Task<ICollection<StockTransactionStatisticsUnit>> Units(int productId, double quantity)
    {
        var unitList = await db.ProductUnits
            .AsNoTracking()
            .Include(s => s.Unit)
            .Where(s => s.ProductId == productId)
            .Select(s => new
            {
                s.ProductUnitId,
                s.UnitId,
                s.ConversionFactor,
                s.Code,
                s.Order,
                UnitCode = s.Unit!.Code,
                UnitName = s.Unit!.Name,
            })
            .ToListAsync();

        double? remainingQuantity = quantity;
        var items = new List<StockTransactionStatisticsUnit>();

        for (int i = 0; i < unitList.Count; i++)
        {
            var unit = unitList[i];

            // A zero factor marks the unit that takes everything left over, untruncated. No later
            // units are listed after it.
            if (unit.ConversionFactor == 0)
            {
                items.Add(new StockTransactionStatisticsUnit
                {
                    UnitName = unit.UnitName,
                    Count = (decimal)remainingQuantity!.Value,
                    UnitId = unit.UnitId
                });
                break;
            }

            double? adjustedConversionFactor = 1;
            // The unit's size in smallest units is the product of every nonzero, non-null factor
            // whose Order is at or after this unit's Order, including its own factor.
            foreach (var u in unitList)
            {
                if (u.ConversionFactor != 0 && u.ConversionFactor != null && u.Order >= unit.Order)
                    adjustedConversionFactor *= u.ConversionFactor;
            }

            double? count = remainingQuantity / adjustedConversionFactor;
            // The remainder carries down to the next unit. Because the modulus keeps the sign of
            // the dividend, a negative balance breaks down into negative counts.
            remainingQuantity = remainingQuantity % adjustedConversionFactor;

            items.Add(new StockTransactionStatisticsUnit
            {
                UnitName = unit.UnitName,
                Count = Math.Truncate((decimal)count.Value),
                UnitId = unit.UnitId
            });
        }

        return items;
    }

    /// <summary>
    /// Sends each movement either to the insert path or to the update path, depending on whether a
    /// document for its product, location and expiration day already exists.
    /// </summary>
    private async Task UpdateStatisticsCore<T>(T item, int type, int clientStockId, int clientId) where T : class, IStockItemInterface
    {
        StockTransactionStatistics? obj = await GetCore(item.ProductId, clientStockId, item.ExpirationDate);
        if (obj == null)
        {
            await InsertCore(item, type, clientStockId, clientId);
        }
        else
        {
            await UpdateCore(obj, item, type, clientStockId, clientId);
        }
    }
}
