/*
 * Runs client-scoped create, read, update, delete and search operations for products, their units
 * and their prices, using an Entity Framework context and AutoMapper view models. Every query
 * filters on clientId, so one client never reads or changes another client's rows. Insert, Edit
 * and Delete each open a database transaction, save the product and its child rows together, and
 * commit only when all steps succeed. Insert and Edit finish by calling GetById, so callers get
 * the product and its children as re-read from the database. Failures are logged through the base
 * LogError and turned into a null or false return instead of an exception.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using ClientModel.ProductSection;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Model;
using Model.ProductSection;
using Mongo;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ClientService.ProductSection
{
    /// <summary>
    /// Product service built on the generic base business service, which supplies db, Mapper,
    /// skipedProperty, NextCode, Set4C, LogError and a two-argument GetById.
    /// </summary>
    public class ProductService : BaseBusinessService<Product, ProductViewModel>, IProductService
    {
        public ProductService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
            // Adds IsLock to the base's skipedProperty list once per service instance, before any
            // method on this class runs.
            skipedProperty.Add("IsLock");
        }

        /// <summary>
        /// Listing every product of a client is blocked here; callers must use Search or
        /// SearchByTrem, which filter and page.
        /// </summary>
        public override Task<List<ProductViewModel>> GetAll(int clientId, string clientUserId)
        {
            throw new Exception("you're not allowed to call this function");
        }

        public override async Task<ProductViewModel> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                // The product row is found by id and client together, so an id owned by another
                // client gives null.
                var result = await db.Products.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ProductId == id);
                var doc = Mapper.Map<ProductViewModel>(result);
                if (doc == null)
                {
                    return null;
                }


                {
                    // Units and prices are read in two extra untracked queries after the product,
                    // each again limited to the same client.
                    var dResult = await db.ProductUnits.Where(s => s.ProductId == doc.ProductId && s.ClientId == clientId).AsNoTracking().ToListAsync();
                    doc.ProductUnit = Mapper.Map<List<ProductUnitViewModel>>(dResult);
                }

                {
                    var dResult = await db.ProductPrices.Where(s => s.ProductId == doc.ProductId && s.ClientId == clientId).AsNoTracking().ToListAsync();
                    doc.ProductPrice = Mapper.Map<List<ProductPriceViewModel>>(dResult);
                }



                return doc;
            }
            catch (Exception ex)
            {
                // Any failure while reading is logged with the requested id, and the caller gets
                // null, the same as for a missing product.
                await LogError(ex, GetType().Name + "/GetById", clientId, clientUserId, id);
                return null;
            }
        }

        public override async Task<ProductViewModel> Insert(ProductViewModel model, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                var result = Mapper.Map<Product>(model);
                result = await Set4C(result, clientId, clientUserId);
                result.ProductUnit = new List<ProductUnit>();
                // Unit codes are handed out in sequence from one NextCode call: if NextCode
                // returns 10 and the model has three units, they get codes 10, 11 and 12.
                int index = 0;
                int code = await NextCode<ProductUnit>(clientId);
                // Only the unit list is copied from the model here; a null or empty list inserts
                // the product with no units.
                if (model.ProductUnit != null && model.ProductUnit.Count > 0)
                {
                    foreach (var item in model.ProductUnit)
                    {
                        var dResult = Mapper.Map<ProductUnit>(item);
                        dResult.ClientId = clientId;
                        // result.ProductId is not yet assigned by the database at this point; the
                        // units are also added to result.ProductUnit, so Entity Framework inserts
                        // them with the product and sets their foreign key on save.
                        dResult.ProductId = result.ProductId;
                        dResult.CreatedDate = DateTime.UtcNow;
                        dResult.CreatedId = clientUserId;
                        dResult.Code = code + index;
                        result.ProductUnit.Add(dResult);
                        index++;
                    }
                }

                db.Products.Add(result);

                // One SaveChangesAsync writes the product and all its units inside the
                // transaction, then the commit makes them visible together.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();
                // Returns the stored product through GetById so that generated ids and codes
                // appear in the result.
                return await GetById(result.ProductId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                // On any error, including a failed save, nothing from this insert remains; the
                // caller gets null after the error is logged.
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Insert", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        public override async Task<ProductViewModel> Edit(ProductViewModel model, int clientId, string clientUserId)
        {
            // A model without a ProductId cannot name the row to change, so nothing is opened or
            // written.
            if (model.ProductId == null)
            {
                return null;
            }

            var transaction = db.Database.BeginTransaction();
            try
            {
                Product result = await db.Products.FirstOrDefaultAsync(s => s.ProductId == model.ProductId && s.ClientId == clientId);
                // Missing or locked products are refused; the early return leaves the transaction
                // uncommitted, and disposing it in the finally block rolls it back.
                if (result == null || result.IsLock)
                {
                    return null;
                }

                // The child collections and delete lists are added to skipedProperty before the
                // base Edit runs; the code below writes those children itself. The list is
                // appended to on every call.
                skipedProperty.AddRange(["ProductUnit", "ProductUnit_Delete", "ProductPrice", "ProductPrice_Delete"]);
                // The base Edit writes the product fields; a null result means it failed, so the
                // transaction is rolled back before returning null.
                var doc = await base.Edit(model, clientId, clientUserId);
                if (doc == null)
                {
                    await transaction.RollbackAsync();
                    await transaction.DisposeAsync();
                    return null;
                }

                if (model.ProductUnit != null && model.ProductUnit.Count > 0)
                {
                    foreach (var item in model.ProductUnit)
                    {
                        // A unit is matched by its id within the same client and product; an id
                        // from another product is treated as not found and becomes a new row.
                        var dResult = await db.ProductUnits.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ProductId == doc.ProductId && s.ProductUnitId == item.ProductUnitId);
                        if (dResult == null)
                        {
                            dResult = Mapper.Map<ProductUnit>(item);
                            dResult.ClientId = clientId;
                            dResult.ProductId = result.ProductId;
                            dResult.CreatedDate = DateTime.UtcNow;
                            dResult.CreatedId = clientUserId;
                            // Each new unit takes its own NextCode and is saved at once, inside
                            // the transaction, before the next item is handled.
                            dResult.Code = await NextCode<ProductUnit>(clientId);
                            await db.ProductUnits.AddAsync(dResult);
                            await db.SaveChangesAsync();
                        }

                        else
                        {
                            // Only UnitId, Order and ConversionFactor change on an existing unit;
                            // the entity is tracked, so the final SaveChangesAsync writes these
                            // values.
                            dResult.UnitId = item.UnitId;
                            dResult.Order = item.Order;
                            dResult.ConversionFactor = item.ConversionFactor;
                            dResult.ModifiedDate = DateTime.UtcNow;
                            dResult.ModifiedId = clientUserId;
                        }
                    }
                }

                if (model.ProductUnit_Delete != null && model.ProductUnit_Delete.Count > 0)
                {
                    // ProductUnit_Delete holds unit ids; only ids that belong to this client and
                    // product are removed, and unknown ids are skipped.
                    foreach (var item in model.ProductUnit_Delete)
                    {
                        var r = await db.ProductUnits.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ProductId == doc.ProductId && s.ProductUnitId == item);
                        if (r != null)
                        {
                            db.ProductUnits.Remove(r);
                        }
                    }
                }

                if (model.ProductPrice != null && model.ProductPrice.Count > 0)
                {
                    foreach (var item in model.ProductPrice)
                    {
                        // The extra item.ProductPriceId != null test means a price sent without an
                        // id never matches a row, so it is always created as new.
                        var dResult = await db.ProductPrices.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ProductId == doc.ProductId && s.ProductPriceId == item.ProductPriceId && item.ProductPriceId != null);
                        if (dResult == null)
                        {
                            dResult = Mapper.Map<ProductPrice>(item);
                            // Color is trimmed or stored as null: "  red " becomes "red" and "   "
                            // becomes null. The same rule is used for updates below.
                            dResult.Color = string.IsNullOrWhiteSpace(item.Color) ? null : item.Color.Trim();
                            dResult.ClientId = clientId;
                            dResult.ProductId = result.ProductId;
                            dResult.CreatedDate = DateTime.UtcNow;
                            dResult.CreatedId = clientUserId;
                            dResult.Code = await NextCode<ProductPrice>(clientId);
                            await db.ProductPrices.AddAsync(dResult);
                            await db.SaveChangesAsync();
                        }

                        else
                        {
                            // An existing price gets cost, unit, price type, commission and color
                            // from the model, plus the modified stamps.
                            dResult.Cost = item.Cost;
                            dResult.ProductUnitId = item.ProductUnitId;
                            dResult.ProductPriceTypeId = item.ProductPriceTypeId;
                            dResult.SellingCommission = item.SellingCommission;
                            dResult.Color = string.IsNullOrWhiteSpace(item.Color) ? null : item.Color.Trim();
                            dResult.ModifiedDate = DateTime.UtcNow;
                            dResult.ModifiedId = clientUserId;
                        }
                    }
                }

                if (model.ProductPrice_Delete != null && model.ProductPrice_Delete.Count > 0)
                {
                    foreach (var item in model.ProductPrice_Delete)
                    {
                        // Price deletions follow the same rule as unit deletions: scoped to this
                        // client and product, with unknown ids skipped.
                        var r = await db.ProductPrices.FirstOrDefaultAsync(s => s.ClientId == clientId && s.ProductId == doc.ProductId && s.ProductPriceId == item);
                        if (r != null)
                        {
                            db.ProductPrices.Remove(r);
                        }
                    }
                }

                // Writes the pending updates and removals, then commits. The new rows saved
                // earlier are already part of the same transaction.
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                return await GetById(result.ProductId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                // A failure at any step rolls back the product fields, the new children and the
                // deletions, so the product is left as it was.
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Edit", clientId, clientUserId, model);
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
                // The two-argument GetById from the base gives the Product entity itself, which is
                // checked for the lock and then removed directly.
                var data = await GetById(id, clientId);
                if (data == null || data.IsLock)
                {
                    return false;
                }

                // Prices are removed first, then units, then the product, and all removals go in
                // one SaveChangesAsync so no child row is left pointing at a deleted product.
                var productPrices = await db.ProductPrices.Where(s => s.ClientId == clientId && s.ProductId == id).ToListAsync();
                db.ProductPrices.RemoveRange(productPrices);

                var productUnits = await db.ProductUnits.Where(s => s.ClientId == clientId && s.ProductId == id).ToListAsync();
                db.ProductUnits.RemoveRange(productUnits);

                db.Products.Remove(data);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                await transaction.DisposeAsync();

                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();
                await LogError(ex, GetType().Name + "/Delete", clientId, clientUserId, id);
                return false;
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        public async Task<SearchResponseViewModel> Search(ProductSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                // Each filter applies only when it is given: an empty name or barcode, or a null
                // code or category, adds no condition. A barcode match requires a non-null
                // BarCode.
                IQueryable<Product> data = db.Products.AsNoTracking().Where(s => s.ClientId == clientId && (string.IsNullOrEmpty(model.ProductName) || s.Name.Contains(model.ProductName))
                && (string.IsNullOrEmpty(model.BarCode) || (s.BarCode != null && s.BarCode.Contains(model.BarCode))) && (model.Code == null || s.Code == model.Code) && (model.ProductCategoryId == null || s.ProductCategoryId == model.ProductCategoryId));
                // The GroupJoin with SelectMany and DefaultIfEmpty is a left join, so products
                // without a category are kept with a null category name and code.
                var productsResult = data.GroupJoin(db.ProductCategories, product => product.ProductCategoryId, category => category.ProductCategoryId, (product, categoryGroup) => new { Product = product, Categories = categoryGroup }).SelectMany(x => x.Categories.DefaultIfEmpty(), (x, category) =>
                new
                {
                    x.Product.ProductId,
                    x.Product.Name,
                    x.Product.ProductCategoryId,
                    x.Product.Code,
                    x.Product.ClientId,
                    x.Product.BarCode,
                    ProductCategory = category != null ? category.Name : null,
                    ProductCategoryCode = category != null ? category.Code : (int?)null
                })
                .GroupJoin(db.ProductUnits, product => product.ProductId, unit => unit.ProductId, (product, unitGroup) => new { Product = product, Units = unitGroup }).Select(x => new
                {
                    ProductId = x.Product.ProductId,
                    Name = x.Product.Name,
                    ProductCategoryId = x.Product.ProductCategoryId,
                    Code = x.Product.Code,
                    ClientId = x.Product.ClientId,
                    ProductCategory = x.Product.ProductCategory,
                    ProductCategoryCode = x.Product.ProductCategoryCode,
                    UnitsCount = x.Units.Count(),
                    BarCode = x.Product.BarCode
                }).OrderByDescending(s => s.Name);

                // Total counts every matching row before paging, so it can be larger than Data:
                // with Total 57, Skip 20 and Take 10, Data holds rows 21 to 30 ordered by name
                // descending.
                var viewModel = new SearchResponseViewModel()
                {
                    Total = await productsResult.CountAsync()
                };
                viewModel.Data = await productsResult.Skip(model.Skip).Take(model.Take).ToListAsync();
                return viewModel;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Search", clientId, clientUserId, model);
                return null;
            }
        }

        public async Task<object> SearchByTrem(string term, int? productCategoryId, string includeIds, int? clientStockId, bool includePrices, int clientId, string clientUserId)
        {
            try
            {
                List<int> clientStockIds = [];
                if (!clientStockId.HasValue)
                {
                    clientStockIds = await GetClientUserStocks(clientUserId);
                }
                else
                {
                    await CheckClientUserClientStock(clientStockId.Value, clientUserId);
                    clientStockIds.Add(clientStockId.Value);
                }

                int[] ids = null;
                if (!string.IsNullOrEmpty(includeIds))
                {
                    // includeIds is a comma-separated list such as "3,7,12", giving [3, 7, 12]; a
                    // non-numeric part makes int.Parse throw, which ends in the catch and a null
                    // result.
                    ids = includeIds.Split(',').Select(int.Parse).ToArray();
                }

                // The term is lowercased and checked against name, the code as text and the
                // category name, or it must equal the barcode exactly.
                term = term?.ToLower();
                // Without a category filter, at most 20 products come back; with a category, up to
                // 500. Only products with at least one unit are included.
                var take = !productCategoryId.HasValue ? 20 : 500;
                var result = db.SV_ProductWithVat
                                .Where(s => s.ClientId == clientId && (productCategoryId == null || s.ProductCategoryId == productCategoryId) && s.UnitsCount > 0 &&
                                    (string.IsNullOrEmpty(term) || s.Name.Contains(term) || s.Code.ToString().Contains(term) || (s.ProductCategory != null && s.ProductCategory.Contains(term)) || s.BarCode == term)
                                ).OrderBy(s => s.Name).Take(take).AsNoTracking();

                if (ids != null)
                {
                    // Products listed in includeIds are added whatever the term, category or unit
                    // count, and the take limit is not applied to them; Distinct then removes rows
                    // that are in both sets.
                    var idResult = db.SV_ProductWithVat.AsNoTracking().Where(s => s.ClientId == clientId && ids.Contains(s.ProductId));
                    result = result.Concat(idResult);
                }

                var products = await result.Distinct().ToListAsync();
                var viewModel = Mapper.Map<List<ProductSimpleModel>>(products);

                foreach (var item in viewModel)
                {
                    // Units are loaded with one query per product returned.
                    item.Units = await Units(clientId, item.ProductId);
                }

                if (includePrices && viewModel.Count > 0)
                {
                    var productIds = viewModel.Select(r => r.ProductId).ToList();
                    // All prices for the returned products come from one query and are then split
                    // per product in memory; a product without prices gets an empty list.
                    var prices = await db.ProductPrices.AsNoTracking().Where(p => p.ClientId == clientId && productIds.Contains(p.ProductId)).Select(p => new { p.ProductId, p.ProductUnitId, p.ProductPriceTypeId, p.Cost, p.SellingCommission, p.Color }).ToListAsync();
                    foreach (var item in viewModel)
                    {
                        item.Prices = prices.Where(x => x.ProductId == item.ProductId).ToList();
                    }
                }

                return viewModel;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/SearchByTrem", clientId, clientUserId, term);
                return null;
            }
        }

        private async Task<object> Units(int clientId, int productId)
        {
            // Each unit row of the product is projected together with the code and name of its
            // related Unit.
            var pUnits = await db.ProductUnits.AsNoTracking().Include(s => s.Unit).Where(s => s.ClientId == clientId && s.ProductId == productId).Select(s => new
            {
                s.ProductUnitId,
                s.UnitId,
                s.ConversionFactor,
                s.Code,
                s.Order,
                UnitCode = s.Unit.Code,
                UnitName = s.Unit.Name
            }).ToListAsync();

            return pUnits;
        }

        public async Task<string> GetLastBarCode(int productCategoryId, int clientId, string clientUserId)
        {
            try
            {
                // Barcodes are compared as strings, so "9" sorts after "10"; the result is the
                // highest barcode in text order, or null when the category has no products.
                var result = db.Products.Where(s => s.ProductCategoryId == productCategoryId && s.ClientId == clientId).OrderByDescending(s => s.BarCode).FirstOrDefault();
                if (result == null)
                {
                    return null;
                }

                return result.BarCode;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/GetLastBarCode", clientId, clientUserId, productCategoryId);
                return null;
            }
        }

        public async Task<bool> RemoveLock(int productId, int clientId, string clientUserId)
        {
            try
            {
                // Uses the base two-argument GetById, whose result is a tracked entity, so setting
                // IsLock and saving updates the stored row. No transaction is used here.
                var doc = await GetById(productId, clientId);
                if (doc == null)
                {
                    return false;
                }

                doc.IsLock = false;
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/RemoveLock", clientId, clientUserId, productId);
                return false;
            }
        }
    }
}
