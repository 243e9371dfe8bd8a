/*
 * Tests for the product services, run against a fresh TestHost per test. Seed writes the unit,
 * category and price-type lookups straight to the database, then inserts two products through
 * ProductService. The tests use them to check several things: editing and deleting units and
 * prices, paged and term searches, and the lock that blocks edits and deletes. They also cover
 * saving price sheets and selling commissions, and price statistics reduced to the smallest unit
 * from a purchase invoice and a sales bill made by the SalesBill helper. Last, they check that
 * lookup inserts number their own codes.
 */
using ClientModel.ProductSection;
using ClientModel.SellerSection;
using ClientService.ProductSection;
using ClientService.ProductSection.Helper;
using ClientService.SellerSection.Helper;
using Model.CustomerSection;
using Model.ProductSection;
using Model.SellerSection;
using Model.StockTransactionSection.Invoice;
using Model.StockTransactionSection.Sales;
using Mongo.Precalculated.Product;
using Newtonsoft.Json.Linq;

namespace ClientService.Tests
{
    /// <summary>
    /// Every test creates its own TestHost and disposes it at the end, so the rows a test checks
    /// are only those it seeded itself.
    /// </summary>
    public class ProductTests
    {
        // Anonymous results read back as JSON.
        static JToken Json(object o) => JToken.FromObject(o);

        // Units carton, box, piece; category "dairy"; price type 1; a product "milk" with carton (12 boxes),
        // box (10 pieces) and piece, and a one-unit product "bread".
        internal static async Task<(ProductService service, ProductViewModel milk, ProductViewModel bread, int priceTypeId)> Seed(TestHost host)
        {
            // The ids are set explicitly so the product units below can refer to units 1 to 3, and
            // ClientId 1 matches the client id passed to every service call.
            host.Db.Units.AddRange(new Unit { UnitId = 1, ClientId = 1, Code = 1, Name = "carton" }, new Unit { UnitId = 2, ClientId = 1, Code = 2, Name = "box" }, new Unit { UnitId = 3, ClientId = 1, Code = 3, Name = "piece" });
            host.Db.ProductCategories.Add(new ProductCategory { ProductCategoryId = 1, ClientId = 1, Code = 1, Name = "dairy" });
            host.Db.ProductPriceTypes.Add(new ProductPriceType { ProductPriceTypeId = 1, ClientId = 1, Code = 1, Name = "retail" });
            // Saved before the service is resolved, so the product inserts find the units and
            // category they refer to.
            host.Db.SaveChanges();
            var service = host.Service<ProductService>();
            // Factors chain from the largest unit down: a carton is 12 boxes and a box is 10
            // pieces, so a carton is 12 × 10 = 120 pieces, as the statistics test asserts. The
            // last unit, with factor 0, is the smallest.
            var milk = await service.Insert(new ProductViewModel
            {
                Name = "milk", BarCode = "6221", ProductCategoryId = 1,
                ProductUnit = [new() { UnitId = 1, Order = 1, ConversionFactor = 12 }, new() { UnitId = 2, Order = 2, ConversionFactor = 10 }, new() { UnitId = 3, Order = 3, ConversionFactor = 0 }]
            }, 1, "u1");
            var bread = await service.Insert(new ProductViewModel { Name = "bread", BarCode = "6220", ProductCategoryId = 1, ProductUnit = [new() { UnitId = 3, Order = 1, ConversionFactor = 0 }] }, 1, "u1");
            // The price type id is returned so the tests pass it on without repeating the literal
            // 1.
            return (service, milk, bread, 1);
        }

        [Fact]
        public async Task Products_InsertEditSearchAndDelete_WithUnitsAndPrices()
        {
            using var host = new TestHost();
            var (service, milk, bread, priceTypeId) = await Seed(host);
            // Units come back in their Order, and each gets a code numbered within the product, so
            // three units end at code 3.
            Assert.Equal([1, 2, 3], milk.ProductUnit.Select(u => u.UnitId));
            Assert.Equal(3, milk.ProductUnit.Max(u => u.Code));

            milk.Name = "milk 1l";
            milk.ProductUnit[0].ConversionFactor = 6;
            // The colour is padded with spaces; the next assertion shows Edit stores it trimmed as
            // "white".
            milk.ProductPrice = [new() { ProductUnitId = milk.ProductUnit[0].ProductUnitId, ProductPriceTypeId = priceTypeId, Cost = 120, Color = " white " }];
            var edited = await service.Edit(milk, 1, "u1");
            Assert.Equal(("milk 1l", 6d, "white"), (edited.Name, edited.ProductUnit[0].ConversionFactor, Assert.Single(edited.ProductPrice).Color));
            // Edit removes what the _Delete lists name by id: the only price, and the box unit at
            // index 1. That leaves 2 units and 0 prices.
            edited.ProductPrice_Delete = [edited.ProductPrice[0].ProductPriceId.Value];
            edited.ProductUnit_Delete = [edited.ProductUnit[1].ProductUnitId];
            edited = await service.Edit(edited, 1, "u1");
            Assert.Equal((2, 0), (edited.ProductUnit.Count, edited.ProductPrice.Count));

            // Total counts every match in category 1 (2), while Skip 1 and Take 1 return just the
            // second one in the service's order, bread.
            var search = await service.Search(new ProductSearchModel { ProductCategoryId = 1, Skip = 1, Take = 1 }, 1, "u1");
            Assert.Equal((2, "bread"), (search.Total, Json(search.Data)[0]["Name"].ToString()));

            // The term "milk" finds only milk; bread comes back too through the third argument,
            // its id as text, so both names are listed.
            var found = Assert.IsType<List<ProductSimpleModel>>(await service.SearchByTrem("milk", null, bread.ProductId.ToString(), null, true, 1, "u1"));
            Assert.Equal(["bread", "milk 1l"], found.Select(p => p.Name).Order());
            // Milk keeps 2 units here because its box unit was deleted above.
            Assert.Equal(("dairy", 2), (found[0].ProductCategory, Json(found.First(p => p.Name == "milk 1l").Units).Count()));
            // Returns 6221, the larger of the two seeded bar codes.
            Assert.Equal("6221", await service.GetLastBarCode(1, 1, "u1"));

            // The lock is set on the stored row directly, since the service only clears it. While
            // it is set, Edit returns null and Delete returns false; after RemoveLock the delete
            // goes through.
            host.Db.Products.Find(bread.ProductId).IsLock = true;
            host.Db.SaveChanges();
            bread.Name = "cake";
            Assert.Null(await service.Edit(bread, 1, "u1"));
            Assert.False(await service.Delete(bread.ProductId.Value, 1, "u1"));
            Assert.True(await service.RemoveLock(bread.ProductId.Value, 1, "u1"));
            Assert.True(await service.Delete(bread.ProductId.Value, 1, "u1"));
            Assert.Null(await service.GetById(bread.ProductId.Value, 1, "u1"));
            // Deleting bread removed its one unit, leaving only milk's two.
            Assert.Equal(2, host.Db.ProductUnits.Count());
        }

        [Fact]
        public async Task PriceSheet_SavesPricesAndCommissions_FindsByBarCode()
        {
            using var host = new TestHost();
            var (_, milk, bread, priceTypeId) = await Seed(host);
            var service = host.Service<ProductPriceService>();
            var carton = milk.ProductUnit[0].ProductUnitId;

            // The saved sheet is read back as JSON. It carries the price type's code next to its
            // id.
            var saved = Json(await service.Save(new ProductSheetViewModel { ProductId = milk.ProductId.Value, ProductUnit = [new() { ProductUnitId = carton, ProductPrice = [new() { ProductPriceTypeId = priceTypeId, Cost = 100, SellingCommission = 2 }] }] }, 1, "u1"));
            var price = saved["ProductUnit"][0]["ProductPrice"][0];
            Assert.Equal((100m, 1), ((decimal)price["Cost"], (int)price["ProductPriceTypeCode"]));

            // The first sheet carries the existing ProductPriceId, so its cost is updated from 100
            // to 110. The second has no price id, so a price for bread is added.
            var list = await service.SaveList([
                new() { ProductId = milk.ProductId.Value, ProductUnit = [new() { ProductUnitId = carton, ProductPrice = [new() { ProductPriceId = (int)price["ProductPriceId"], ProductPriceTypeId = priceTypeId, Cost = 110, SellingCommission = 3 }] }] },
                new() { ProductId = bread.ProductId.Value, ProductUnit = [new() { ProductUnitId = bread.ProductUnit[0].ProductUnitId, ProductPrice = [new() { ProductPriceTypeId = priceTypeId, Cost = 5 }] }] }], 1, "u1");
            Assert.Equal(2, list.Count);
            Assert.Equal(110m, (decimal)Json(await service.GetById(milk.ProductId.Value, 1, "u1"))["ProductUnit"][0]["ProductPrice"][0]["Cost"]);
            // A sheet for a product id that doesn't exist makes the whole list return null.
            Assert.Null(await service.SaveList([new() { ProductId = 999 }], 1, "u1"));

            // "622" is a prefix of both seeded bar codes, so both products match.
            var search = await service.Search(new ProductSearchModel { BarCode = "622", Take = 10 }, 1, "u1");
            Assert.Equal(2, search.Total);
            Assert.Equal("bread", Json(await service.GetProductByBarCode("6220", 1, "u1"))["Name"].ToString());
            Assert.Null(await service.GetProductByBarCode("0000", 1, "u1"));

            // The commission is addressed by bar code and price type code rather than by ids;
            // SellerHelper then reads it back by price type id and product unit id.
            Assert.True(await service.UploadSellingCommission([new() { ProductBarCode = "6220", List = [new() { ProductPriceTypeCode = 1, SellingCommission = 0.5m }] }], 1, "u1"));
            Assert.Equal(0.5m, await host.Service<SellerHelper>().GetSellingCommission(priceTypeId, bread.ProductUnit[0].ProductUnitId));
        }

        [Fact]
        public async Task PriceStatistics_PerSmallUnit_FromPurchasesAndSales()
        {
            using var host = new TestHost();
            var (_, milk, _, priceTypeId) = await Seed(host);
            // The helper is built directly and passed into the statistics service, so both read
            // the same database and Mongo store.
            var helper = new ProductHelper(host.Db, host.Mapper, host.MongoSettings, host.Mongo);
            int carton = milk.ProductUnit[0].ProductUnitId, box = milk.ProductUnit[1].ProductUnitId, piece = milk.ProductUnit[2].ProductUnitId;
            // Carton to pieces is 12 × 10 = 120; carton to box stops at box, giving 12; a piece is
            // 1 of itself.
            Assert.Equal((120d, 12d, 1d), (await helper.ConvertToSmallUnit(1, milk.ProductId.Value, carton), await helper.ConvertToSmallUnit(1, milk.ProductId.Value, carton, box), await helper.ConvertToSmallUnit(1, milk.ProductId.Value, piece)));

            // Prices are reduced to a piece: 1 carton at 1200 is 1200 / 120 = 10, and 1 box at 80
            // is 80 / 10 = 8. That gives minimum 8, maximum 10, average 9 over 2 movements, and a
            // first price of 10 from item code 1.
            host.Db.PurchaseInvoices.Add(new PurchaseInvoice
            {
                ClientId = 1, Code = 1, ClientStockId = 1, Supplier = new() { ClientId = 1, Code = 1, Name = "Nile" }, ReleaseDate = new DateTime(2026, 1, 1),
                PurchaseInvoiceItem = [new() { ClientId = 1, Code = 1, ProductId = milk.ProductId.Value, ProductUnitId = carton, Count = 1, ItemPrice = 1200 }, new() { ClientId = 1, Code = 2, ProductId = milk.ProductId.Value, ProductUnitId = box, Count = 1, ItemPrice = 80 }]
            });
            // One piece sold at 15 becomes the last sales price.
            SalesBill(host, priceTypeId, (milk.ProductId.Value, piece, 1, 15, 0));
            var statistics = host.Service<ProductStatisticsHelper>(helper);

            Assert.True(await statistics.Update(1, "u1"));
            var stats = await statistics.GetById(milk.ProductId.Value, 1);
            Assert.Equal((8d, 9d, 10d, 2), (stats.PurchasePrice.Minimum, stats.PurchasePrice.Average, stats.PurchasePrice.Maximum, stats.PurchasePrice.MovementsNumber));
            Assert.Equal(15d, stats.SalesPrice.LastPrice);
            Assert.Equal(10d, (double)Json(await statistics.GetById(milk.ProductId.Value, 1, "u1"))["PurchasePrice"]["FirstPrice"]);
            // "MIL" matches "milk" regardless of case; the same search for client 2 finds nothing.
            var found = await statistics.Search(new ProductSearchModel { ProductName = "MIL" }, 1, "u1");
            Assert.Equal("milk", Assert.Single(Assert.IsType<List<ProductStatistics>>(found.Data)).Name);
            Assert.Equal(0, (await statistics.Search(new ProductSearchModel { ProductName = "milk" }, 2, "u1")).Total);
        }

        [Fact]
        public async Task Lookups_KeepTheirOwnCodesPerClient()
        {
            using var host = new TestHost();
            // None of the inserts gives a code, so each service numbers its first row for client 1
            // as code 1.
            await host.Service<UnitService>().Insert(new UnitViewModel { Name = "kg" }, 1, "u1");
            await host.Service<ProductPriceTypeService>().Insert(new ProductPriceTypeViewModel { Name = "wholesale" }, 1, "u1");
            await host.Service<ManufacturerService>().Insert(new ManufacturerViewModel { Name = "Acme" }, 1, "u1");
            var category = await host.Service<ProductCategoryService>().Insert(new ProductCategoryViewModel { Name = "bakery" }, 1, "u1");
            Assert.Equal(["kg", "wholesale", "Acme", "bakery"], new[] { host.Db.Units.Single().Name, host.Db.ProductPriceTypes.Single().Name, host.Db.Manufacturers.Single().Name, host.Db.ProductCategories.Single().Name });
            Assert.Equal(1, category.Code);
        }

        // A sales bill of seller 1 (seeded with customer 1 if missing) on 2026-02-01 with (product, unit, count, price, commission) items.
        internal static SalesBill SalesBill(TestHost host, int priceTypeId, params (int product, int unit, float count, float price, decimal commission)[] items)
        {
            // Seller and customer are added only on the first call, so later bills in the same
            // host don't add duplicate keys.
            if (host.Db.Sellers.Find(1) == null)
            {
                host.Db.Sellers.Add(new Seller { SellerId = 1, ClientId = 1, Code = 1, Name = "Sami", Mobile = "0100" });
                host.Db.Customers.Add(new Customer { CustomerId = 1, ClientId = 1, Code = 1, Name = "Customer" });
            }
            // The bill code follows the number of bills already stored (1, 2, …), and items are
            // coded 1, 2, … in the order given.
            var bill = new SalesBill
            {
                ClientId = 1, Code = host.Db.SalesBills.Count() + 1, CustomerId = 1, SellerId = 1, ClientStockId = 1, ClientBranchId = 1, ProductPriceTypeId = priceTypeId, ReleaseDate = new DateTime(2026, 2, 1, 10, 0, 0),
                SalesBillItem = items.Select((i, n) => new SalesBillItem { ClientId = 1, Code = n + 1, ProductId = i.product, ProductUnitId = i.unit, Count = i.count, ItemPrice = i.price, SellingCommission = i.commission }).ToList()
            };
            host.Db.SalesBills.Add(bill);
            // Saved at once, so a service that reads the database afterwards sees the bill.
            host.Db.SaveChanges();
            return bill;
        }
    }
}
