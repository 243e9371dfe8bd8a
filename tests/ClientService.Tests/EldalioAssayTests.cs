/*
 * Tests the assay services for the RS, Securit, Handler and UPVC segments, the shared report
 * helper and the UPVC cutting formula engine, using a TestHost database and its Mongo collections.
 * Most tests call Seed for client 1's customer and money settings, then SeedRS, SeedProductLists
 * or SeedUPVC for segment data. They then build a service through host.Service and run Insert,
 * Edit, Search, export and Delete in order, each step reusing ids or objects returned by the one
 * before. Stock effects are read back from Mongo statistics and log documents. Form parsing and
 * customer messaging use local servers started on port 0.
 */
using ClientService.EldalioSection;
using ClientService.ProductSection.Helper;
using ClientService.StockTransactionSection.Helper;
using Mongo.Precalculated.StockTransaction;
using ClientService.EldalioSection.UPVCSegment;
using ClientService.EldalioSection.UPVCSegment.Cutting;
using ClientModel.EldalioSection.UPVCSegment.Assay;
using Model.EldalioSection.UPVCSegment.PriceList;
using Model.EldalioSection.UPVCSegment.UPVCSettings;
using Newtonsoft.Json.Linq;
using System.Text;
using ClientModel.EldalioSection.HandlerSegment.Assay;
using ClientModel.EldalioSection.RSSegment.Assay;
using ClientModel.EldalioSection.SecuritSegment.Assay;
using ClientService.ClientUserSection;
using ClientService.EldalioSection.HandlerSegment;
using ClientService.EldalioSection.RSSegment;
using ClientService.EldalioSection.SecuritSegment;
using Model.ClientSection;
using Model.ClientUserSection;
using Model.EldalioSection.HandlerSegment.HandlerSettings;
using Model.EldalioSection.RSSegment.PriceList;
using Model.EldalioSection.RSSegment.RSSettings;
using Model.EldalioSection.SecuritSegment.SecuritSettings;
using Model.ProductSection;
using Model.CustomerSection;
using Model.EldalioSection.HandlerSegment.Assay;
using Model.EldalioSection.HandlerSegment.PriceList;
using Model.EldalioSection.RSSegment.Assay;
using Model.EldalioSection.SecuritSegment.Assay;
using Model.EldalioSection.SecuritSegment.PriceList;

namespace ClientService.Tests
{
    public class EldalioAssayTests
    {
        /// <summary>
        /// Gives every segment a profit ratio of 10, which the tests read back as ProfitRatio 10
        /// and see in report totals: an RS total of 300 is reported as 330, which is 300 × 1.10.
        /// </summary>
        const string Money = "{\"RSAssayProfitRatio\":10,\"SecuritAssayProfitRatio\":10,\"HandlerAssayProfitRatio\":10,\"UPVCAssayProfitRatio\":10}";

        // Client 1's customer 1 and, when money is given, its money configuration (type 1).
        static void Seed(TestHost host, string? money = Money)
        {
            // The UPVC messaging test expects this mobile to reach the gateway as 201000000000,
            // and the parsing tests match this name against the form's customerName.
            host.Db.Customers.Add(new Customer { CustomerId = 1, ClientId = 1, Code = 7, Name = "Ahmed Ali", Mobile = "01000000000" });
            // Passing money as null leaves the client with no money configuration, which the
            // refusal test relies on.
            if (money != null)
                host.Db.ClientConfigurations.Add(new ClientConfiguration { ClientId = 1, ClientConfigurationTypeId = 1, Json = money });
            // Saved before any service is built, so that service queries see the seeded rows.
            host.Db.SaveChanges();
        }

        /// <summary>
        /// Each export method returns a file path, so reports are checked by reading the whole file
        /// and searching its text.
        /// </summary>
        static string Text(string path) => File.ReadAllText(path);

        /// <summary>
        /// Passed to every assay service as its first dependency. The refusal test adds a
        /// permission through the database after building it, so the service must read permissions
        /// at call time.
        /// </summary>
        static ClientUserService Users(TestHost host) => host.Service<ClientUserService>();

        // RS settings and price list 1: unit 1 at 100/m², any other unit at 80/m², motor 1 at 500, remote 1 at 200.
        static void SeedRS(TestHost host)
        {
            host.Db.RSUnitTypes.Add(new RSUnitType { RSUnitTypeId = 1, ClientId = 1, Code = 1, Name = "هارد فوم" });
            host.Db.RSUnits.AddRange(new RSUnit { RSUnitId = 1, ClientId = 1, Code = 1, RSUnitTypeId = 1, Name = "شريحة 5", UnitWeight = 5 },
                new RSUnit { RSUnitId = 2, ClientId = 1, Code = 2, RSUnitTypeId = 1, Name = "شريحة 8", UnitWeight = 8 });
            host.Db.RSUploadTypes.AddRange(new RSUploadType { RSUploadTypeId = 1, ClientId = 1, Code = 1, Name = "يدوي" },
                new RSUploadType { RSUploadTypeId = 2, ClientId = 1, Code = 2, Name = "موتور" }, new RSUploadType { RSUploadTypeId = 3, ClientId = 1, Code = 3, Name = "ريموت" });
            host.Db.RSMotorTypes.Add(new RSMotorType { RSMotorTypeId = 1, ClientId = 1, Code = 1, Name = "صيني" });
            host.Db.RSRemoteTypes.Add(new RSRemoteType { RSRemoteTypeId = 1, ClientId = 1, Code = 1, Name = "ريموت 1" });
            // The item with no RSUnitId, motor or remote is what unit 2 is priced from. The tier
            // test shows unit 2 getting MeterPrice 80 while unit 1 gets its own 100.
            host.Db.RSPriceLists.Add(new RSPriceList { RSPriceListId = 1, ClientId = 1, Code = 1, RSPriceListItem = [
                new RSPriceListItem { ClientId = 1, Code = 1, RSUnitId = 1, Price = 100 }, new RSPriceListItem { ClientId = 1, Code = 2, Price = 80 },
                new RSPriceListItem { ClientId = 1, Code = 3, RSMotorTypeId = 1, Price = 500 }, new RSPriceListItem { ClientId = 1, Code = 4, RSRemoteTypeId = 1, Price = 200 }] });
            host.Db.SaveChanges();
        }

        /// <summary>
        /// At 200 × 150 cm and amount 2 the area is 2 m × 1.5 m × 2 = 6 m². Motor 1 and remote 1
        /// are always set, so only the upload type decides whether they are charged. That gives 600
        /// for upload 1, 600 + 2 × 500 = 1600 for upload 2, 1600 + 2 × 200 = 2000 for upload 3, and
        /// 6 × 80 = 480 for unit 2.
        /// </summary>
        static RSAssayItemViewModel RSItem(int unit, int upload) =>
            new() { Width = 200, Height = 150, Amount = 2, RSUnitTypeId = 1, RSUnitId = unit, RSUploadTypeId = upload, RSMotorTypeId = 1, RSRemoteTypeId = 1 };

        // Product 1 in unit 1 ("piece"), handrail unit 1 and Securit unit/color/glass 1 with price lists 1.
        static void SeedProductLists(TestHost host)
        {
            host.Db.Units.Add(new Unit { UnitId = 1, ClientId = 1, Code = 1, Name = "piece" });
            host.Db.Products.Add(new Product { ProductId = 1, ClientId = 1, Code = 1, Name = "Lock", ProductUnit = [new ProductUnit { ProductUnitId = 1, ClientId = 1, UnitId = 1, Order = 1, ConversionFactor = 0 }] });
            host.Db.HandlerUnits.Add(new HandlerUnit { HandlerUnitId = 1, ClientId = 1, Code = 1, Name = "Steel" });
            // Handrail unit 1 costs 100 per linear meter and product 1 costs 50 per unit. The
            // Securit list below also prices product 1 at 50, so two units add 100 to either
            // assay.
            host.Db.HandlerPriceLists.Add(new HandlerPriceList { HandlerPriceListId = 1, ClientId = 1, Code = 1,
                HandlerPriceListItem = [new HandlerPriceListItem { ClientId = 1, Code = 1, HandlerUnitId = 1, Price = 100 }],
                HandlerProductPriceListItem = [new HandlerProductPriceListItem { ClientId = 1, Code = 1, ProductId = 1, ProductUnitId = 1, Price = 50 }] });
            host.Db.SecuritUnits.Add(new SecuritUnit { SecuritUnitId = 1, ClientId = 1, Code = 1, Name = "Window" });
            host.Db.SecuritColors.Add(new SecuritColor { SecuritColorId = 1, ClientId = 1, Code = 1, Name = "Black" });
            host.Db.SecuritGlassTypes.Add(new SecuritGlassType { SecuritGlassTypeId = 1, ClientId = 1, Code = 1, Name = "Clear" });
            host.Db.SecuritPriceLists.Add(new SecuritPriceList { SecuritPriceListId = 1, ClientId = 1, Code = 1,
                SecuritPriceListItem = [new SecuritPriceListItem { ClientId = 1, Code = 1, SecuritUnitId = 1, SecuritColorId = 1, SecuritGlassTypeId = 1, Price = 300 }],
                SecuritProductPriceListItem = [new SecuritProductPriceListItem { ClientId = 1, Code = 1, ProductId = 1, ProductUnitId = 1, Price = 50 }] });
            host.Db.SaveChanges();
        }

        [Fact]
        public async Task RSAssay_InsertEditSearchReportAndDelete()
        {
            using var host = new TestHost();
            Seed(host);
            SeedRS(host);
            var service = host.Service<RSAssayService>(Users(host), new EldalioAssayReportHelper(host.Db));

            // The notes contain a double space. The search below only matches when it repeats that
            // spacing, and it matches regardless of letter case.
            var assay = await service.Insert(new RSAssayViewModel { CustomerId = 1, ClientBranchId = 1, RSPriceListId = 1, ReleaseDate = DateTime.UtcNow, Notes = "Villa  Gate",
                RSAssayItem = [RSItem(1, 1), RSItem(1, 2)] }, 1, "u1");
            Assert.Equal(10, assay.ProfitRatio);
            // The first item uses upload 1 (600) and the second uses upload 2 (1600, with two
            // motors).
            Assert.Equal(600 + 1600, assay.TotalProductCost);
            Assert.Equal(15, assay.RSAssayItem[0].NewtonPower);

            assay.Notes = "Villa gate north";
            // An edit drops an item only when its id is listed in RSAssayItem_Delete. The kept
            // item list is trimmed to match.
            assay.RSAssayItem_Delete = [assay.RSAssayItem[1].RSAssayItemId.Value];
            assay.RSAssayItem = [assay.RSAssayItem[0]];
            // Halving the amount leaves 3 m² at 100, so the edited total is 300.
            assay.RSAssayItem[0].Amount = 1;
            var edited = await service.Edit(assay, 1, "u1");
            Assert.Equal(300, edited.TotalProductCost);
            Assert.Single(edited.RSAssayItem);

            var found = await service.Search(new RSAssaySearchModel { Notes = "VILLA  Gate", Take = 10 }, 1, "u1");
            Assert.Equal(1, found.Total);
            // The notes still match, but the CustomerId filter of 2 excludes the only assay, which
            // belongs to customer 1.
            Assert.Equal(0, (await service.Search(new RSAssaySearchModel { Notes = "villa", CustomerId = 2, Take = 10 }, 1, "u1")).Total);
            Assert.Contains("Total: 330", Text(await service.ExportReport(edited.RSAssayId.Value, 1, "u1")));

            // Deleting the assay also removes its item rows, as the empty RSAssayItems check
            // confirms.
            Assert.True(await service.Delete(edited.RSAssayId.Value, 1, "u1"));
            Assert.Null(await service.GetById(edited.RSAssayId.Value, 1, "u1"));
            Assert.Empty(host.Db.RSAssayItems);
        }

        [Fact]
        public async Task RSAssay_ItemPriceFollowsAreaTiersAndUploadType()
        {
            using var host = new TestHost();
            Seed(host);
            SeedRS(host);
            var service = host.Service<RSAssayService>(Users(host), new EldalioAssayReportHelper(host.Db));

            // The items are returned in input order, which the positional assertions below depend
            // on.
            var items = (await service.Insert(new RSAssayViewModel { CustomerId = 1, ClientBranchId = 1, RSPriceListId = 1, ReleaseDate = DateTime.UtcNow,
                RSAssayItem = [RSItem(1, 1), RSItem(1, 2), RSItem(1, 3), RSItem(2, 1)] }, 1, "u1")).RSAssayItem;

            // 6 m² at the unit's 100 (the other unit at the general 80); motor 2 × 500 only when driven by motor or remote, remote 2 × 200 only by remote
            Assert.Equal([600m, 1600m, 2000m, 480m], items.Select(i => i.UnitCost));
            Assert.Equal([100f, 100f, 100f, 80f], items.Select(i => i.MeterPrice.Value));
            Assert.Equal(6f, items[0].AreaSquareMeters);
            // These breakdown checks search for the upload-type names seeded in SeedRS. Upload 1's
            // breakdown must not contain upload 2's name, and upload 3's breakdown must contain
            // upload 3's name.
            Assert.DoesNotContain("موتور", items[0].PriceBreakdown);
            Assert.Contains("ريموت", items[2].PriceBreakdown);
        }

        [Fact]
        public async Task Assays_ClientWithoutMoneyConfigurationIsRefusedUnlessTheUserMayEditTheRatio()
        {
            using var host = new TestHost();
            Seed(host, money: null);
            SeedRS(host);
            SeedProductLists(host);
            var users = Users(host);
            var rs = host.Service<RSAssayService>(users, new EldalioAssayReportHelper(host.Db));
            var rsModel = new RSAssayViewModel { CustomerId = 1, ClientBranchId = 1, RSPriceListId = 1, ReleaseDate = DateTime.UtcNow, RSAssayItem = [RSItem(1, 1)] };

            // With no money configuration and no permission, each Insert returns null instead of
            // throwing. The empty tables show that nothing was stored.
            Assert.Null(await rs.Insert(rsModel, 1, "u1"));
            // The Securit and Handler services get null for their log, statistics and report
            // dependencies here.
            Assert.Null(await host.Service<SecuritAssayService>(users, null, null, null).Insert(new SecuritAssayViewModel { CustomerId = 1, SecuritPriceListId = 1,
                SecuritAssayItem = [new SecuritAssayItemViewModel { Width = 100, Height = 100, Amount = 1 }] }, 1, "u1"));
            Assert.Null(await host.Service<HandlerAssayService>(users, null, null, null).Insert(new HandlerAssayViewModel { CustomerId = 1, HandlerPriceListId = 1 }, 1, "u1"));
            Assert.Empty(host.Db.RSAssaies);
            Assert.Empty(host.Db.SecuritAssaies);
            Assert.Empty(host.Db.HandlerAssaies);

            // The permission is granted for the RSAssay part only, so only the RS insert is
            // retried.
            host.Db.ClientUsers.Add(new ClientUser { Id = "u1", ClientId = 1, UserName = "u1" });
            host.Db.ClientUserPermissions.Add(new ClientUserPermission { ClientUserId = "u1", PartTypeId = Core.Enum.Table.PartTypeEnum.RSAssay, PermissionTypeId = Core.Enum.Table.PermissionTypeEnum.EditAssayProfitRatio });
            host.Db.SaveChanges();
            rsModel.ProfitRatio = 3;
            // Once the user may edit the ratio, the model's own ProfitRatio of 3 is kept instead
            // of being refused.
            Assert.Equal(3, (await rs.Insert(rsModel, 1, "u1")).ProfitRatio);
        }

        [Fact]
        public async Task ParseFormImage_ReadsTheShutterFormThroughTheVisionApi()
        {
            // Port 0 lets the operating system pick a free port. The bound URL is then written
            // into configuration type 5 as VisionApiUrl.
            await using var vision = await VisionApi.VisionApiServer.Start("http://127.0.0.1:0");
            using var host = new TestHost();
            Seed(host);
            SeedRS(host);
            host.Db.ClientConfigurations.Add(new ClientConfiguration { ClientId = 1, ClientConfigurationTypeId = 5, Json = "{\"VisionApiKey\":\"key\",\"VisionApiUrl\":\"" + vision.Urls.First() + "\"}" });
            host.Db.SaveChanges();
            var service = host.Service<RSAssayService>(Users(host), new EldalioAssayReportHelper(host.Db));
            // The image stream carries this form JSON. The second item's zero width makes it
            // unusable, which is why only one item and one warning are expected.
            var form = "{\"customerName\":\"Ahmed Ali\",\"phone\":\"0100\",\"items\":[{\"width\":200,\"height\":150,\"amount\":2,\"unitType\":\"هارد\",\"uploadType\":\"ريموت\",\"hasArch\":true,\"color\":\"white\"},{\"width\":0,\"height\":100,\"amount\":1}]}";

            var result = await service.ParseFormImage(new MemoryStream(Encoding.UTF8.GetBytes(form)), "form.jpg", "image/jpeg", 1, "u1");

            // The suggested notes join customerName and phone with " - ".
            Assert.Equal("Ahmed Ali - 0100", result.SuggestedNotes);
            var item = Assert.Single(result.Items);
            // The unit-type text resolves to unit type 1 and unit 1, the upload text resolves to
            // upload type 3, and motor and remote fall to their single seeded rows.
            Assert.Equal((200f, 2, 1, 3, 1, 1), (item.Width, item.Amount, item.RSUnitId.Value, item.RSUploadTypeId.Value, item.RSMotorTypeId.Value, item.RSRemoteTypeId.Value));
            // The item notes combine a label for hasArch with the color, separated by " | ".
            Assert.Equal("دوران | لون: white", item.Notes);
            Assert.Single(result.Warnings);
        }

        [Fact]
        public async Task SecuritAndHandlerAssays_PriceItemsAndProductLines()
        {
            using var host = new TestHost();
            Seed(host);
            SeedProductLists(host);
            var users = Users(host);
            var reports = new EldalioAssayReportHelper(host.Db);
            var log = host.Service<StockTransactionLogHelper>();
            var statistics = host.Service<StockTransactionStatisticsHelper>(host.Service<ProductHelper>());
            var securit = host.Service<SecuritAssayService>(users, log, statistics, reports);
            var handler = host.Service<HandlerAssayService>(users, log, statistics, reports);
            // Sums every statistics document. A value of -2 means two units have left stock, and 0
            // means every movement was reversed.
            double Quantity() => host.MongoDocuments<StockTransactionStatistics>("StockTransactionStatistics").Sum(q => q.Quantity);

            // The item is 1 m × 2 m = 2 m² at 300, giving 600, and two products at 50 add 100, for
            // 700 in total.
            var s = await securit.Insert(new SecuritAssayViewModel { CustomerId = 1, ClientBranchId = 1, SecuritPriceListId = 1, Notes = "tower", ClientStockId = 1,
                SecuritAssayItem = [new SecuritAssayItemViewModel { Width = 100, Height = 200, Amount = 1, SecuritUnitId = 1, SecuritColorId = 1, SecuritGlassTypeId = 1 }],
                SecuritProductAssay = [new SecuritProductAssayViewModel { ProductId = 1, ProductUnitId = 1, Count = 2 }] }, 1, "u1");
            Assert.Equal((600m, 100m, 700m, 10m), (s.SecuritAssayItem[0].UnitCost.Value, s.SecuritProductAssay[0].UnitCost.Value, s.TotalProductCost, s.ProfitRatio.Value));
            Assert.Equal(-2, Quantity());
            // A single log document records the Securit assay's two units.
            Assert.Equal((StockTransactionLogTypeEnum.SecuritAssay, 2d), host.MongoDocuments<StockTransactionLog>("StockTransactionLog").Select(l => (l.Type, l.Quantity)).Single());
            // An edit with a null Code returns null and leaves stock untouched.
            s.Code = null;
            Assert.Null(await securit.Edit(s, 1, "u1"));
            Assert.Equal(-2, Quantity());
            s.Code = 1;
            // Three products at 50 make 600 + 150 = 750, and stock falls by one more unit to -3.
            s.SecuritProductAssay[0].Count = 3;
            Assert.Equal(750, (await securit.Edit(s, 1, "u1")).TotalProductCost);
            Assert.Equal(-3, Quantity());
            // The search matches "TOWER" against the stored "tower" without regard to case.
            Assert.Equal(1, (await securit.Search(new SecuritAssaySearchModel { Notes = "TOWER", Take = 5 }, 1, "u1")).Total);
            Assert.Contains("Lock", Text(await securit.ExportReport(s.SecuritAssayId.Value, 1, "u1")));
            // Deleting the assay removes its product lines, returns the stock to 0 and removes the
            // stock log.
            Assert.True(await securit.Delete(s.SecuritAssayId.Value, 1, "u1"));
            Assert.Empty(host.Db.SecuritProductAssaies);
            Assert.Equal(0, Quantity());
            Assert.Empty(host.MongoDocuments<StockTransactionLog>("StockTransactionLog"));

            // The Handler item is priced by height: 3 m × 2 = 6 linear meters at 100 gives 600,
            // and two products at 50 make the total 700.
            var h = await handler.Insert(new HandlerAssayViewModel { CustomerId = 1, ClientBranchId = 1, HandlerPriceListId = 1, Notes = "stairs", ClientStockId = 1,
                HandlerAssayItem = [new HandlerAssayItemViewModel { Height = 300, Amount = 2, HandlerUnitId = 1 }],
                HandlerProductAssay = [new HandlerProductAssayViewModel { ProductId = 1, ProductUnitId = 1, Count = 2 }] }, 1, "u1");
            Assert.Equal((6f, 600m, 700m, 10m), (h.HandlerAssayItem[0].LinearMeters.Value, h.HandlerAssayItem[0].UnitCost.Value, h.TotalProductCost, h.ProfitRatio.Value));
            // The item is removed by id through HandlerAssayItem_Delete, while the item list
            // itself is set to null.
            h.HandlerAssayItem_Delete = [h.HandlerAssayItem[0].HandlerAssayItemId.Value];
            h.HandlerAssayItem = null;
            Assert.Equal(-2, Quantity());
            h.Code = null;
            Assert.Null(await handler.Edit(h, 1, "u1"));
            Assert.Equal(-2, Quantity());
            h.Code = 1;
            // Only the product line is left, so the total falls to 100. Stock stays at -2 because
            // the product count did not change.
            Assert.Equal(100, (await handler.Edit(h, 1, "u1")).TotalProductCost);
            Assert.Equal(-2, Quantity());
            Assert.Equal(1, (await handler.Search(new HandlerAssaySearchModel { Notes = "stairs", CustomerId = 1, Take = 5 }, 1, "u1")).Total);
            // The Handler report prints the assay's code.
            Assert.Contains("AssayCode: 1", Text(await handler.ExportReport(h.HandlerAssayId.Value, 1, "u1")));
            Assert.True(await handler.Delete(h.HandlerAssayId.Value, 1, "u1"));
            Assert.Empty(host.Db.HandlerAssaies);
            Assert.Equal(0, Quantity());
        }

        // A stock log whose every write fails, as when its store is down.
        private class FailingStockLog : IStockTransactionLogHelper
        {
            public Task<Core.Model.SearchResponseViewModel> Search(ClientModel.StockTransactionSection.StockTransactionReportSearchModel model, int clientId, string clientUserId) => throw new NotSupportedException();
            /// <summary>
            /// The message thrown here is the one the failure test later finds in the service error
            /// log.
            /// </summary>
            public Task Insert<T>(string type, int id, int clientStockId, DateTime date, ICollection<T> list, int clientId, string clientUserId) where T : class, Core.Interface.IStockItemInterface => throw new Exception("stock log is down");
            public Task Update<T>(string type, int id, int clientStockId, DateTime date, ICollection<T> list, int clientId, string clientUserId) where T : class, Core.Interface.IStockItemInterface => throw new Exception("stock log is down");
            public Task Delete(string type, int id, int clientId, string clientUserId) => throw new Exception("stock log is down");
        }

        [Fact]
        public async Task SecuritAndHandlerAssays_StockLogFailingAfterTheSave_FailWithoutThrowing()
        {
            using var host = new TestHost();
            Seed(host);
            SeedProductLists(host);
            var statistics = host.Service<StockTransactionStatisticsHelper>(host.Service<ProductHelper>());
            // Only the stock log fails in this test. Statistics and reports are the working
            // helpers.
            var handler = host.Service<HandlerAssayService>(Users(host), new FailingStockLog(), statistics, new EldalioAssayReportHelper(host.Db));
            var securit = host.Service<SecuritAssayService>(Users(host), new FailingStockLog(), statistics, new EldalioAssayReportHelper(host.Db));

            // Insert returns null because the log write throws, yet the assay is already saved
            // with its product cost of 2 × 50 = 100, as checked below.
            Assert.Null(await handler.Insert(new HandlerAssayViewModel { CustomerId = 1, ClientBranchId = 1, HandlerPriceListId = 1, ClientStockId = 1,
                HandlerProductAssay = [new HandlerProductAssayViewModel { ProductId = 1, ProductUnitId = 1, Count = 2 }] }, 1, "u1"));
            Assert.Null(await securit.Insert(new SecuritAssayViewModel { CustomerId = 1, ClientBranchId = 1, SecuritPriceListId = 1, ClientStockId = 1,
                SecuritProductAssay = [new SecuritProductAssayViewModel { ProductId = 1, ProductUnitId = 1, Count = 2 }] }, 1, "u1"));
            Assert.Equal((100m, 100m), (host.Db.HandlerAssaies.Single().TotalProductCost, host.Db.SecuritAssaies.Single().TotalProductCost));
            // Delete reports false, but the assay row is still gone, so the removal happens before
            // the failing log call.
            Assert.False(await securit.Delete(host.Db.SecuritAssaies.Single().SecuritAssayId, 1, "u1"));
            Assert.Empty(host.Db.SecuritAssaies);
            // Three errors are logged: one for each insert and one for the delete, in that order.
            Assert.Equal(["stock log is down", "stock log is down", "stock log is down"], host.MongoDocuments<Mongo.ErrorLog.ServiceErrorLog>("ServiceErrorLog").Select(l => l.Message));
        }

        [Fact]
        public async Task Reports_ExportEachSegmentsAssayAndNullForAnUnknownOne()
        {
            using var host = new TestHost();
            Seed(host);
            // The RS assay is seeded directly with a total of 1000 and a ratio of 10, so the
            // report shows 1100. Its item of 2 m × 1.5 m × 2 gives a MeterTotal of 6.
            host.Db.RSAssaies.Add(new RSAssay { RSAssayId = 1, ClientId = 1, Code = 3, CustomerId = 1, ReleaseDate = new DateTime(2026, 1, 5), TotalProductCost = 1000, ProfitRatio = 10,
                RSAssayItem = [new RSAssayItem { ClientId = 1, Code = 1, Width = 200, Height = 150, Amount = 2, UnitCost = 1000, PriceBreakdown = "tier" }] });
            host.Db.HandlerPriceLists.Add(new HandlerPriceList { HandlerPriceListId = 1, ClientId = 1, Code = 1, Notes = "handrail list" });
            // The Handler item's height of 3 m and amount of 2 give a MeterTotal of 6.
            host.Db.HandlerAssaies.Add(new HandlerAssay { HandlerAssayId = 1, ClientId = 1, Code = 4, CustomerId = 1, HandlerPriceListId = 1, TotalProductCost = 500, ProfitRatio = 4,
                HandlerAssayItem = [new HandlerAssayItem { ClientId = 1, Code = 1, Width = 0, Height = 300, Amount = 2, UnitCost = 500 }] });
            host.Db.SecuritPriceLists.Add(new SecuritPriceList { SecuritPriceListId = 1, ClientId = 1, Code = 1 });
            host.Db.SecuritAssaies.Add(new SecuritAssay { SecuritAssayId = 1, ClientId = 1, Code = 5, CustomerId = 1, SecuritPriceListId = 1, TotalProductCost = 200, ProfitRatio = 10,
                SecuritAssayItem = [new SecuritAssayItem { ClientId = 1, Code = 1, Width = 100, Height = 100, Amount = 1, UnitCost = 200 }] });
            host.Db.SaveChanges();
            var reports = new EldalioAssayReportHelper(host.Db);

            var rs = Text(await reports.ExportRSReport(1, 1, "u1"));
            Assert.Contains("AssayCode: 3", rs);
            Assert.Contains("Total: 1100", rs);
            Assert.Contains("MeterTotal: 6", rs);
            Assert.Contains("Ahmed Ali", rs);
            // default ratio 10 above the assay's 4: the 6 points' profit leaves the subtotal
            var handler = Text(await reports.ExportHandlerReport(1, 1, "u1"));
            // 500 × 1.04 = 520: the subtotal carries the assay's own 4 percent.
            Assert.Contains("Subtotal: 520", handler);
            Assert.Contains("MeterTotal: 6", handler);
            Assert.Contains("handrail list", handler);
            // 200 × 1.10 = 220 for the Securit assay.
            Assert.Contains("Total: 220", Text(await reports.ExportSecuritReport(1, 1, "u1")));

            // An unknown id returns null. So does a known id requested under client 2, because the
            // assay belongs to client 1.
            Assert.Null(await reports.ExportRSReport(99, 1, "u1"));
            Assert.Null(await reports.ExportHandlerReport(1, 2, "u1"));
            Assert.Null(await reports.ExportSecuritReport(99, 1, "u1"));
        }

        [Fact]
        public void CuttingEngine_BuildsPremierHingedWindowAndAggregates()
        {
            // The arguments line up with UPVCItem's unit 8, frame 13, 100 × 120 cm and amount 2,
            // so the UPVC cutting report below repeats this label.
            var unit = UpvcCuttingFormulaEngine.Build(8, 13, 100, 120, 2, 1, false, "شباك", 1, priceListNotes: "Premier");

            Assert.Equal("مفصلي 70 — 1 ضلفة شباك", unit.SystemLabel);
            Assert.Null(unit.Warning);
            // Each pair of lengths follows the two sides, 100 and 120 plus a fixed offset per
            // line, in this order. The last line also carries a width of 80.
            Assert.Equal([(111m, 4), (131m, 4), (93.2m, 4), (113.2m, 4), (81m, 4), (101m, 4), (100m, 2)], unit.Lines.Select(l => (l.LengthCm, l.Qty)));
            Assert.Equal(80m, unit.Lines.Last().WidthCm);

            // Aggregating two equal units merges lines of the same length, keeping 7 lines and
            // adding quantities: 4 + 4 = 8.
            var summary = UpvcCuttingFormulaEngine.AggregateSummary([unit, unit]);
            Assert.Equal(7, summary.Count);
            Assert.Equal(8, summary.First(l => l.LengthCm == 111m).Qty);
        }

        [Fact]
        public void CuttingEngine_MarksUnsupportedUnitAndTreatsAmountZeroAsOne()
        {
            // An unknown unit id of 99 still yields lines, with a warning and a marker label, and
            // an amount of 0 is counted as 1.
            var unit = UpvcCuttingFormulaEngine.Build(99, 12, 100, 100, 0, null, false, "?", 1);

            Assert.Equal(1, unit.Amount);
            Assert.Equal("غير مدعوم بالكامل", unit.SystemLabel);
            Assert.NotNull(unit.Warning);
            Assert.Equal([(111m, 2), (111m, 2)], unit.Lines.Select(l => (l.LengthCm, l.Qty)));

            // The same unsupported unit under Foxy notes gets the Foxy prefix on its label and
            // different lengths, 100.6 instead of 111.
            var foxy = UpvcCuttingFormulaEngine.Build(99, 12, 100, 100, 0, null, false, "?", 1, priceListNotes: "فوكسي");
            Assert.Equal("فوكسي — غير مدعوم بالكامل", foxy.SystemLabel);
            Assert.Equal([100.6m, 100.6m], foxy.Lines.Select(l => l.LengthCm));
        }

        [Fact]
        public void CuttingEngine_PriceListChecks()
        {
            // The check trims spaces, ignores letter case, accepts either script's name and
            // returns false for null or for a list name it does not recognize.
            Assert.True(UpvcCuttingFormulaEngine.SupportsCutting(" بريمير 70 "));
            Assert.True(UpvcCuttingFormulaEngine.SupportsCutting("FOXY"));
            Assert.False(UpvcCuttingFormulaEngine.SupportsCutting(null));
            Assert.False(UpvcCuttingFormulaEngine.SupportsCutting("ألومنيوم"));
            // Only the plain Foxy name counts as the large list. Adding a further word makes it a
            // different list.
            Assert.True(UpvcCuttingFormulaEngine.IsFoxyLargePriceList("فوكسي"));
            Assert.False(UpvcCuttingFormulaEngine.IsFoxyLargePriceList("فوكسي اقتصادي"));
            // Null notes fall back to the Premier sector label.
            Assert.Equal(UpvcCuttingFormulaEngine.PremierSectorLabel, UpvcCuttingFormulaEngine.SectorLabel(null));
            Assert.Equal(UpvcCuttingFormulaEngine.FoxySectorLabel, UpvcCuttingFormulaEngine.SectorLabel("foxy"));
            Assert.Equal(UpvcCuttingFormulaEngine.FoxyEcoSectorLabel, UpvcCuttingFormulaEngine.SectorLabel("فوكسي اقتصادي"));
        }

        // UPVC unit 8 (a one-leaf hinged window) taking 3 of product 1 per m², priced 40 in color 1 and 30 in any other; frame unit 13.
        static void SeedUPVC(TestHost host, string priceListNotes)
        {
            host.Db.Units.Add(new Unit { UnitId = 1, ClientId = 1, Code = 1, Name = "bar" });
            host.Db.Products.Add(new Product { ProductId = 1, ClientId = 1, Code = 1, Name = "Profile", ProductUnit = [new ProductUnit { ProductUnitId = 1, ClientId = 1, UnitId = 1 }] });
            // Only unit 8 has a product config. The frame unit 13 carries none.
            host.Db.UPVCUnits.AddRange(new UPVCUnit { UPVCUnitId = 8, ClientId = 1, Code = 1, Name = "شباك مفصلي", Config = "{\"Products\":[{\"ProductId\":1,\"ProductUnitId\":1,\"PerSquareMeter\":3}]}" },
                new UPVCUnit { UPVCUnitId = 13, ClientId = 1, Code = 2, Name = "حلق مفصلي كبير" });
            host.Db.UPVCUnitColors.AddRange(new UPVCUnitColor { UPVCUnitColorId = 1, ClientId = 1, Code = 1, Name = "أبيض" }, new UPVCUnitColor { UPVCUnitColorId = 2, ClientId = 1, Code = 2, Name = "بني" });
            host.Db.UPVCGlassTypes.Add(new UPVCGlassType { UPVCGlassTypeId = 1, ClientId = 1, Code = 1, Name = "سنجل" });
            host.Db.SilkTypes.Add(new SilkType { SilkTypeId = 1, ClientId = 1, Code = 1, Name = "سلك عادي" });
            // The item tied to color 1 costs 40, and the item with no color costs 30 and is used
            // for any other color.
            host.Db.UPVCPriceLists.Add(new UPVCPriceList { UPVCPriceListId = 1, ClientId = 1, Code = 1, Notes = priceListNotes, UPVCPriceListItem = [
                new UPVCPriceListItem { ClientId = 1, Code = 1, ProductId = 1, ProductUnitId = 1, UPVCUnitColorId = 1, Price = 40 },
                new UPVCPriceListItem { ClientId = 1, Code = 2, ProductId = 1, ProductUnitId = 1, Price = 30 }] });
            host.Db.SaveChanges();
        }

        /// <summary>
        /// The area is 1 m × 1.2 m × 2 = 2.4 m², which takes 7.2 bars of product 1. The color
        /// parameter picks the price row: 7.2 × 40 = 288, or 7.2 × 30 = 216.
        /// </summary>
        static UPVCAssayItemViewModel UPVCItem(int color) => new() { Width = 100, Height = 120, Amount = 2, UPVCUnitId = 8, HaliqId = 13, UPVCUnitColorId = color, UPVCGlassTypeId = 1 };

        [Fact]
        public async Task UPVCAssay_InsertEditSearchReportsAndLatestCosts()
        {
            using var host = new TestHost();
            Seed(host);
            SeedUPVC(host, "بريمير");
            var service = host.Service<UPVCAssayService>(Users(host), new EldalioAssayReportHelper(host.Db));

            var assay = await service.Insert(new UPVCAssayViewModel { CustomerId = 1, ClientBranchId = 1, UPVCPriceListId = 1, ReleaseDate = DateTime.UtcNow, Notes = "Flat 4",
                UPVCAssayItem = [UPVCItem(1), UPVCItem(2)] }, 1, "u1");
            // 2.4 m² × 3 bars at 40 (color 1) and at the any-color 30
            Assert.Equal((288m, 216m, 504m, 10m), (assay.UPVCAssayItem[0].UnitCost.Value, assay.UPVCAssayItem[1].UnitCost.Value, assay.TotalProductCost, assay.ProfitRatio.Value));

            assay.UPVCAssayItem_Delete = [assay.UPVCAssayItem[1].UPVCAssayItemId.Value];
            assay.UPVCAssayItem = [assay.UPVCAssayItem[0]];
            // Silk type 1 has no price row, so adding it leaves the kept item's 288 unchanged.
            assay.UPVCAssayItem[0].SilkTypeId = 1;
            Assert.Equal(288, (await service.Edit(assay, 1, "u1")).TotalProductCost);
            Assert.Equal(1, (await service.Search(new UPVCAssaySearchModel { Notes = "flat 4", Take = 5 }, 1, "u1")).Total);
            // 288 × 1.10 = 316.8.
            Assert.Contains("Total: 316.8", Text(await service.ExportReport(assay.UPVCAssayId.Value, 1, "u1")));

            // The cutting report shows the same system label as the engine test, plus a
            // silk-related line once SilkTypeId is set.
            var cutting = Text(await service.ExportCuttingReport(assay.UPVCAssayId.Value, 1, "u1"));
            Assert.Contains("مفصلي 70 — 1 ضلفة شباك", cutting);
            Assert.Contains("ضلفة سلك", cutting);
            Assert.Null(await service.ExportCuttingReport(99, 1, "u1"));

            // The result is read through JObject. It holds the last assay's TotalProductCost and
            // one item, and it is null for customer 2, who has no assays.
            var latest = JObject.FromObject(await service.GetLatestCostsForCustomer(1, 1, "u1"));
            Assert.Equal(288m, latest.Value<decimal>("TotalProductCost"));
            Assert.Single(latest["Items"]);
            Assert.Null(await service.GetLatestCostsForCustomer(2, 1, "u1"));

            Assert.True(await service.Delete(assay.UPVCAssayId.Value, 1, "u1"));
            Assert.Empty(host.Db.UPVCAssayItems);
        }

        [Fact]
        public async Task UPVCAssay_CuttingReportOnlyForPriceListsWithCuttingTables()
        {
            using var host = new TestHost();
            Seed(host);
            SeedUPVC(host, "ألومنيوم");
            var service = host.Service<UPVCAssayService>(Users(host), new EldalioAssayReportHelper(host.Db));
            // The assay saves normally. Only the cutting report is refused, because the price-list
            // notes are not a supported cutting list.
            var assay = await service.Insert(new UPVCAssayViewModel { CustomerId = 1, ClientBranchId = 1, UPVCPriceListId = 1, UPVCAssayItem = [UPVCItem(1)] }, 1, "u1");

            Assert.Null(await service.ExportCuttingReport(assay.UPVCAssayId.Value, 1, "u1"));
        }

        [Fact]
        public async Task UPVCAssay_ParseFormImageAndSendPdfToTheCustomer()
        {
            await using var vision = await VisionApi.VisionApiServer.Start("http://127.0.0.1:0");
            // The gateway's base URL is set in a process-wide environment variable before TestHost
            // is built, so outgoing messages reach this local server.
            var gateway = PostGateways.PostGatewayServer.Start("http://127.0.0.1:0");
            Environment.SetEnvironmentVariable(Post.AllSys.AllSysInterceptor.BaseUrlVariable, gateway);
            using var host = new TestHost();
            Seed(host);
            SeedUPVC(host, "فوكسي");
            // Besides the vision settings, configuration type 5 here carries ConfirmMessageBy and
            // AllSysApiKey, which sending the PDF needs.
            host.Db.ClientConfigurations.Add(new ClientConfiguration { ClientId = 1, ClientConfigurationTypeId = 5,
                Json = "{\"ConfirmMessageBy\":1,\"AllSysApiKey\":\"k\",\"VisionApiKey\":\"key\",\"VisionApiUrl\":\"" + vision.Urls.First() + "\"}" });
            host.Db.SaveChanges();
            var service = host.Service<UPVCAssayService>(Users(host), new EldalioAssayReportHelper(host.Db));
            // The first item's color text is spelled differently from color 1's seeded name but
            // still resolves to it. The second item's unit name matches no seeded unit, so it
            // becomes the single warning.
            var form = "{\"customerName\":\"Ahmed Ali\",\"items\":[{\"width\":100,\"height\":120,\"amount\":1,\"unit\":\"شباك مفصلي\",\"color\":\"ابيض\",\"glassType\":\"سنجل\",\"hasSilk\":true},{\"width\":90,\"height\":90,\"amount\":1,\"unit\":\"باب جرار\"}]}";

            var parsed = await service.ParseFormImage(new MemoryStream(Encoding.UTF8.GetBytes(form)), "form.jpg", "image/jpeg", 1, "u1");
            var item = Assert.Single(parsed.Items);
            Assert.Equal((8, 1, 1, 1), (item.UPVCUnitId.Value, item.UPVCUnitColorId.Value, item.UPVCGlassTypeId.Value, item.SilkTypeId.Value));
            Assert.Contains("باب جرار", Assert.Single(parsed.Warnings));

            // The parsed items are inserted unchanged, which shows that parsing returns ready-made
            // item view models.
            var assay = await service.Insert(new UPVCAssayViewModel { CustomerId = 1, ClientBranchId = 1, UPVCPriceListId = 1, UPVCAssayItem = parsed.Items }, 1, "u1");
            Assert.True(await service.SendPDFClient(assay.UPVCAssayId.Value, "https", "example.test", 1, "u1"));
            // The message is sent to customer 1's mobile in the 20-prefixed form and includes the
            // customer's name.
            Assert.Contains(PostGateways.PostGatewayServer.Messages, m => m.Mobile == "201000000000" && m.Message.Contains("Ahmed Ali"));
        }
    }
}
