/*
 * End-to-end tests for sales bills, returned sales bills, purchase invoices and returned purchase
 * invoices. Seed builds one client setup with a single product, and the factories wire each
 * service to helpers that write stock, customer and supplier statistics and logs into Mongo. Each
 * test checks the SQL rows and those Mongo documents together, tracing totals, stock quantity and
 * balances from fixed inputs through insert, edit, rebuild and delete, and checking the inputs
 * that are refused. The last two tests swap one helper for a proxy that always throws: the
 * documents are still stored and the statistics still move, while the call reports failure.
 */
using System.Reflection;
using System.Text.Json;
using ClientModel.StockTransactionSection.Invoice;
using ClientModel.StockTransactionSection.Sales;
using ClientService.ClientUserSection;
using ClientService.CustomerSection.Helper;
using ClientService.ProductSection.Helper;
using ClientService.SellerSection.Helper;
using ClientService.StockTransactionSection;
using ClientService.StockTransactionSection.Helper;
using ClientService.SupplierSection.Helper;
using Core.Enum.Table;
using Model.ClientSection;
using Model.ClientUserSection;
using Model.CustomerSection;
using Model.ProductSection;
using Model.SellerSection;
using Model.SupplierSection;
using Mongo.Precalculated.Customer;
using Mongo.Precalculated.StockTransaction;
using Microsoft.EntityFrameworkCore;
using MongoDB.Driver;

namespace ClientService.Tests
{
    public class SalesBillTests
    {
        /// <summary>
        /// Bills and invoices are dated today in UTC. Returns dated a day earlier fall before the
        /// bill and are refused.
        /// </summary>
        static readonly DateTime Today = DateTime.UtcNow.Date;

        // Customer 1 "Ali", seller 1 "Sami", price type 1 with a selling commission of 2.5 on product 1 "Milk"
        // (one unit, "Piece"), supplier 1 "Nile", returns allowed for 30 days, stock 2 the user doesn't hold;
        // user u1 may change bill pricing.
        static TestHost Seed()
        {
            var host = new TestHost();
            host.Db.ClientStocks.Add(new ClientStock { ClientStockId = 2, ClientId = 1, ClientBranchId = 1, Code = 2, Name = "Store" });
            host.Db.ClientUsers.Add(new ClientUser { Id = "u1", ClientId = 1, UserName = "u1", Name = "User" });
            host.Db.ClientUserPermissions.Add(new ClientUserPermission { ClientUserId = "u1", PartTypeId = PartTypeEnum.SalesInvoices, PermissionTypeId = PermissionTypeEnum.ChangeBillPricing });
            // The product configuration allows returns for 30 days. Even so, a return dated the
            // day before its bill is refused further down.
            host.Db.ClientConfigurations.Add(new ClientConfiguration { ClientId = 1, ClientConfigurationTypeId = (int)ClientConfigurationTypeEnum.Product, Json = "{\"DaysAllowedReturns\":30}" });
            host.Db.Customers.Add(new Customer { CustomerId = 1, ClientId = 1, Code = 1, Name = "Ali", Mobile = "0100" });
            host.Db.Sellers.Add(new Seller { SellerId = 1, ClientId = 1, Code = 1, Name = "Sami" });
            host.Db.Suppliers.Add(new Supplier { SupplierId = 1, ClientId = 1, Code = 1, Name = "Nile", Mobile = "0200" });
            host.Db.ProductPriceTypes.Add(new ProductPriceType { ProductPriceTypeId = 1, ClientId = 1, Code = 1, Name = "Retail" });
            host.Db.Products.Add(new Product
            {
                ProductId = 1, ClientId = 1, Code = 1, Name = "Milk", BarCode = "622001",
                ProductUnit = [new ProductUnit { ProductUnitId = 1, ClientId = 1, Code = 1, Unit = new Unit { UnitId = 1, ClientId = 1, Code = 1, Name = "Piece" }, Order = 1, ConversionFactor = 0,
                    ProductPrice = [new ProductPrice { ClientId = 1, Code = 1, ProductId = 1, ProductPriceTypeId = 1, Cost = 10, SellingCommission = 2.5m }] }]
            });
            host.Db.SaveChanges();
            // Clearing the tracker keeps the seeded instances from still being tracked when the
            // services query and attach their own copies of the same rows.
            host.Db.ChangeTracker.Clear();
            return host;
        }

        /// <summary>
        /// Each factory builds a new helper. All of them share the host's database and Mongo store,
        /// so documents written by one are seen by the others.
        /// </summary>
        static IStockTransactionLogHelper Log(TestHost host) => host.Service<StockTransactionLogHelper>();
        static IStockTransactionStatisticsHelper Statistics(TestHost host) => host.Service<StockTransactionStatisticsHelper>(host.Service<ProductHelper>());
        static ICustomerStatisticsHelper CustomerStatistics(TestHost host) => host.Service<CustomerStatisticsHelper>();
        static ICustomerTransactionLogHelper CustomerLog(TestHost host) => host.Service<CustomerTransactionLogHelper>();
        static ISuppliersStatisticsHelper SupplierStatistics(TestHost host) => host.Service<SuppliersStatisticsHelper>();

        /// <summary>
        /// Built with new because all ten constructor arguments are passed in order. Swapping one,
        /// as the failure test does, needs the same list.
        /// </summary>
        static SalesBillService Sales(TestHost host) => new(host.Db, host.Mapper, CustomerStatistics(host), host.MongoSettings, host.Mongo,
            host.Service<ClientUserService>(), Log(host), Statistics(host), CustomerLog(host), host.Service<SellerHelper>());
        static ReturnedSalesBillService Returns(TestHost host) => host.Service<ReturnedSalesBillService>(CustomerStatistics(host), Log(host), Statistics(host), CustomerLog(host));
        static PurchaseInvoiceService Purchases(TestHost host) => host.Service<PurchaseInvoiceService>(SupplierStatistics(host), Log(host), Statistics(host));
        static ReturnedPurchaseInvoiceService PurchaseReturns(TestHost host) => host.Service<ReturnedPurchaseInvoiceService>(Log(host), SupplierStatistics(host), Statistics(host));

        // A helper whose every call fails, as a statistics or log store that is down.
        class FailingHelper : DispatchProxy
        {
            /// <summary>
            /// Every method of the proxied interface throws, so the first call the service makes to
            /// that helper fails.
            /// </summary>
            protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => throw new InvalidOperationException("store down");
        }
        /// <summary>
        /// DispatchProxy only creates proxies for interface types, which is why the helpers are
        /// requested by their interfaces.
        /// </summary>
        static T Failing<T>() => DispatchProxy.Create<T, FailingHelper>();

        /// <summary>
        /// The services return anonymous or model objects; serializing them lets the tests read
        /// properties by name.
        /// </summary>
        static JsonElement Json(object? value) => JsonSerializer.SerializeToElement(value);
        /// <summary>
        /// Sums the quantity statistics for stock 1: sales count negative and purchases positive,
        /// so the result is the stock on hand.
        /// </summary>
        static double Quantity(TestHost host) => host.MongoDocuments<StockTransactionStatistics>("StockTransactionStatistics").Where(s => s.ClientStockId == 1).Sum(s => s.Quantity);
        static CustomerStatistics Customer(TestHost host) => host.MongoDocuments<CustomerStatistics>("CustomerStatistics").Single();
        static List<CustomerTransactionLog> Statement(TestHost host) => host.MongoDocuments<CustomerTransactionLog>("CustomerTransactionLog");

        // 3 pieces at 10 less 2 each, VAT 50%: 3 * 8 * 1.5 = 36, less a bill discount of 6.
        static SalesBillViewModel Bill(int stock = 1, float count = 3) => new()
        {
            ClientStockId = stock, ClientBranchId = 1, ProductPriceTypeId = 1, CustomerId = 1, SellerId = 1, ReleaseDate = Today, Notes = "morning round", Discount = 6,
            SalesBillItem = [new SalesBillItemViewModel { ProductId = 1, ProductUnitId = 1, Count = count, ItemPrice = 10, ItemDiscount = 2, ItemVat = 50, Color = "White" }]
        };

        /// <summary>
        /// Inserts the default bill and returns only its id, for tests that need a bill to return
        /// against.
        /// </summary>
        static async Task<int> InsertBill(TestHost host) => Json(await Sales(host).Insert(Bill(), 1, "u1")).GetProperty("SalesBillId").GetInt32();

        [Fact]
        public async Task SalesBill_InsertGetSearchEditExportRebuildDelete()
        {
            using var host = Seed();
            var service = Sales(host);

            var bill = Json(await service.Insert(Bill(), 1, "u1"));
            var id = bill.GetProperty("SalesBillId").GetInt32();
            Assert.Equal((1, 36f, "Ali"), (bill.GetProperty("Code").GetInt32(), bill.GetProperty("Total").GetSingle(), bill.GetProperty("Customer").GetString()));
            var item = bill.GetProperty("SalesBillItem")[0];
            // The bill item gave no commission; the 2.5 comes from the product's price of type 1.
            Assert.Equal((2.5m, 3f), (item.GetProperty("SellingCommission").GetDecimal(), item.GetProperty("Count").GetSingle()));
            Assert.Equal("Retail", bill.GetProperty("ProductPriceType").GetProperty("productPriceType")[0].GetProperty("name").GetString());
            // Using the product on a bill locks it.
            Assert.True(host.Db.Products.Single().IsLock);
            Assert.Equal(-3, Quantity(host));
            Assert.Equal((1, 30f, -30f), (Customer(host).SalesBillCount, Customer(host).SalesBillTotal, Customer(host).Balance));
            var line = Assert.Single(Statement(host));
            Assert.Equal((CustomerTransactionLogTypeEnum.SalesBill, 30f, -30f, "Milk"), (line.Type, line.Credit, line.Balance, line.Products[0].Name));
            Assert.Equal(StockTransactionLogTypeEnum.SalesBill, Assert.Single(host.MongoDocuments<StockTransactionLog>("StockTransactionLog")).Type);

            // Notes match regardless of case, and the date range of today includes a bill dated
            // today.
            var found = await service.Search(new SalesBillSearchModel { Notes = "MORNING round", CustomerId = 1, ReleaseDateFrom = Today, ReleaseDateTo = Today, Take = 10 }, 1, "u1");
            Assert.Equal((1, "Sami"), (found.Total, Json(found.Data)[0].GetProperty("SellerName").GetString()));
            Assert.Equal(0, (await service.Search(new SalesBillSearchModel { SellerId = 2, Take = 10 }, 1, "u1")).Total);

            // The edit has 4 pieces (4 × 8 × 1.5 = 48) plus a new line of 1 at 10 with no VAT, 58
            // in all. Stock becomes −5, the balance −(58 − 6) = −52, and the single statement line
            // is updated in place rather than added to.
            var edit = Bill(count: 4);
            edit.SalesBillId = id;
            edit.SalesBillItem[0].SalesBillItemId = item.GetProperty("SalesBillItemId").GetInt32();
            edit.SalesBillItem.Add(new SalesBillItemViewModel { ProductId = 1, ProductUnitId = 1, Count = 1, ItemPrice = 10, ItemVat = 0 });
            var edited = Json(await service.Edit(edit, 1, "u1"));
            Assert.Equal((58f, 2), (edited.GetProperty("Total").GetSingle(), edited.GetProperty("SalesBillItem").GetArrayLength()));
            Assert.Equal(-5, Quantity(host));
            Assert.Equal(-52f, Customer(host).Balance);
            Assert.Equal(-52f, Assert.Single(Statement(host)).Balance);

            // Each export returns the path of a file it wrote; each must name the product, its bar
            // code and the seller.
            foreach (var export in new[] { service.ExportReport(id, 1, "u1"), service.ExportA5Report(id, 1, "u1"), service.ExportReceiptReport(id, 1, "u1") })
            {
                var text = File.ReadAllText((await export)!);
                Assert.Contains("Milk", text);
                Assert.Contains("622001", text);
                Assert.Contains("Sami", text);
            }

            // Wiping the stock log and rebuilding it gives one entry per bill item, with
            // quantities 1 and 4.
            await host.Mongo.GetDatabase("test").GetCollection<StockTransactionLog>("StockTransactionLog").DeleteManyAsync(FilterDefinition<StockTransactionLog>.Empty);
            await service.RebuildLog(1, "u1");
            Assert.Equal([1d, 4d], host.MongoDocuments<StockTransactionLog>("StockTransactionLog").Select(l => l.Quantity).Order());

            // Deleting the bill reverses everything it wrote: stock back to 0, balance 0, and no
            // statement or stock log entries left.
            Assert.True(await service.Delete(id, 1, "u1"));
            Assert.Equal(0, Quantity(host));
            Assert.Equal(0f, Customer(host).Balance);
            Assert.Empty(Statement(host));
            Assert.Empty(host.MongoDocuments<StockTransactionLog>("StockTransactionLog"));
            Assert.Null(await service.GetById(id, 1, "u1"));
        }

        [Fact]
        public async Task SalesBill_WithoutItemsOrOnAStockNotHeld_IsRefused()
        {
            using var host = Seed();
            var service = Sales(host);
            // A bill with no items is refused, and so is the default bill on stock 2; nothing is
            // stored for either.
            Assert.Null(await service.Insert(new SalesBillViewModel { ClientStockId = 1, CustomerId = 1, SellerId = 1 }, 1, "u1"));
            Assert.Null(await service.Insert(Bill(stock: 2), 1, "u1"));
            Assert.Empty(host.Db.SalesBills);
        }

        /// <summary>
        /// Each returned piece is priced at 8, the bill's 10 less its discount of 2.
        /// </summary>
        static ReturnedSalesBillViewModel Return(int salesBillId, int salesBillItemId, float count, DateTime date) => new()
        {
            SalesBillId = salesBillId, ReleaseDate = date, Notes = "torn box",
            ReturnedSalesBillItem = [new ReturnedSalesBillItemViewModel { SalesBillItemId = salesBillItemId, Count = count, ItemPrice = 8 }]
        };

        [Fact]
        public async Task ReturnedSalesBill_InsertCheckEditExportRebuildDelete_AndTheRefusedReturns()
        {
            using var host = Seed();
            var billId = await InsertBill(host);
            var itemId = host.Db.SalesBillItems.Single().SalesBillItemId;
            var service = Returns(host);

            // A return dated before the bill is refused, as is a return of 4 when only 3 were
            // sold.
            Assert.Null(await service.Insert(Return(billId, itemId, 1, Today.AddDays(-1)), 1, "u1"));
            Assert.Null(await service.Insert(Return(billId, itemId, 4, Today), 1, "u1"));
            Assert.Empty(host.Db.ReturnedSalesBills);

            // Returning 1 at 8 gives stock −3 + 1 = −2 and balance −30 + 8 = −22. The statement
            // keeps the bill line at −30 and adds the return line at −22.
            var returned = Assert.IsType<ReturnedSalesBillViewModel>(await service.Insert(Return(billId, itemId, 1, Today), 1, "u1"));
            Assert.Equal((1, 8f, 1f, "Ali"), (returned.Code, returned.Total, returned.ItemsCount, returned.CustomerName));
            Assert.Equal(("Milk", "Piece"), (returned.ReturnedSalesBillItem[0].ProductName, returned.ReturnedSalesBillItem[0].ProductUnitName));
            Assert.Equal(-2, Quantity(host));
            Assert.Equal((8f, -22f), (Customer(host).TotalReturned, Customer(host).Balance));
            Assert.Equal([-30f, -22f], Statement(host).Select(l => l.Balance));
            Assert.Equal(1, (await service.Search(new ReturnedSalesBillSearchModel { SalesBillId = billId }, 1, "u1")).Total);

            var check = Json(await service.CheckReturnedSalesBill(1, 1, 1, "u1"));
            Assert.Equal(("Ali", "Piece"), (check.GetProperty("detail").GetProperty("CustomerName").GetString(), check.GetProperty("items")[0].GetProperty("UnitName").GetString()));
            // UsedCount shows the 1 piece already returned from the bill's item.
            Assert.Equal(1f, Json(await service.CheckReturnedSalesBill(1, 1, (int?)1)).GetProperty("salesBill").GetProperty("SalesBillItem")[0].GetProperty("UsedCount").GetSingle());
            Assert.Equal("Ali", Json(await service.GetById(1L, 0L, returned.ReturnedSalesBillId!.Value)).GetProperty("returned").GetProperty("SalesBill").GetProperty("Customer").GetString());

            // Raising the return to 2 gives total 16, stock −3 + 2 = −1 and balance −30 + 16 =
            // −14.
            returned.ReturnedSalesBillItem[0].Count = 2;
            var edited = Assert.IsType<ReturnedSalesBillViewModel>(await service.Edit(returned, 1, "u1"));
            Assert.Equal((16f, 2f), (edited.Total, edited.ItemsCount));
            Assert.Equal(-1, Quantity(host));
            Assert.Equal(-14f, Customer(host).Balance);
            Assert.Contains("Milk", File.ReadAllText((await service.ExportReport(edited.ReturnedSalesBillId!.Value, 1, "u1"))!));
            edited.ReleaseDate = Today.AddDays(-1);
            Assert.Null(await service.Edit(edited, 1, "u1"));
            // 2 already returned plus 2 more would exceed the 3 sold.
            Assert.Null(await service.Insert(Return(billId, itemId, 2, Today), 1, "u1"));
            (edited.ReleaseDate, edited.ReturnedSalesBillItem[0].Count) = (Today, 1);
            // The edited return would hold 1 + 4 = 5 of the item, more than 3, so it is refused
            // and the stock stays at −1.
            edited.ReturnedSalesBillItem.Add(Return(billId, itemId, 4, Today).ReturnedSalesBillItem[0]);
            Assert.Null(await service.Edit(edited, 1, "u1"));
            Assert.Equal(-1, Quantity(host));

            // Another branch's bill of the same code and its return are not this bill's returns.
            host.Db.ClientBranches.Add(new ClientBranch { ClientBranchId = 2, ClientId = 1, Code = 2, Name = "East" });
            host.Db.SalesBills.Add(new Model.StockTransactionSection.Sales.SalesBill { ClientId = 1, Code = 1, ClientBranchId = 2, ClientStockId = 1, CustomerId = 1, SellerId = 1, ProductPriceTypeId = 1, ReleaseDate = Today,
                ReturnedSalesBill = [new Model.StockTransactionSection.Sales.ReturnedSalesBill { ClientId = 1, Code = 2, ReleaseDate = Today }] });
            host.Db.SaveChanges();
            Assert.Single(Json(await service.CheckReturnedSalesBill(1, 1, (int?)1)).GetProperty("returnedSalesBill").EnumerateArray());

            // Only the returned-sales entries are removed; rebuilding restores one with quantity
            // 2.
            await host.Mongo.GetDatabase("test").GetCollection<StockTransactionLog>("StockTransactionLog").DeleteManyAsync(l => l.Type == StockTransactionLogTypeEnum.ReturnedSalesBill);
            await service.RebuildLog(1, "u1");
            Assert.Equal(2d, host.MongoDocuments<StockTransactionLog>("StockTransactionLog").Single(l => l.Type == StockTransactionLogTypeEnum.ReturnedSalesBill).Quantity);

            // Deleting the return puts the stock back at −3 and the balance back at −30, and
            // removes its statement line.
            Assert.True(await service.Delete(edited.ReturnedSalesBillId!.Value, 1, "u1"));
            Assert.Equal(-3, Quantity(host));
            Assert.Equal(-30f, Customer(host).Balance);
            Assert.Single(Statement(host));

            // An item of another bill is not returned on this one.
            await InsertBill(host);
            // The row left is the other branch's return added above; the refused return added
            // none.
            Assert.Null(await service.Insert(Return(billId, host.Db.SalesBillItems.Max(s => s.SalesBillItemId), 1, Today), 1, "u1"));
            Assert.Single(host.Db.ReturnedSalesBills);
        }

        /// <summary>
        /// 10 pieces at 6 less 1 gives 50; the invoice discount of 5 leaves the supplier balance at
        /// 45.
        /// </summary>
        static PurchaseInvoiceViewModel Invoice(float count = 10) => new()
        {
            ClientStockId = 1, ClientBranchId = 1, SupplierId = 1, ReleaseDate = Today, Notes = "weekly load", Discount = 5,
            PurchaseInvoiceItem = [new PurchaseInvoiceItemViewModel { ProductId = 1, ProductUnitId = 1, Count = count, ItemPrice = 6, ItemDiscount = 1 }]
        };

        /// <summary>
        /// The return is tied to the invoice of the given item, with each piece priced at 5.
        /// </summary>
        static ReturnedPurchaseInvoiceViewModel PurchaseReturn(Model.StockTransactionSection.Invoice.PurchaseInvoiceItem item, float count) => new()
        {
            PurchaseInvoiceId = item.PurchaseInvoiceId, ReleaseDate = Today, Notes = "leaking",
            ReturnedPurchaseInvoiceItem = [new ReturnedPurchaseInvoiceItemViewModel { PurchaseInvoiceItemId = item.PurchaseInvoiceItemId, Count = count, ItemPrice = 5 }]
        };

        static float SupplierBalance(TestHost host) => host.MongoDocuments<Mongo.Precalculated.SuppliersStatistics>("SuppliersStatistics").Single().Balance;

        [Fact]
        public async Task PurchaseInvoice_InsertGetSearchEditExportRebuildDelete()
        {
            using var host = Seed();
            var service = Purchases(host);

            var invoice = Json(await service.Insert(Invoice(), 1, "u1"));
            var id = invoice.GetProperty("PurchaseInvoiceId").GetInt32();
            Assert.Equal((1, 50f, "Nile"), (invoice.GetProperty("Code").GetInt32(), invoice.GetProperty("Total").GetSingle(), invoice.GetProperty("Supplier").GetString()));
            Assert.Equal(10, Quantity(host));
            Assert.Equal(45f, SupplierBalance(host));

            var found = await service.Search(new PurchaseInvoiceSearchModel { Notes = "WEEKLY load", SupplierId = 1, ReleaseDateFrom = Today, Take = 10 }, 1, "u1");
            // The search row's total is 45, after the invoice discount, while Insert returned 50
            // before it.
            Assert.Equal((1, 45f), (found.Total, Json(found.Data)[0].GetProperty("Total").GetSingle()));

            // 12 × 5 = 60 in total, stock 12, supplier balance 60 − 5 = 55.
            var edit = Invoice(12);
            edit.PurchaseInvoiceId = id;
            edit.Code = 1;
            edit.PurchaseInvoiceItem[0].PurchaseInvoiceItemId = invoice.GetProperty("PurchaseInvoiceItem")[0].GetProperty("PurchaseInvoiceItemId").GetInt32();
            Assert.Equal(60f, Json(await service.Edit(edit, 1, "u1")).GetProperty("Total").GetSingle());
            Assert.Equal(12, Quantity(host));
            Assert.Equal(55f, SupplierBalance(host));
            // Moving the invoice to stock 2, which the user doesn't hold, is refused, and the
            // stock stays at 12.
            edit.ClientStockId = 2;
            Assert.Null(await service.Edit(edit, 1, "u1"));
            Assert.Equal(12, Quantity(host));

            var text = File.ReadAllText((await service.ExportReport(id, 1, "u1"))!);
            Assert.Contains("Milk", text);
            // Besides the product, the report names the client.
            Assert.Contains("Client One", text);

            // Rebuilding from the one invoice gives a single entry with its 12 pieces.
            await host.Mongo.GetDatabase("test").GetCollection<StockTransactionLog>("StockTransactionLog").DeleteManyAsync(FilterDefinition<StockTransactionLog>.Empty);
            await service.RebuildLog(1, "u1");
            Assert.Equal(12d, Assert.Single(host.MongoDocuments<StockTransactionLog>("StockTransactionLog")).Quantity);

            // Deleting the invoice empties the stock and leaves no supplier money transactions.
            Assert.True(await service.Delete(id, 1, "u1"));
            Assert.Equal(0, Quantity(host));
            Assert.Empty(host.Db.SupplierMoneyTransactions);
        }

        [Fact]
        public async Task ReturnedPurchaseInvoice_InsertCheckSearchEditRebuildDelete_AndTheRefusedReturns()
        {
            using var host = Seed();
            await Purchases(host).Insert(Invoice(), 1, "u1");
            var item = host.Db.PurchaseInvoiceItems.Single();
            var service = PurchaseReturns(host);
            ReturnedPurchaseInvoiceViewModel Return(float count) => PurchaseReturn(item, count);

            // 11 exceeds the 10 bought, so the return is refused.
            Assert.Null(await service.Insert(Return(11), 1, "u1"));
            // 2 × 5 = 10 in total, stock 10 − 2 = 8, supplier balance 45 − 10 = 35. This service
            // nests its result under "returned".
            var returned = Json(await service.Insert(Return(2), 1, "u1")).GetProperty("returned");
            var id = returned.GetProperty("ReturnedPurchaseInvoiceId").GetInt32();
            Assert.Equal((10f, "Nile"), (returned.GetProperty("Total").GetSingle(), returned.GetProperty("PurchaseInvoice").GetProperty("Supplier").GetString()));
            Assert.Equal(8, Quantity(host));
            Assert.Equal(35f, SupplierBalance(host));

            var check = Json(await service.CheckReturnedPurchaseInvoice(1, 1, 1, "u1"));
            Assert.Equal(2f, check.GetProperty("purchaseInvoice").GetProperty("PurchaseInvoiceItem")[0].GetProperty("UsedCount").GetSingle());
            // Notes match regardless of case, within a date range starting today.
            var found = await service.Search(new ReturnedPurchaseInvoiceSearchModel { Notes = "LEAKING", SupplierId = 1, DateFrom = Today, Take = 10 }, 1, "u1");
            Assert.Equal(("Nile", 1), (Json(found.Data)[0].GetProperty("PurchaseInvoice").GetProperty("SupplierName").GetString(), found.Total));

            // Raising the return to 3 gives total 15, stock 7 and balance 30.
            var edit = Return(3);
            (edit.ReturnedPurchaseInvoiceId, edit.Code) = (id, 1);
            edit.ReturnedPurchaseInvoiceItem[0].ReturnedPurchaseInvoiceItemId = returned.GetProperty("ReturnedPurchaseInvoiceItem")[0].GetProperty("ReturnedPurchaseInvoiceItemId").GetInt32();
            Assert.Equal(15f, Json(await service.Edit(edit, 1, "u1")).GetProperty("returned").GetProperty("Total").GetSingle());
            Assert.Equal(7, Quantity(host));
            Assert.Equal(30f, SupplierBalance(host));
            // 3 already returned plus 8 is 11, more than the 10 bought.
            Assert.Null(await service.Insert(Return(8), 1, "u1"));
            edit.ReleaseDate = Today.AddDays(-1);
            Assert.Null(await service.Edit(edit, 1, "u1"));
            (edit.ReleaseDate, edit.ReturnedPurchaseInvoiceItem[0].Count) = (Today, 4);
            edit.ReturnedPurchaseInvoiceItem.Add(Return(11).ReturnedPurchaseInvoiceItem[0]);
            // 4 + 11 = 15 of the item exceeds 10, so the edit is refused and the stock stays at 7.
            Assert.Null(await service.Edit(edit, 1, "u1"));
            Assert.Equal(7, Quantity(host));

            await host.Mongo.GetDatabase("test").GetCollection<StockTransactionLog>("StockTransactionLog").DeleteManyAsync(FilterDefinition<StockTransactionLog>.Empty);
            await service.RebuildLog(1, "u1");
            // Only this service's rebuild ran, so the wiped log comes back with just the return's
            // 3 pieces.
            Assert.Equal(3d, Assert.Single(host.MongoDocuments<StockTransactionLog>("StockTransactionLog")).Quantity);

            // Deleting the return restores stock 10 and balance 45.
            Assert.True(await service.Delete(id, 1, "u1"));
            Assert.Equal(10, Quantity(host));
            Assert.Equal(45f, SupplierBalance(host));

            // An item of another invoice, or another client's invoice, is not returned.
            await Purchases(host).Insert(Invoice(), 1, "u1");
            var foreign = Return(1);
            foreign.ReturnedPurchaseInvoiceItem[0].PurchaseInvoiceItemId = host.Db.PurchaseInvoiceItems.Max(s => s.PurchaseInvoiceItemId);
            Assert.Null(await service.Insert(foreign, 1, "u1"));
            // Client 2 can't return client 1's invoice either, and no return row remains from
            // either attempt.
            Assert.Null(await service.Insert(Return(1), 2, "u2"));
            Assert.Empty(host.Db.ReturnedPurchaseInvoices);
        }

        [Fact]
        public async Task SalesBillAndItsReturn_WhenTheCustomerLogFailsAfterTheSave_AreKeptAndReportedFailed_WithTheStockRight()
        {
            using var host = Seed();
            var sales = new SalesBillService(host.Db, host.Mapper, CustomerStatistics(host), host.MongoSettings, host.Mongo,
                host.Service<ClientUserService>(), Log(host), Statistics(host), Failing<ICustomerTransactionLogHelper>(), host.Service<SellerHelper>());
            var returns = host.Service<ReturnedSalesBillService>(CustomerStatistics(host), Log(host), Statistics(host), Failing<ICustomerTransactionLogHelper>());

            // The customer log fails after the bill is saved, so Insert reports null even though
            // the bill is stored.
            Assert.Null(await sales.Insert(Bill(), 1, "u1"));
            var item = host.Db.SalesBillItems.AsNoTracking().Single();
            var edit = Bill(count: 4);
            (edit.SalesBillId, edit.SalesBillItem[0].SalesBillItemId) = (item.SalesBillId, item.SalesBillItemId);
            // The edit also reports null, yet the count of 4 is stored and the stock statistics
            // moved to −4.
            Assert.Null(await sales.Edit(edit, 1, "u1"));
            Assert.Equal((4f, -4), (host.Db.SalesBillItems.AsNoTracking().Single().Count, Quantity(host)));

            // The return is stored although Insert reports null, so GetById can load it for
            // editing.
            Assert.Null(await returns.Insert(Return(item.SalesBillId, item.SalesBillItemId, 1, Today), 1, "u1"));
            var returned = Assert.IsType<ReturnedSalesBillViewModel>(await returns.GetById(host.Db.ReturnedSalesBills.AsNoTracking().Single().ReturnedSalesBillId, 1, "u1"));
            returned.ReturnedSalesBillItem[0].Count = 2;
            Assert.Null(await returns.Edit(returned, 1, "u1"));
            // The stored count is 2 and the stock is −4 + 2 = −2, though Edit reported null.
            Assert.Equal((2f, -2), (host.Db.ReturnedSalesBillItems.AsNoTracking().Single().Count, Quantity(host)));
            // Delete reports false, yet the stock is back at −4, without the return.
            Assert.False(await returns.Delete(returned.ReturnedSalesBillId!.Value, 1, "u1"));
            Assert.Equal(-4, Quantity(host));

            // The bill row is gone and the stock is back at 0, although Delete reports false.
            Assert.False(await sales.Delete(item.SalesBillId, 1, "u1"));
            Assert.Empty(host.Db.SalesBills.AsNoTracking());
            Assert.Equal(0, Quantity(host));
        }

        [Fact]
        public async Task PurchaseInvoiceAndItsReturn_WhenTheStockLogFailsAfterTheSave_AreKeptAndReportedFailed_WithTheStockRight()
        {
            using var host = Seed();
            var id = Json(await Purchases(host).Insert(Invoice(), 1, "u1")).GetProperty("PurchaseInvoiceId").GetInt32();
            var item = host.Db.PurchaseInvoiceItems.AsNoTracking().Single();
            var returnId = Json(await PurchaseReturns(host).Insert(PurchaseReturn(item, 2), 1, "u1")).GetProperty("returned").GetProperty("ReturnedPurchaseInvoiceId").GetInt32();
            // The invoice and return below were made with working helpers; only these two services
            // get the failing stock log.
            var purchases = host.Service<PurchaseInvoiceService>(SupplierStatistics(host), Failing<IStockTransactionLogHelper>(), Statistics(host));
            var returns = host.Service<ReturnedPurchaseInvoiceService>(Failing<IStockTransactionLogHelper>(), SupplierStatistics(host), Statistics(host));

            var edit = PurchaseReturn(item, 3);
            (edit.ReturnedPurchaseInvoiceId, edit.Code) = (returnId, 1);
            edit.ReturnedPurchaseInvoiceItem[0].ReturnedPurchaseInvoiceItemId = host.Db.ReturnedPurchaseInvoiceItems.AsNoTracking().Single().ReturnedPurchaseInvoiceItemId;
            Assert.Null(await returns.Edit(edit, 1, "u1"));
            // The edit reports null, yet the count of 3 is stored and the stock is 10 − 3 = 7.
            Assert.Equal((3f, 7), (host.Db.ReturnedPurchaseInvoiceItems.AsNoTracking().Single().Count, Quantity(host)));
            Assert.False(await returns.Delete(returnId, 1, "u1"));
            // Delete reports false, but the stock is back at the invoice's 10.
            Assert.Equal(10, Quantity(host));

            var invoice = Invoice(12);
            (invoice.PurchaseInvoiceId, invoice.Code, invoice.PurchaseInvoiceItem[0].PurchaseInvoiceItemId) = (id, 1, item.PurchaseInvoiceItemId);
            Assert.Null(await purchases.Edit(invoice, 1, "u1"));
            // The edit reports null, yet the count of 12 is stored and the stock is 12.
            Assert.Equal((12f, 12), (host.Db.PurchaseInvoiceItems.AsNoTracking().Single().Count, Quantity(host)));
            Assert.False(await purchases.Delete(id, 1, "u1"));
            Assert.Equal(0, Quantity(host));

            Assert.Null(await purchases.Insert(Invoice(), 1, "u1"));
            Assert.Null(await returns.Insert(PurchaseReturn(host.Db.PurchaseInvoiceItems.AsNoTracking().Single(), 1), 1, "u1"));
            // Both failed inserts stored their rows. The earlier invoice and return were deleted
            // above, so one of each remains.
            Assert.Equal((1, 1), (host.Db.PurchaseInvoices.Count(), host.Db.ReturnedPurchaseInvoices.Count()));
        }
    }
}
