/*
 * Reads and saves the prices of a client's products, where each product has units and each unit
 * has priced entries per price type. Every query is limited to the given clientId. The read
 * methods shape products into the same anonymous tree: product, its units, then their prices. Save
 * and SaveList run the shared SaveCore inside one database transaction, then re-read the saved
 * products through GetById. UploadSellingCommission works outside any transaction and logs
 * failures one row at a time. Failures in the public methods are sent to LogError, and callers get
 * null rather than an exception.
 */
using AutoMapper;
using Core.Model;
using DevExpress.XtraReports.UI;
using Microsoft.EntityFrameworkCore;
using MongoDB.Driver;
using Mongo;
using MongoDB.Bson;
using System.Linq.Expressions;
using Model;
using Model.ProductSection;
using ClientPdfReports;
using ClientModel.ProductSection;
using DevExpress.XtraPrinting;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using System.Text.Json;
using ClientModel.SellerSection;

namespace ClientService.ProductSection
{
    /// <summary>
    /// Gets db and LogError from BaseService, together with the Set4C and NextCode helpers used to
    /// fill in new price rows.
    /// </summary>
    public class ProductPriceService : BaseService, IProductPriceService
    {
        public ProductPriceService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {


        }
        /// <summary>
        /// Returns the projected product tree for one product of the client. It returns null both
        /// when the product is missing and when the query fails, because the not-found exception is
        /// caught and logged below.
        /// </summary>
        public async Task<object> GetById(int productId, int clientId, string clientUserId)
        {
            try
            {


                // The Where keeps only products with at least one unit, so a product with no units
                // is reported as not found. The Select projection sets which columns come back,
                // and AsNoTracking leaves the result out of the change tracker.
                var query = db.Products.Include(s => s.ProductCategory)
                    .Include(s => s.ProductUnit).ThenInclude(s => s.ProductPrice)
                    .Include(s => s.ProductUnit).ThenInclude(s => s.Unit)
                    .Where(s => s.ClientId == clientId && s.ProductUnit.Count > 0 && s.ProductId == productId)
                    .Select(s => new
                    {
                        s.ProductId,
                        s.Name,
                        s.PurchasePrice,
                        s.Code,
                        s.BarCode,
                        ProductUnit = s.ProductUnit.Select(pu => new
                        {
                            pu.ProductUnitId,
                            pu.Code,
                            pu.UnitId,
                            Unit = pu.Unit.Name,
                            pu.Order,
                            pu.ConversionFactor,
                            ProductPrice = pu.ProductPrice.Select(pp => new
                            {
                                pp.ProductPriceId,
                                pp.Code,
                                pp.ProductPriceTypeId,
                                ProductPriceTypeCode = pp.ProductPriceType.Code,
                                pp.Color,
                                pp.Cost,
                                pp.SellingCommission
                            })
                        })
                    }).AsNoTracking()

                    ;
                var product = await query.FirstOrDefaultAsync();
                if (product == null)
                {
                    // Thrown on purpose so that the catch block below logs the missing product
                    // before null is returned.
                    throw new Exception("Product Not Found");

                }


                return product;



            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/GetById", clientId, clientUserId, productId);
                return null;
            }
        }
        /// <summary>
        /// Writes the submitted costs, commissions and colors for one product, unit by unit. It has
        /// no try/catch of its own, so any not-found exception reaches the caller's transaction
        /// handler. Each price is saved as soon as it is handled, and the caller's commit or
        /// rollback decides whether these writes are kept.
        /// </summary>
        async Task<bool> SaveCore(ProductSheetViewModel model, int clientId, string clientUserId)
        {
            var product = await db.Products.FirstOrDefaultAsync(s => s.ProductId == model.ProductId && s.ClientId == clientId);
            if (product == null)
            {
                throw new Exception("Product Not Found");

            }

            foreach (var pu in model.ProductUnit)
            {
                // The unit is looked up by its id and the client only. Its link to the product
                // found above is not part of this lookup.
                var productUnit = await db.ProductUnits.FirstOrDefaultAsync(s => s.ProductUnitId == pu.ProductUnitId && s.ClientId == clientId);

               
                if (productUnit == null)
                {
                    throw new Exception("Product unit Not Found");
                }
                foreach (var pp in pu.ProductPrice)
                {
                    // An entry whose ProductPriceId matches no price of this client is treated as
                    // a new price, not as an error.
                    var p = await db.ProductPrices.FirstOrDefaultAsync(s => s.ProductPriceId == pp.ProductPriceId && s.ClientId == clientId);
                    if (p == null)
                    {
                        var newPrice = new ProductPrice()
                        {
                             
                            ProductId = product.ProductId,
                            Cost = pp.Cost,
                            SellingCommission = pp.SellingCommission,
                            ProductUnitId = productUnit.ProductUnitId,
                            ProductPriceTypeId = pp.ProductPriceTypeId,
                            Color = pp.Color

                        };
                        // Set4C runs on the new entity before it is added, and the object it
                        // returns is the one stored.
                        newPrice = await Set4C(newPrice, clientId, clientUserId);
                        await db.ProductPrices.AddAsync(newPrice);
                        await db.SaveChangesAsync();
                    }
                    else
                    {

                        // Only Cost, SellingCommission and Color are copied onto an existing
                        // price. The submitted ProductPriceTypeId and unit are ignored here, so an
                        // existing price cannot be moved to another type or unit.
                        p.Cost = pp.Cost;
                        p.SellingCommission = pp.SellingCommission;
                        p.Color = pp.Color;
                   
                        p.ModifiedId = clientUserId;
                        p.ModifiedDate = DateTime.UtcNow;

                        await db.SaveChangesAsync();

                    }

                }
            }








            return true;


        }

        /// <summary>
        /// Saves one product inside a transaction and returns its fresh projection from GetById.
        /// Any exception rolls back every price write made by SaveCore and returns null.
        /// </summary>
        public async Task<object> Save(ProductSheetViewModel model, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                await SaveCore(model, clientId, clientUserId);


                await transaction.CommitAsync();
                await transaction.DisposeAsync();



                // Runs after the commit, so GetById sees the committed data. If that read fails,
                // it returns null on its own even though the save is already kept.
                return await GetById(model.ProductId, clientId, clientUserId);


            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();

                await LogError(ex, GetType().Name + "/Save", clientId, clientUserId, model);

                return null;

            }
            finally
            {
                transaction?.Dispose();
            }

        }
        /// <summary>
        /// Saves several products in a single transaction, so either all of them are kept or none
        /// is. For example, if the third of five items names an unknown unit, the writes for items
        /// one and two are rolled back as well, and the method returns null.
        /// </summary>
        public async Task<List<object>> SaveList(List<ProductSheetViewModel> list, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                var result = new List<object>();

                foreach (var item in list)
                {
                    await SaveCore(item, clientId, clientUserId);


                    // GetById runs inside the open transaction and sees this item's uncommitted
                    // writes. GetById turns its own errors into null, so the check below turns
                    // that null back into an exception to force the rollback.
                    var product = await GetById(item.ProductId, clientId, clientUserId);
                    if (product == null)
                    {
                        throw new Exception("Product Not Found");

                    }
                    result.Add(product);


                }

                await transaction.CommitAsync();
                await transaction.DisposeAsync();



                return result;


            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await transaction.DisposeAsync();

                await LogError(ex, GetType().Name + "/SaveList", clientId, clientUserId, list);

                return null;

            }
            finally
            {
                transaction?.Dispose();
            }

        }
        /// <summary>
        /// Returns one page of the client's products with units and prices, plus the total count
        /// before paging. Each filter is skipped when its value is null (an empty name also
        /// counts), and the filters combine with AND.
        /// </summary>
        public async Task<SearchResponseViewModel> Search(ProductSearchModel model, int clientId, string clientUserId)
        {
            try
            {

                var query = db.Products.Include(s => s.ProductCategory)
                    .Include(s => s.ProductUnit).ThenInclude(s => s.ProductPrice)
                    .Include(s => s.ProductUnit).ThenInclude(s => s.Unit)
                     .Where(s => s.ClientId == clientId && s.ProductUnit.Count > 0

                     && (string.IsNullOrEmpty(model.ProductName) || s.Name.Contains(model.ProductName))
                     && (model.Code == null || (s.Code == model.Code))
                     && (model.BarCode == null || (s.BarCode != null && s.BarCode.Contains(model.BarCode)))
                     && (model.ProductCategoryId == null || (s.ProductCategoryId == model.ProductCategoryId))

                     )
                    .Select(s => new
                    {
                        s.ProductId,
                        s.Name,
                        s.PurchasePrice,
                        s.Code,
                        s.BarCode,
                        ProductUnit = s.ProductUnit.Select(pu => new
                        {
                            pu.ProductUnitId,
                            pu.Code,
                            pu.UnitId,
                            Unit = pu.Unit.Name,
                            pu.Order,
                            pu.ConversionFactor,
                            ProductPrice = pu.ProductPrice.Select(pp => new
                            {
                                pp.ProductPriceId,
                                pp.Code,
                                pp.ProductPriceTypeId,
                                ProductPriceTypeCode = pp.ProductPriceType.Code,
                                pp.Color,
                                pp.Cost,
                                pp.SellingCommission
                            })
                        })
                    }).AsNoTracking()
                    ;
                var result = new SearchResponseViewModel();
                // The count runs on the filtered query before Skip and Take, so Total is the
                // number of all matches and not the size of the page.
                result.Total = await query.CountAsync();
                var list = await query.Skip(model.Skip).Take(model.Take).ToListAsync();
                result.Data = list;

                return result;

            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Search", clientId, clientUserId, model);
                return null;
            }
        }
        /// <summary>
        /// Finds a product of the client by exact barcode and returns the same tree as GetById.
        /// Unlike GetById, a product without units is not filtered out, so it comes back with an
        /// empty ProductUnit list. If several products share the barcode, only the first one the
        /// database returns is used.
        /// </summary>
        public async Task<object> GetProductByBarCode(string barCode, int clientId, string clientUserId)
        {
            try
            {


                var query = db.Products
                    .Where(s => s.ClientId == clientId && s.BarCode == barCode)
                    .Include(s => s.ProductUnit)
                    .ThenInclude(s => s.ProductPrice)
                    .ThenInclude(s => s.ProductPriceType)
                    .Select(s => new
                    {
                        s.ProductId,
                        s.Name,
                        s.PurchasePrice,
                        s.Code,
                        s.BarCode,
                        ProductUnit = s.ProductUnit.Select(pu => new
                        {
                            pu.ProductUnitId,
                            pu.Code,
                            pu.UnitId,
                            Unit = pu.Unit.Name,
                            pu.Order,
                            pu.ConversionFactor,
                            ProductPrice = pu.ProductPrice.Select(pp => new
                            {
                                pp.ProductPriceId,
                                pp.Code,
                                pp.ProductPriceTypeId,
                                ProductPriceTypeCode = pp.ProductPriceType.Code,
                                pp.Color,
                                pp.Cost,
                                pp.SellingCommission
                            })
                        })
                    }).AsNoTracking()

                    ;
                var product = await query.FirstOrDefaultAsync();
                if (product == null)
                {
                    throw new Exception("Product Not Found");

                }


                return product;



            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/GetProductByBarCode", clientId, clientUserId, barCode);
                return null;
            }
        }

        /// <summary>
        /// Applies selling commissions from spreadsheet rows. Each row names a product barcode and
        /// a list of price-type codes with commissions. Each row has its own try/catch, so a
        /// failing row is logged and skipped while the other rows carry on, and the method returns
        /// true whatever happened. Rows already saved are not undone when a later row fails.
        /// </summary>
        public async Task<bool> UploadSellingCommission(List<SellingCommissionExcelModel> list, int clientId, string clientUserId)
        {
            for (int i = 0; i < list.Count; i++)
            {
                try
                {
                    // Only a product with exactly one unit is accepted, because rows give no unit.
                    // A product with two units is reported as not found by barcode.
                    var product = await db.Products.Include(s => s.ProductUnit)
                     .ThenInclude(s => s.ProductPrice)
                     .ThenInclude(s => s.ProductPriceType)
.Where(s => s.ClientId == clientId && s.BarCode == list[i].ProductBarCode).Where(s => s.ProductUnit.Count == 1).FirstOrDefaultAsync() ?? throw new Exception("Product With Bar Code Not Found"+ list[i].ProductBarCode);


                    foreach (var item in list[i].List)
                    {
                        // Because the query above required exactly one unit, this is that unit.
                        var unit = product.ProductUnit.FirstOrDefault() ?? throw new Exception("Produc Unit Not Found");

                        // Example: a row with codes A and B for a unit that has only a type-A
                        // price updates the commission of the A price and creates a new B price.
                        var productPrice = unit.ProductPrice.Where(s => s.ProductPriceType.Code == item.ProductPriceTypeCode).FirstOrDefault();
                        if (productPrice != null)
                        {
                            productPrice.SellingCommission = item.SellingCommission;
                            productPrice.ModifiedId = clientUserId;
                            productPrice.ModifiedDate = DateTime.UtcNow;
                            await db.SaveChangesAsync();
                        }
                        else
                        {
                            // A new price needs the client's price type with that code. If there
                            // is none, the error aborts the rest of this row, including entries
                            // not yet handled.
                            var productPriceType = await db.ProductPriceTypes.Where(s => s.Code == item.ProductPriceTypeCode && s.ClientId == clientId).FirstOrDefaultAsync() ?? throw new Exception("Product Price Not Found");

                            // A created price starts with Cost 0 and takes its Code from NextCode
                            // for the client.
                            var productPriceNew = new ProductPrice()
                            {
                                ProductId = product.ProductId,
                                ProductUnitId = unit.ProductUnitId,
                                ProductPriceTypeId = productPriceType.ProductPriceTypeId,
                                SellingCommission = item.SellingCommission,
                                Cost = 0,
                                CreatedId = clientUserId,
                                CreatedDate = DateTime.UtcNow,
                                ClientId = clientId,
                                Code = await NextCode<ProductPrice>(clientId)
                            };
                            await db.ProductPrices.AddAsync(productPriceNew);
                            await db.SaveChangesAsync();
                        }

                    }
                }
                catch (Exception ex)
                {

                    await LogError(ex, GetType().Name + "/UploadSellingCommission", clientId, clientUserId, list[i]);

                }
            }
           
            return true;
            





        }

    }
}
