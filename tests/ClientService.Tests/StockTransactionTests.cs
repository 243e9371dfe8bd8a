/*
 * Exercises stock incomings, outcomings, transfers, order requests and document classifications on
 * a TestHost whose relational database holds the documents and whose Mongo collections hold a log
 * entry per item and quantity statistics per stock. Each stock document service is built with a
 * log helper and a statistics helper, so the tests check both stores after inserts, edits, deletes
 * and log rebuilds. Quantities are traced in pieces through one product whose box holds 12 pieces,
 * while log entries keep each count in the document's own unit. Two failing dependencies, a
 * database interceptor that fails saves of edited items and a log that always throws, show what
 * each service returns and keeps when a later step fails.
 */
using ClientModel.StockTransactionSection;
using ClientService.ProductSection.Helper;
using ClientService.StockTransactionSection;
using ClientService.StockTransactionSection.Helper;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Model.ClientSection;
using Model.ProductSection;
using Model.StockTransactionSection.Invoice;
using Mongo.Precalculated.StockTransaction;
using MongoDB.Driver;

namespace ClientService.Tests
{
    public class StockTransactionTests
    {
        /// <summary>
        /// Giving every item in a test the same expiry keeps one statistics entry per stock, which
        /// is what Quantities relies on.
        /// </summary>
        static readonly DateTime Expiry = new(2027, 3, 1);

        // Product 1 "Milk": a box (unit 1) holds 12 pieces (unit 2); stock 2 is one the user doesn't hold.
        static TestHost Seed()
        {
            var host = new TestHost();
            host.Db.ClientStocks.Add(new ClientStock { ClientStockId = 2, ClientId = 1, ClientBranchId = 1, Code = 2, Name = "Store" });
            host.Db.Units.AddRange(new Unit { UnitId = 1, ClientId = 1, Code = 1, Name = "Box" }, new Unit { UnitId = 2, ClientId = 1, Code = 2, Name = "Piece" });
            // The box's ConversionFactor of 12 is what turns a count of boxes into pieces, while
            // the piece, last in order, carries 0.
            host.Db.Products.Add(new Product
            {
                ProductId = 1, ClientId = 1, Code = 1, Name = "Milk",
                ProductUnit = [new ProductUnit { ProductUnitId = 1, ClientId = 1, Code = 1, UnitId = 1, Order = 1, ConversionFactor = 12 },
                               new ProductUnit { ProductUnitId = 2, ClientId = 1, Code = 2, UnitId = 2, Order = 2, ConversionFactor = 0 }]
            });
            host.Db.SaveChanges();
            // Clearing the tracker detaches the seeded entities, so later reads and saves don't
            // reuse these tracked instances.
            host.Db.ChangeTracker.Clear();
            return host;
        }

        static IStockTransactionLogHelper Log(TestHost host) => host.Service<StockTransactionLogHelper>();
        /// <summary>
        /// The statistics helper needs a product helper, and Document&lt;T&gt; hands both a fresh
        /// log helper and a fresh statistics helper to a document service's constructor.
        /// </summary>
        static IStockTransactionStatisticsHelper Statistics(TestHost host) => host.Service<StockTransactionStatisticsHelper>(host.Service<ProductHelper>());
        static T Document<T>(TestHost host) => host.Service<T>(Log(host), Statistics(host));

        /// <summary>
        /// Data is loosely typed, so rows are enumerated as objects and read by reflection in Get;
        /// a missing property name throws on the null-forgiving lookup.
        /// </summary>
        static List<object> Rows(SearchResponseViewModel response) => ((System.Collections.IEnumerable)response.Data!).Cast<object>().ToList();
        static object? Get(object row, string name) => row.GetType().GetProperty(name)!.GetValue(row);

        // Quantity in pieces per stock, as the statistics hold it.
        static Dictionary<int, double> Quantities(TestHost host) =>
            host.MongoDocuments<StockTransactionStatistics>("StockTransactionStatistics").ToDictionary(s => s.ClientStockId, s => s.Quantity);

        /// <summary>
        /// Each tuple gives a unit and a count for product 1; with no tuples the item list is
        /// empty.
        /// </summary>
        static StockIncomingViewModel Incoming(int stock, params (int unit, float count)[] items) => new()
        {
            ClientStockId = stock, IncomingDate = new DateTime(2026, 5, 1), Notes = "first load",
            StockIncomingItem = items.Select(i => new StockIncomingItemViewModel { ProductId = 1, ProductUnitId = i.unit, Count = i.count, ExpirationDate = Expiry }).ToList()
        };

        [Fact]
        public async Task StockIncoming_CrudSearchAndRebuildLog()
        {
            using var host = Seed();
            var service = Document<StockIncomingService>(host);

            // Two boxes: the document keeps the count 2, the statistics hold 2 × 12 = 24 pieces,
            // and the log entry keeps 2 in the box unit.
            var incoming = await service.Insert(Incoming(1, (1, 2)), 1, "u1");
            Assert.Equal((1, 1, 2f), (incoming.Code, incoming.StockIncomingItem.Count, incoming.StockIncomingItem[0].Count));
            Assert.Equal(24, Quantities(host)[1]);
            var log = Assert.Single(host.MongoDocuments<StockTransactionLog>("StockTransactionLog"));
            Assert.Equal((StockTransactionLogTypeEnum.StockIncoming, incoming.StockIncomingId, "Milk", "Box", "Stock", 2d), (log.Type, (int?)log.Id, log.ProductName, log.UnitName, log.StockName, log.Quantity));

            // Notes match by part ("first" finds "first load"), and the row carries the stock's
            // name.
            var found = await service.Search(new StockIncomingSearchModel { Notes = "first", IncomingDateFrom = new DateTime(2026, 5, 1), Take = 10 }, 1, "u1");
            Assert.Equal((1, "Stock"), (found.Total, Get(Rows(found)[0], "StockName")));

            incoming.StockIncomingItem[0].Count = 3;
            incoming.StockIncomingItem.Add(new StockIncomingItemViewModel { ProductId = 1, ProductUnitId = 2, Count = 5, ExpirationDate = Expiry });
            // The edit gives 3 boxes + 5 pieces = 36 + 5 = 41, replacing the earlier 24 instead of
            // adding to it, and the log holds one entry per item.
            var edited = await service.Edit(incoming, 1, "u1");
            Assert.Equal([3f, 5f], edited.StockIncomingItem.Select(i => i.Count));
            Assert.Equal(41, Quantities(host)[1]);
            Assert.Equal(2, host.MongoDocuments<StockTransactionLog>("StockTransactionLog").Count);

            // Wiping the log collection and rebuilding shows the log can be regenerated from the
            // stored documents, with each count in its item's unit.
            await host.Mongo.GetDatabase("test").GetCollection<StockTransactionLog>("StockTransactionLog").DeleteManyAsync(FilterDefinition<StockTransactionLog>.Empty);
            await service.RebuildLog(1, "u1");
            Assert.Equal([3d, 5d], host.MongoDocuments<StockTransactionLog>("StockTransactionLog").Select(l => l.Quantity).Order());

            // Deleting takes the quantity back to 0 but leaves the statistics entry in place,
            // while the document's log entries are removed.
            Assert.True(await service.Delete(incoming.StockIncomingId!.Value, 1, "u1"));
            Assert.Equal(0, Quantities(host)[1]);
            Assert.Empty(host.MongoDocuments<StockTransactionLog>("StockTransactionLog"));
            Assert.Null(await service.GetById(incoming.StockIncomingId.Value, 1, "u1"));
        }

        [Fact]
        public async Task StockDocuments_RefuseOtherStocks_EmptyItems_AndUnknownIds()
        {
            using var host = Seed();
            var incoming = Document<StockIncomingService>(host);
            var outcoming = Document<StockOutcomingService>(host);
            var transfer = Document<StockTransferService>(host);

            // The user doesn't hold stock 2, so each document type refuses it by returning null
            // and saving nothing.
            Assert.Null(await incoming.Insert(Incoming(2, (1, 1)), 1, "u1"));
            Assert.Null(await outcoming.Insert(new StockOutcomingViewModel { ClientStockId = 2, StockOutcomingItem = [new() { ProductId = 1, ProductUnitId = 1, Count = 1 }] }, 1, "u1"));
            Assert.Null(await transfer.Insert(new StockTransferViewModel { FromClientStockId = 2, ToClientStockId = 1, StockTransferItem = [new() { ProductId = 1, ProductUnitId = 1, Count = 1 }] }, 1, "u1"));
            Assert.Empty(host.Db.StockIncomings);
            // Searching a stock the user doesn't hold returns null rather than an empty page.
            Assert.Null(await incoming.Search(new StockIncomingSearchModel { ClientStockList = [2], Take = 10 }, 1, "u1"));

            // A document without items is refused the same way.
            Assert.Null(await incoming.Insert(Incoming(1), 1, "u1"));
            Assert.Null(await outcoming.Insert(new StockOutcomingViewModel { ClientStockId = 1 }, 1, "u1"));
            Assert.Null(await transfer.Insert(new StockTransferViewModel { FromClientStockId = 1, ToClientStockId = 2 }, 1, "u1"));

            var item = new StockIncomingItemViewModel { ProductId = 1, ProductUnitId = 1, Count = 1 };
            // Editing an unknown id throws with a message naming the document type, whereas
            // deleting one returns false.
            Assert.Equal("StockIncoming Not Found", (await Assert.ThrowsAsync<Exception>(() => incoming.Edit(new StockIncomingViewModel { StockIncomingId = 99, Code = 1, ClientStockId = 1, StockIncomingItem = [item] }, 1, "u1"))).Message);
            Assert.Equal("StockOutcoming Not Found", (await Assert.ThrowsAsync<Exception>(() => outcoming.Edit(new StockOutcomingViewModel { StockOutcomingId = 99, Code = 1, ClientStockId = 1, StockOutcomingItem = [new() { ProductId = 1, ProductUnitId = 1, Count = 1 }] }, 1, "u1"))).Message);
            Assert.Equal("Stock Transfer Not Found", (await Assert.ThrowsAsync<Exception>(() => transfer.Edit(new StockTransferViewModel { StockTransferId = 99, Code = 1, FromClientStockId = 1, StockTransferItem = [new() { ProductId = 1, ProductUnitId = 1, Count = 1 }] }, 1, "u1"))).Message);
            Assert.False(await incoming.Delete(99, 1, "u1"));
            // Listing every incoming throws for this service.
            await Assert.ThrowsAsync<Exception>(() => incoming.GetAll(1, "u1"));
        }

        [Fact]
        public async Task StockOutcoming_CrudSearchAndRebuildLog()
        {
            using var host = Seed();
            var service = Document<StockOutcomingService>(host);

            // The statistics go below zero: 4 pieces taken out of a stock with nothing in it give
            // -4.
            var outcoming = await service.Insert(new StockOutcomingViewModel { ClientStockId = 1, OutcomingDate = new DateTime(2026, 5, 2), Notes = "damaged", StockOutcomingItem = [new() { ProductId = 1, ProductUnitId = 2, Count = 4, ExpirationDate = Expiry }] }, 1, "u1");
            Assert.Equal(-4, Quantities(host)[1]);
            Assert.Equal(StockTransactionLogTypeEnum.StockOutcoming, Assert.Single(host.MongoDocuments<StockTransactionLog>("StockTransactionLog")).Type);

            var found = await service.Search(new StockOutcomingSearchModel { Notes = "dam", OutcomingDateTo = new DateTime(2026, 5, 2), Take = 10 }, 1, "u1");
            Assert.Equal((1, outcoming.StockOutcomingId), (found.Total, (int?)Get(Rows(found)[0], "StockOutcomingId")));

            outcoming.StockOutcomingItem[0].Count = 6;
            // Editing to 6 pieces replaces the -4 with -6.
            Assert.Equal(6f, (await service.Edit(outcoming, 1, "u1")).StockOutcomingItem[0].Count);
            Assert.Equal(-6, Quantities(host)[1]);

            await host.Mongo.GetDatabase("test").GetCollection<StockTransactionLog>("StockTransactionLog").DeleteManyAsync(FilterDefinition<StockTransactionLog>.Empty);
            // The rebuild recreates the single outcoming entry with the edited count.
            await service.RebuildLog(1, "u1");
            Assert.Equal(6d, Assert.Single(host.MongoDocuments<StockTransactionLog>("StockTransactionLog")).Quantity);

            Assert.True(await service.Delete(outcoming.StockOutcomingId!.Value, 1, "u1"));
            Assert.Equal(0, Quantities(host)[1]);
        }

        [Fact]
        public async Task StockTransfer_CrudSearchAndRebuildLog()
        {
            using var host = Seed();
            var service = Document<StockTransferService>(host);

            // One box moves 12 pieces, giving -12 on the source and +12 on the target, logged as a
            // from entry followed by a to entry.
            var transfer = await service.Insert(new StockTransferViewModel { FromClientStockId = 1, ToClientStockId = 2, TransferDate = new DateTime(2026, 5, 3), StockTransferItem = [new() { ProductId = 1, ProductUnitId = 1, Count = 1, ExpirationDate = Expiry }] }, 1, "u1");
            Assert.Equal(new Dictionary<int, double> { [1] = -12, [2] = 12 }, Quantities(host));
            Assert.Equal([StockTransactionLogTypeEnum.StockTransferFrom, StockTransactionLogTypeEnum.StockTransferTo], host.MongoDocuments<StockTransactionLog>("StockTransactionLog").Select(l => l.Type));

            // Filtering on target stock 2 works although the user doesn't hold it, and on insert
            // only a source of stock 2 is refused.
            var found = await service.Search(new StockTransferSearchModel { ToClientStockList = [2], Take = 10 }, 1, "u1");
            Assert.Equal((1, "Stock", "Store"), (found.Total, Get(Rows(found)[0], "FromStockName"), Get(Rows(found)[0], "ToStockName")));

            transfer.StockTransferItem[0].ProductUnitId = 2;
            transfer.StockTransferItem[0].Count = 5;
            // Switching the item to 5 pieces replaces both sides with -5 and +5, and both log
            // entries take the new unit and count.
            await service.Edit(transfer, 1, "u1");
            Assert.Equal(new Dictionary<int, double> { [1] = -5, [2] = 5 }, Quantities(host));
            Assert.All(host.MongoDocuments<StockTransactionLog>("StockTransactionLog"), l => Assert.Equal(("Piece", 5d), (l.UnitName, l.Quantity)));

            await host.Mongo.GetDatabase("test").GetCollection<StockTransactionLog>("StockTransactionLog").DeleteManyAsync(FilterDefinition<StockTransactionLog>.Empty);
            await service.RebuildLog(1, "u1");
            Assert.Equal(2, host.MongoDocuments<StockTransactionLog>("StockTransactionLog").Count);

            // Deleting zeroes both stocks' statistics and removes both log entries.
            Assert.True(await service.Delete(transfer.StockTransferId!.Value, 1, "u1"));
            Assert.Equal(new Dictionary<int, double> { [1] = 0, [2] = 0 }, Quantities(host));
            Assert.Empty(host.MongoDocuments<StockTransactionLog>("StockTransactionLog"));
        }

        [Fact]
        public async Task StockDocumentEdits_RefusedOrFailingToSave_LeaveTheStatisticsAsTheyWere()
        {
            using var host = Seed();
            // The documents' edits run on a database that refuses to save edited items.
            using var db = new Model.SqlContext(new DbContextOptionsBuilder<Model.SqlContext>().UseSqlite(host.Connection).AddInterceptors(new FailingItemSave()).Options);
            // On passes constructor arguments by position (context, mapper, Mongo settings, Mongo
            // client, then any helpers), so a wrong order or count fails at runtime when Activator
            // finds no matching constructor.
            T On<T>(params object[] helpers) => (T)Activator.CreateInstance(typeof(T), [db, host.Mapper, host.MongoSettings, host.Mongo, .. helpers])!;
            // The statistics helper uses the failing context too, so it reads through the same
            // database the edits write to.
            var statistics = On<StockTransactionStatisticsHelper>(On<ProductHelper>());

            // The documents are inserted through the normal host, so each one starts with saved
            // items: 2 boxes in, then 4 pieces out, then 1 box moved.
            var i = await Document<StockIncomingService>(host).Insert(Incoming(1, (1, 2)), 1, "u1");
            var incoming = On<StockIncomingService>(Log(host), statistics);
            i.ClientStockId = 2;
            // Moving the document to stock 2 is refused before anything is saved.
            Assert.Null(await incoming.Edit(i, 1, "u1"));
            (i.ClientStockId, i.StockIncomingItem[0].Count) = (1, 5);
            // Back on stock 1 with 5 boxes, saving the modified item throws, and the edit returns
            // null.
            Assert.Null(await incoming.Edit(i, 1, "u1"));
            // Clearing the tracker drops the entities left tracked by the failed save, so the next
            // service doesn't save them along with its own.
            db.ChangeTracker.Clear();

            var o = await Document<StockOutcomingService>(host).Insert(new StockOutcomingViewModel { ClientStockId = 1, StockOutcomingItem = [new() { ProductId = 1, ProductUnitId = 2, Count = 4, ExpirationDate = Expiry }] }, 1, "u1");
            var outcoming = On<StockOutcomingService>(Log(host), statistics);
            o.ClientStockId = 2;
            Assert.Null(await outcoming.Edit(o, 1, "u1"));
            (o.ClientStockId, o.StockOutcomingItem[0].Count) = (1, 5);
            Assert.Null(await outcoming.Edit(o, 1, "u1"));
            db.ChangeTracker.Clear();

            var t = await Document<StockTransferService>(host).Insert(new StockTransferViewModel { FromClientStockId = 1, ToClientStockId = 2, StockTransferItem = [new() { ProductId = 1, ProductUnitId = 1, Count = 1, ExpirationDate = Expiry }] }, 1, "u1");
            var transfer = On<StockTransferService>(Log(host), statistics);
            t.FromClientStockId = 2;
            Assert.Null(await transfer.Edit(t, 1, "u1"));
            (t.FromClientStockId, t.StockTransferItem[0].Count) = (1, 5);
            Assert.Null(await transfer.Edit(t, 1, "u1"));
            // Only the inserts stand: stock 1 is 24 - 4 - 12 = 8 and stock 2 is 12, so neither the
            // refused edits nor the failed ones changed the statistics.
            Assert.Equal(new Dictionary<int, double> { [1] = 24 - 4 - 12, [2] = 12 }, Quantities(host));
        }

        [Fact]
        public async Task StockDocuments_WhenTheLogFailsAfterSaving_ReportTheFailureAndKeepWhatWasSaved()
        {
            using var host = Seed();
            // The stock each stock holds, as the statistics say; a failed edit leaves it as it was.
            List<(int, int, DateTime?, double)> Held() => host.MongoDocuments<StockTransactionStatistics>("StockTransactionStatistics").Where(q => q.Quantity != 0)
                .Select(q => (q.ClientStockId, q.ProductId, q.ExpirationDate, q.Quantity)).Order().ToList();
            var incoming = host.Service<StockIncomingService>(new ThrowingLog(), Statistics(host));
            // The insert reports null because the log throws, yet the document is saved, since the
            // Single lookup below finds it.
            Assert.Null(await incoming.Insert(Incoming(1, (1, 2)), 1, "u1"));
            var i = await incoming.GetById(host.Db.StockIncomings.Single().StockIncomingId, 1, "u1");
            i.StockIncomingItem[0].Count = 3;
            var before = Held();
            // The edit reports null and the statistics stay as they were, but the new count of 3
            // is saved to the document.
            Assert.Null(await incoming.Edit(i, 1, "u1"));
            Assert.Equal(before, Held());
            Assert.Equal(3f, (await incoming.GetById(i.StockIncomingId!.Value, 1, "u1")).StockIncomingItem[0].Count);
            // Delete reports false yet removes the document.
            Assert.False(await incoming.Delete(i.StockIncomingId.Value, 1, "u1"));
            Assert.Empty(host.Db.StockIncomings);

            // The outcoming and the transfer follow the same pattern, with edited counts 6 and 2.
            var outcoming = host.Service<StockOutcomingService>(new ThrowingLog(), Statistics(host));
            Assert.Null(await outcoming.Insert(new StockOutcomingViewModel { ClientStockId = 1, StockOutcomingItem = [new() { ProductId = 1, ProductUnitId = 2, Count = 4 }] }, 1, "u1"));
            var o = await outcoming.GetById(host.Db.StockOutcomings.Single().StockOutcomingId, 1, "u1");
            o!.StockOutcomingItem[0].Count = 6;
            before = Held();
            Assert.Null(await outcoming.Edit(o, 1, "u1"));
            Assert.Equal(before, Held());
            Assert.Equal(6f, (await outcoming.GetById(o.StockOutcomingId!.Value, 1, "u1"))!.StockOutcomingItem[0].Count);
            Assert.False(await outcoming.Delete(o.StockOutcomingId.Value, 1, "u1"));
            Assert.Empty(host.Db.StockOutcomings);

            var transfer = host.Service<StockTransferService>(new ThrowingLog(), Statistics(host));
            Assert.Null(await transfer.Insert(new StockTransferViewModel { FromClientStockId = 1, ToClientStockId = 2, StockTransferItem = [new() { ProductId = 1, ProductUnitId = 1, Count = 1 }] }, 1, "u1"));
            var t = await transfer.GetById(host.Db.StockTransfers.Single().StockTransferId, 1, "u1");
            t.StockTransferItem[0].Count = 2;
            before = Held();
            Assert.Null(await transfer.Edit(t, 1, "u1"));
            Assert.Equal(before, Held());
            Assert.Equal(2f, (await transfer.GetById(t.StockTransferId!.Value, 1, "u1")).StockTransferItem[0].Count);
            Assert.False(await transfer.Delete(t.StockTransferId.Value, 1, "u1"));
            Assert.Empty(host.Db.StockTransfers);
        }

        [Fact]
        public async Task OrderRequest_CrudSearch_LocksItsProducts()
        {
            using var host = Seed();
            var service = host.Service<OrderRequestService>();

            var order = await service.Insert(new OrderRequestViewModel { ReleaseDate = new DateTime(2026, 6, 1), Notes = "urgent", OrderRequestItem = [new() { ProductId = 1, ProductUnitId = 1, Count = 3 }] }, 1, "u1");
            Assert.Equal((1, 3f), (order.Code, Assert.Single(order.OrderRequestItem).Count));
            // Inserting an order request locks the product it names.
            Assert.True(host.Db.Products.Single().IsLock);

            var found = await service.Search(new OrderRequestSearchModel { Notes = "urg", ReleaseDateFrom = new DateTime(2026, 6, 1), Take = 10 }, 1, "u1");
            Assert.Equal(("urgent", 1), (((List<OrderRequestViewModel>)found.Data!).Single().Notes, found.Total));

            // The edit updates the existing item to 4, deletes nothing through the empty delete
            // list and adds an item in pieces, giving counts 4 and 1.
            order.OrderRequestItem[0].Count = 4;
            order.OrderRequestItem_Delete = [];
            order.OrderRequestItem.Add(new() { ProductId = 1, ProductUnitId = 2, Count = 1 });
            Assert.Equal([4f, 1f], (await service.Edit(order, 1, "u1")).OrderRequestItem.Select(i => i.Count));
            // An unknown id returns null here, whereas the stock documents throw.
            Assert.Null(await service.Edit(new OrderRequestViewModel { OrderRequestId = 99, Code = 1 }, 1, "u1"));

            Assert.True(await service.Delete(order.OrderRequestId!.Value, 1, "u1"));
            // A second delete of the same id returns false, and the items were removed by the
            // first.
            Assert.False(await service.Delete(order.OrderRequestId.Value, 1, "u1"));
            Assert.Empty(host.Db.OrderRequestItems);
        }

        [Fact]
        public async Task StockLogAndStatistics_SearchAndRecalculateGiveTheDocumentsFigures()
        {
            using var host = Seed();
            // Stock 1 gets 2 boxes + 3 pieces = 27, then loses 7 pieces and the 12 moved to stock
            // 2: 27 - 7 - 12 = 8.
            await Document<StockIncomingService>(host).Insert(Incoming(1, (1, 2), (2, 3)), 1, "u1");
            await Document<StockOutcomingService>(host).Insert(new StockOutcomingViewModel { ClientStockId = 1, OutcomingDate = new DateTime(2026, 5, 2), StockOutcomingItem = [new() { ProductId = 1, ProductUnitId = 2, Count = 7, ExpirationDate = Expiry }] }, 1, "u1");
            await Document<StockTransferService>(host).Insert(new StockTransferViewModel { FromClientStockId = 1, ToClientStockId = 2, TransferDate = new DateTime(2026, 5, 3), StockTransferItem = [new() { ProductId = 1, ProductUnitId = 1, Count = 1, ExpirationDate = Expiry }] }, 1, "u1");
            var expected = new Dictionary<int, double> { [1] = 24 + 3 - 7 - 12, [2] = 12 };
            Assert.Equal(expected, Quantities(host));

            var statistics = Statistics(host);
            var stock1 = await statistics.Search(new StockTransactionReportSearchModel { ClientStockList = [1], ProductName = "mil" }, 1, "u1");
            var row = Rows(stock1).Single();
            // The Mongo driver returns dates in UTC, so the expiry is turned back to local time
            // and cut to its date before comparing.
            Assert.Equal((8d, Expiry), (Get(row, "Quantity"), ((DateTime?)Get(row, "ExpirationDate"))!.Value.ToLocalTime().Date));
            // The 8 pieces are split by unit: fewer than the 12 a box holds gives 0 boxes and 8
            // pieces.
            Assert.Equal([("Box", 0m), ("Piece", 8m)], ((ICollection<StockTransactionStatisticsUnit>)Get(row, "Units")!).Select(u => (u.UnitName, u.Count)));

            // Recalculating from the documents gives the same figures the running updates left.
            Assert.True(await statistics.Recalculate(1, "u1"));
            Assert.Equal(expected, Quantities(host));
            // A purchase of 2 boxes into stock 2 with 1 box returned adds 24 - 12, so stock 2 goes
            // from 12 to 24 after recalculating; the returned item gets its product and unit only
            // through the purchase item.
            var purchased = new PurchaseInvoiceItem { ClientId = 1, Code = 1, ProductId = 1, ProductUnitId = 1, Count = 2, ExpirationDate = Expiry };
            var invoice = new PurchaseInvoice { ClientId = 1, Code = 1, ClientStockId = 2, Supplier = new() { ClientId = 1, Code = 1, Name = "Nile" }, PurchaseInvoiceItem = [purchased] };
            host.Db.ReturnedPurchaseInvoices.Add(new ReturnedPurchaseInvoice { ClientId = 1, Code = 1, PurchaseInvoice = invoice, ReturnedPurchaseInvoiceItem = [new() { ClientId = 1, Code = 1, Count = 1, PurchaseInvoiceItem = purchased }] });
            host.Db.SaveChanges();
            Assert.True(await statistics.Recalculate(1, "u1"));
            Assert.Equal(24, Quantities(host)[2]);

            var log = Log(host);
            // The type and product filters find the outcoming and the transfer's to entry.
            var transfers = await log.Search(new StockTransactionReportSearchModel { LogTypeList = [StockTransactionLogTypeEnum.StockTransferTo, StockTransactionLogTypeEnum.StockOutcoming], ProductId = 1 }, 1, "u1");
            Assert.Equal(2, transfers.Total);
            // Client 2 sees none of client 1's entries.
            Assert.Equal(0, (await log.Search(new StockTransactionReportSearchModel { ProductId = 1 }, 2, "u1")).Total);
            // On stock 1 the date range takes in the outcoming and the transfer's from entry but
            // not the earlier incoming; with one record per page, the page holds the transfer, the
            // later of the two.
            var dated = await log.Search(new StockTransactionReportSearchModel { ClientStockList = [1], DateFrom = new DateTime(2026, 5, 2), DateTo = new DateTime(2026, 5, 3), RecordPerPage = 1 }, 1, "u1");
            Assert.Equal((2, "StockTransferFrom"), (dated.Total, Get(Rows(dated).Single(), "Type")));
        }

        [Fact]
        public async Task StockDocumentClassification_Crud()
        {
            using var host = Seed();
            var service = host.Service<StockDocumentClassificationService>();
            var classification = await service.Insert(new StockDocumentClassificationViewModel { Name = "Gift" }, 1, "u1");
            // The incoming links the new classification by id, and the search row shows the
            // classification's name.
            await Document<StockIncomingService>(host).Insert(new StockIncomingViewModel { ClientStockId = 1, StockDocumentClassificationId = classification.StockDocumentClassificationId, StockIncomingItem = [new() { ProductId = 1, ProductUnitId = 1, Count = 1 }] }, 1, "u1");
            var found = await Document<StockIncomingService>(host).Search(new StockIncomingSearchModel { StockDocumentClassificationList = [classification.StockDocumentClassificationId!.Value], Take = 10 }, 1, "u1");
            Assert.Equal("Gift", Get(Rows(found).Single(), "StockDocumentClassification"));
            Assert.Equal(["Gift"], (await service.GetAll(1, "u1")).Select(c => c.Name));
        }

        // A database that fails the save holding edited document items.
        private class FailingItemSave : SaveChangesInterceptor
        {
            /// <summary>
            /// Only saves holding a modified stock item throw, while added or deleted items and any
            /// other save pass through unchanged.
            /// </summary>
            public override ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default) =>
                eventData.Context!.ChangeTracker.Entries<Core.Interface.IStockItemInterface>().Any(e => e.State == EntityState.Modified) ? throw new Exception("database unavailable") : ValueTask.FromResult(result);
        }

        // A stock log store that is down: every call throws.
        private class ThrowingLog : IStockTransactionLogHelper
        {
            public Task<SearchResponseViewModel> Search(StockTransactionReportSearchModel model, int clientId, string clientUserId) => throw new Exception("log store down");
            public Task Insert<T>(string type, int id, int clientStockId, DateTime date, ICollection<T> list, int clientId, string clientUserId) where T : class, Core.Interface.IStockItemInterface => throw new Exception("log store down");
            public Task Update<T>(string type, int id, int clientStockId, DateTime date, ICollection<T> list, int clientId, string clientUserId) where T : class, Core.Interface.IStockItemInterface => throw new Exception("log store down");
            public Task Delete(string type, int id, int clientId, string clientUserId) => throw new Exception("log store down");
        }
    }
}
