/*
 * Builds, stores and serves per-product price statistics in a MongoDB collection, derived from the
 * SQL product, purchase-invoice and sales-bill tables. Each Update overload recalculates all of a
 * client's products, one product or a list of them through Calculate, then replaces the stored
 * document by deleting and inserting it. GetById reads the stored document and computes it on
 * first request, while Search filters and pages the collection. Calculate reads a product's
 * purchase and sales lines, converts each line price to a small-unit price through the product
 * helper, and summarises the results. The public methods log failures and return null or nothing.
 */
using AutoMapper;
using ClientModel.ProductSection;
using ClientService;
using Core.Interface;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.ProductSection;
using Mongo;
using Mongo.Precalculated.Product;
using MongoDB.Bson;
using MongoDB.Driver;
using System.Text.RegularExpressions;

namespace ClientService.ProductSection.Helper
{
    public class ProductStatisticsHelper : BaseService, IProductStatisticsHelper
    {

        IProductHelper productHelper;
        /// <summary>
        /// Bound in the constructor to the "ProductStatistics" collection of the configured
        /// database; every read and write here goes through it.
        /// </summary>
        readonly IMongoCollection<ProductStatistics> productStatistics;
        public ProductStatisticsHelper(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient, IProductHelper productHelper) : base(db, mapper, mongoDBSettings, mongoClient)
        {
            this.productHelper = productHelper;
             productStatistics = mongoClient.GetDatabase(mongoDBSettings.DatabaseName).GetCollection<ProductStatistics>("ProductStatistics");
        }

        /// <summary>
        /// All statistics are calculated before anything is deleted, so if one product throws, the
        /// client's stored documents stay as they were. Returns true on success and null after
        /// logging a failure.
        /// </summary>
        public async Task<bool?> Update(int clientId, string clientUserId)
        {
            try
            {
                List<Product> products = await db.Products.Where(s => s.ClientId == clientId).ToListAsync();
                List<ProductStatistics> list=new List<ProductStatistics>();
                foreach (Product item in products)
                {
                      ProductStatistics res= await Calculate(item.ProductId, item.ClientId);
                    list.Add(res);
                }
                  
                // Deleting and inserting are separate calls, so between them a search for this
                // client finds no documents.
                await productStatistics.DeleteManyAsync(s => s.ClientId == clientId);
                await productStatistics.InsertManyAsync(list);
                return true;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Update", clientId, clientUserId, null);
                return null;
            }
        }

        /// <summary>
        /// Recalculates one product and returns the same projection that GetById returns, or null
        /// if the product is missing or a call fails.
        /// </summary>
        public async Task<object> Update(int productId, int clientId, string clientUserId)
        {
            try
            {
                ProductStatistics res = await Calculate(productId, clientId);
                // Deleting by client and product before inserting makes a repeated update replace
                // the document rather than add a second one.
                await productStatistics.DeleteOneAsync(s => s.ClientId == clientId && s.ProductId==productId);
               await productStatistics.InsertOneAsync(res);
                return ResultObject(res);
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Update", clientId, clientUserId, productId);
                return null;
            }
        }


        /// <summary>
        /// Each item is stored as soon as it is calculated, so a failure partway leaves earlier
        /// items updated and later ones untouched. Duplicate product ids in the list are calculated
        /// again each time they appear.
        /// </summary>
        public async Task Update<T>(ICollection<T> list, int clientId, string clientUserId) where T : class, IStockItemInterface
        {
            try
            {
                foreach (T item in list)
                {
                    ProductStatistics res = await Calculate(item.ProductId, clientId);
                    await productStatistics.DeleteOneAsync(s => s.ClientId == clientId && s.ProductId == item.ProductId);
                    await productStatistics.InsertOneAsync(res);
                }
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Update", clientId, clientUserId, list);
            }
        }

        public async Task Update(List<int> list, int clientId, string clientUserId)
        {
            try
            {
                // Drops repeated ids so each product is calculated once, e.g. [5, 5, 7] becomes
                // [5, 7].
                list = list.Distinct().ToList();
                foreach (int item in list)
                {
                    ProductStatistics res = await Calculate(item, clientId);
                    await productStatistics.DeleteOneAsync(s => s.ClientId == clientId && s.ProductId == item);
                    await productStatistics.InsertOneAsync(res);

                }
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Update", clientId, clientUserId, list);
            }
        }

        /// <summary>
        /// When no document exists yet, Update calculates and stores one and returns the same
        /// projection, so both branches give callers one shape. A null from a failed Update is
        /// passed through.
        /// </summary>
        public async Task<object> GetById(int productId, int clientId, string clientUserId)
        {
            try
            {
                ProductStatistics data = await GetById(productId, clientId);
                if (data == null)
                    return await Update(productId, clientId, clientUserId);
                return ResultObject(data);
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Get", clientId, clientUserId, productId);
                return null;
            }
        }

        public async Task<SearchResponseViewModel> Search(ProductSearchModel model, int clientId, string clientUserId)
        {
            try
            {

                FilterDefinitionBuilder<ProductStatistics> filterBuilder = Builders<ProductStatistics>.Filter;
                List<FilterDefinition<ProductStatistics>> filters = new();

                if (!String.IsNullOrEmpty(model.ProductName))
                {
                    // Regex.Escape makes the input match as literal text anywhere in the name,
                    // ignoring case, so "a.b" matches only the characters "a.b".
                    filters.Add(filterBuilder.Regex("name", new BsonRegularExpression(new Regex(Regex.Escape(model.ProductName), RegexOptions.IgnoreCase))));
                }
                if (model.Code.HasValue)
                {
                    filters.Add(filterBuilder.Eq("code", model.Code));
                }
                if (!String.IsNullOrEmpty(model.BarCode))
                {
                    filters.Add(filterBuilder.Regex("barCode", new BsonRegularExpression(new Regex(Regex.Escape(model.BarCode), RegexOptions.IgnoreCase))));
                }
                // The client filter is always added, so And never gets an empty list and results
                // never include another client's documents.
                filters.Add(filterBuilder.Eq("clientId", clientId));
                FilterDefinition<ProductStatistics> combinedFilter = filterBuilder.And(filters);
                // Total counts every match before paging, so callers can work out the page count.
                SearchResponseViewModel res = new SearchResponseViewModel() { Total = (int)await productStatistics.CountDocumentsAsync(combinedFilter) };
                // Page is treated as 1-based: Page 3 with RecordPerPage 20 skips 40 documents and
                // returns up to 20.
                res.Data = await productStatistics.Find(combinedFilter).Skip((model.Page - 1) * model.RecordPerPage).Limit(model.RecordPerPage).ToListAsync();
                return res;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Search", clientId, clientUserId, model);
                return null;
            }
        }
        /// <summary>
        /// Matches on the stored field names "clientId" and "productId", the same lower-case names
        /// Search uses. Returns null when no document exists.
        /// </summary>
        public async Task<ProductStatistics> GetById(int productId, int clientId)
        {
            FilterDefinition<ProductStatistics> filter = Builders<ProductStatistics>.Filter.And(
       Builders<ProductStatistics>.Filter.Eq("clientId", clientId),
       Builders<ProductStatistics>.Filter.Eq("productId", productId)
   );
            return await productStatistics.Find(filter).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Projects six fields for callers and leaves out ClientId and the other stored fields.
        /// </summary>
        static object ResultObject(ProductStatistics data)
        {
            return new
            {
                data.ProductId,
                data.Name,
                data.Code,
                data.BarCode,
                data.SalesPrice,
                data.PurchasePrice,
            };
        }

        /// <summary>
        /// Throws when the product does not belong to this client. The public callers catch the
        /// exception and log it.
        /// </summary>
        async Task<ProductStatistics> Calculate(int productId, int clientId)
        {
            Product product = await db.Products.Where(s => s.ProductId == productId && s.ClientId == clientId).FirstOrDefaultAsync() ?? throw
                 new Exception("Product Not Found");

            var result = new ProductStatistics()
            {
                ProductId = product.ProductId,
                Name = product.Name,
                Code = product.Code,
                BarCode = product.BarCode,
                ClientId = clientId
            };
            // The two price queries run one after the other on the same DbContext, because EF Core
            // does not allow concurrent operations on one context.
            result.PurchasePrice = await GetProductPurchasingPrice(productId, clientId);
            result.SalesPrice = await GetProductSellingPrice(productId, clientId);
            return result;
        }

        /// <summary>
        /// Including PurchaseInvoice loads the invoice so each line can take its ReleaseDate.
        /// </summary>
        private async Task<PriceType> GetProductPurchasingPrice(int productId, int clientId)
        {
            List<Model.StockTransactionSection.Invoice.PurchaseInvoiceItem> purchaseInvoiceItems = await db.PurchaseInvoiceItems.Include(s => s.PurchaseInvoice).Where(s => s.ProductId == productId && s.ClientId == clientId).ToListAsync();
            // With no lines, a default PriceType is returned, because Min, Average and Max throw
            // on an empty sequence.
            if (purchaseInvoiceItems.Count == 0)
            {
                return new PriceType();
            }
            List<PriceLog> log = new List<PriceLog>();
            foreach (Model.StockTransactionSection.Invoice.PurchaseInvoiceItem item in purchaseInvoiceItems)
            {
                // Each line's price is divided by the value ConvertToSmallUnit returns for that
                // line's unit. For example, 120 for a unit that converts to 12 gives 10.
                log.Add(new PriceLog
                {
                    Id = item.PurchaseInvoiceItemId,
                    Code = item.Code,
                    SmallUnitPrice = item.ItemPrice / await productHelper.ConvertToSmallUnit(clientId, productId, item.ProductUnitId),
                    ProductId = item.ProductId,
                    Date = item.PurchaseInvoice.ReleaseDate
                });
            }
            // Every line counts once, whatever its quantity. Lines priced 10, 14 and 12 give
            // minimum 10, average 12, maximum 14 and three movements. First and last price follow
            // the invoice release date. Both sorts are stable, so lines with the same date resolve
            // to the earliest in query order.
            return new PriceType
            {
                Minimum = log.Min(s => s.SmallUnitPrice),
                Average = log.Average(s => s.SmallUnitPrice),
                Maximum = log.Max(s => s.SmallUnitPrice),
                MovementsNumber = purchaseInvoiceItems.Count,
                LastPrice = log.OrderByDescending(s => s.Date).First().SmallUnitPrice,
                FirstPrice = log.OrderBy(s => s.Date).First().SmallUnitPrice

            };
        }

        /// <summary>
        /// Mirrors the purchasing calculation over sales-bill lines, taking dates from each line's
        /// SalesBill.
        /// </summary>
        private async Task<PriceType> GetProductSellingPrice(int productId, int clientId)
        {
            List<Model.StockTransactionSection.Sales.SalesBillItem> salesBillItems = await db.SalesBillItems.Include(s => s.SalesBill).Where(s => s.ProductId == productId && s.ClientId == clientId).ToListAsync();
            if (salesBillItems.Count == 0)
            {
                // The same empty-sequence guard as the purchase side.
                return new PriceType();
            }
            List<PriceLog> log = new List<PriceLog>();
            foreach (Model.StockTransactionSection.Sales.SalesBillItem item in salesBillItems)
            {
                log.Add(new PriceLog
                {
                    Id = item.SalesBillItemId,
                    Code = item.Code,
                    SmallUnitPrice = item.ItemPrice / await productHelper.ConvertToSmallUnit(clientId, productId, item.ProductUnitId),
                    ProductId = item.ProductId,
                    Date = item.SalesBill.ReleaseDate
                });
            }
            // The same summary as the purchase side: an unweighted per-line average, with first
            // and last price ordered by bill release date.
            return new PriceType
            {
                Minimum = log.Min(s => s.SmallUnitPrice),
                Average = log.Average(s => s.SmallUnitPrice),
                Maximum = log.Max(s => s.SmallUnitPrice),
                MovementsNumber = salesBillItems.Count,
                LastPrice = log.OrderByDescending(s => s.Date).First().SmallUnitPrice,
                FirstPrice = log.OrderBy(s => s.Date).First().SmallUnitPrice

            };
        }
    }
}
