/*
 * Keeps a MongoDB collection of stock transaction log entries in step with stock transactions and
 * serves paged searches over it, storing one document per item line. Insert, Update and Delete
 * wrap private cores and pass any exception to LogError instead of rethrowing it. Update reuses
 * both cores: it removes every document for a transaction key, then rebuilds them from the new
 * item list. InsertCore reads the client stock and each product from the SQL context and copies
 * their names into each document, so searches by product or stock name need no join.
 */
using AutoMapper;
using ClientModel.StockTransactionSection;
using Core.Interface;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Model;
using MongoDB.Bson;
using MongoDB.Driver;
using Mongo;
using Mongo.Precalculated.StockTransaction;
using Model.ClientSection;
using Model.ProductSection;

namespace ClientService.StockTransactionSection.Helper
{
    public class StockTransactionLogHelper : BaseService, IStockTransactionLogHelper
    {
        /// <summary>
        /// Handle to the "StockTransactionLog" collection in the configured database, shared by
        /// every method here.
        /// </summary>
        private readonly IMongoCollection<StockTransactionLog> stockTransactionLog;

        public StockTransactionLogHelper(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
            this.stockTransactionLog = mongoClient.GetDatabase(mongoDBSettings.DatabaseName).GetCollection<StockTransactionLog>("StockTransactionLog");
        }

        /// <summary>
        /// Builds one AND filter that is always scoped to the client, adding each criterion only
        /// when the model supplies it; null or empty lists and a blank product name add nothing. On
        /// any exception it logs and returns null.
        /// </summary>
        public async Task<SearchResponseViewModel> Search(StockTransactionReportSearchModel model, int clientId, string? clientUserId)
        {
            try
            {
                var builder = Builders<StockTransactionLog>.Filter;
                var filter = builder.Eq(log => log.ClientId, clientId);

                if (model.ClientStockList != null && model.ClientStockList.Any())
                {
                    filter &= builder.In(log => log.ClientStockId, model.ClientStockList);
                }
                if (model.ProductId.HasValue)
                {
                    filter &= builder.Eq(log => log.ProductId, model.ProductId);
                }
                if (model.DateFrom.HasValue || model.DateTo.HasValue)
                {
                    // Starting from Empty lets either bound stand alone; with both set, Date must
                    // fall in the inclusive range DateFrom..DateTo.
                    var dateFilter = builder.Empty;
                    if (model.DateFrom.HasValue)
                    {
                        dateFilter &= builder.Gte(log => log.Date, model.DateFrom);
                    }
                    if (model.DateTo.HasValue)
                    {
                        dateFilter &= builder.Lte(log => log.Date, model.DateTo);
                    }
                    filter &= dateFilter;
                }
                if (model.ExpirationDate.HasValue)
                {
                    filter &= builder.Eq(log => log.ExpirationDate, model.ExpirationDate);
                }
                if (model.ProductList != null && model.ProductList.Any())
                {
                    filter &= builder.In(log => log.ProductId, model.ProductList);
                }
                if (model.LogTypeList != null && model.LogTypeList.Any())
                {
                    filter &= builder.In(log => log.Type, model.LogTypeList);
                }
                if (!string.IsNullOrWhiteSpace(model.ProductName))
                {
                    // ProductName is used as a case-insensitive regular expression that can match
                    // anywhere in the stored name, so characters such as '.' or '(' keep their
                    // regex meaning.
                    var regexFilter = new BsonRegularExpression(model.ProductName, "i");
                    filter &= builder.Regex(log => log.ProductName, regexFilter);
                }

                // Page counts from 1 and results are newest first: Page 3 with RecordPerPage 20
                // skips 40 documents and takes the next 20.
                var list = await stockTransactionLog.Find(filter).SortByDescending(log => log.Date)
                    .Skip((model.Page - 1) * model.RecordPerPage)
                    .Limit(model.RecordPerPage)
                    .ToListAsync();

                // Total counts every document matching the same filter without paging, so the
                // caller can work out the page count; Data projects each log into an anonymous
                // object.
                return new SearchResponseViewModel
                {
                    Total = (int)await stockTransactionLog.CountDocumentsAsync(filter),
                    Data = list.Select(s => new
                    {
                        s.Type,
                        s.Id,
                        s.ProductId,
                        s.ProductName,
                        s.ProductUnitId,
                        s.UnitName,
                        s.ClientStockId,
                        s.StockName,
                        s.Quantity,
                        s.ExpirationDate,
                        s.Date,
                        s.Notes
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
        /// Errors are logged under the "/InsertList" tag together with the full argument set.
        /// </summary>
        public async Task Insert<T>(string type, int id, int clientStockId, DateTime date, ICollection<T> list, int clientId, string? clientUserId) where T : class, IStockItemInterface
        {
            try
            {
                await InsertCore(type, id, clientStockId, date, list, clientId);
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/InsertList", clientId, clientUserId, new { type, id, clientStockId, date, list });
            }
        }

        /// <summary>
        /// The delete and insert are separate calls with no transaction. If InsertCore throws, the
        /// old documents are already gone, and only the items inserted before the failure remain.
        /// </summary>
        public async Task Update<T>(string type, int id, int clientStockId, DateTime date, ICollection<T> list, int clientId, string? clientUserId) where T : class, IStockItemInterface
        {
            try
            {
                await DeleteCore(type, id, clientId);
                await InsertCore(type, id, clientStockId, date, list, clientId);

            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/UpdateList", clientId, clientUserId, new { type, id, clientStockId, date, list });
            }
        }

        public async Task Delete(string type, int id, int clientId, string? clientUserId)
        {
            try
            {
                await DeleteCore(type, id, clientId);
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Delete", clientId, clientUserId, new { type, id });
            }
        }

        /// <summary>
        /// A transaction is keyed by type, id and client together, so the same id under another
        /// type or client is left untouched.
        /// </summary>
        private async Task DeleteCore(string type, int id, int clientId)
        {
            var filter = Builders<StockTransactionLog>.Filter.And(
                Builders<StockTransactionLog>.Filter.Eq(log => log.Type, type),
                Builders<StockTransactionLog>.Filter.Eq(log => log.Id, id),
                Builders<StockTransactionLog>.Filter.Eq(log => log.ClientId, clientId));

            await stockTransactionLog.DeleteManyAsync(filter);
        }

        private async Task InsertCore<T>(string type, int id, int clientStockId, DateTime date, ICollection<T> list, int clientId) where T : class, IStockItemInterface
        {
            // Looking the stock up by client as well means a stock belonging to another client is
            // treated as not found.
            var clientStock = await db.ClientStocks.Where(s => s.ClientStockId == clientStockId && s.ClientId == clientId).FirstOrDefaultAsync();
            if (clientStock == null)
            {
                throw new Exception("Client Stock Id " + clientStockId.ToString() + " Not Found");
            }

            // Each item is inserted on its own, so a failure on a later item leaves the earlier
            // ones stored. An empty list inserts nothing, but the stock lookup still runs.
            foreach (var item in list)
            {
                // The product must belong to the same client. Its units are loaded so the unit
                // name can be copied.
                var product = await db.Products.Include(s => s.ProductUnit).ThenInclude(s => s.Unit).Where(s => s.ProductId == item.ProductId && s.ClientId == clientId).FirstOrDefaultAsync();
                if (product == null)
                {
                    throw new Exception("Product with Id " + item.ProductId + " Not Found");
                }
                // ProductUnitId must be one of this product's units; otherwise unit is null and
                // the insert aborts.
                var unit = product.ProductUnit.FirstOrDefault(s => s.ProductUnitId == item.ProductUnitId)?.Unit.Name;
                if(unit == null)
                {
                    throw new Exception("Error in Product Unit");
                }

                var stockTransaction = new StockTransactionLog
                {
                    Type = type,
                    ProductId = item.ProductId,
                    ProductName = product.Name,
                    ProductUnitId = item.ProductUnitId,
                    UnitName = unit,
                    Date = date,
                    ClientStockId = clientStockId,
                    Id = id,
                    Notes = item.Notes,
                    Quantity = item.Count,
                    ExpirationDate = item.ExpirationDate,
                    StockName = clientStock.Name,
                    ClientId = clientId
                };
                // The item's Count is stored as Quantity, and the names are copied as they are at
                // insert time.
                await stockTransactionLog.InsertOneAsync(stockTransaction);
            }
        }
    }
}
