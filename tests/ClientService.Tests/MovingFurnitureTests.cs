/*
 * Tests the moving-furniture order service, its price list, its lookups and the outgoing customer
 * and worker messages against a seeded TestHost. A static constructor starts a local gateway
 * server and points both message interceptors at it, so sent messages can be inspected through
 * PostGatewayServer.Messages. Seed adds customers, a worker, machines, furniture types and costs;
 * Service builds the order service with an HTTP context and, unless told otherwise, grants the
 * test user View and Discount permissions. Order builds a two-item order whose totals are checked
 * across insert, edit, report and permission paths.
 */
using System.Text;
using ClientModel.MovingFurnitureSection;
using ClientModel.MovingFurnitureSection.Lookup;
using ClientModel.ShipmentSection;
using ClientService.ClientUserSection;
using ClientService.MovingFurnitureSection;
using ClientService.MovingFurnitureSection.Helper;
using ClientService.MovingFurnitureSection.Lookup;
using ClientService.ShipmentCostSection;
using Core.Enum.Table;
using Core.Model.ClientSection.ClientConfiguration;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Model.ClientSection;
using Model.ClientUserSection;
using Model.CustomerSection;
using Model.MovingFurnitureSection;
using Model.MovingFurnitureSection.Lookup;
using Model.ShipmentSection;
using Mongo.RequestLog;
using Newtonsoft.Json;
using PostGateways;

namespace ClientService.Tests
{
    public class MovingFurnitureTests
    {
        /// <summary>
        /// This runs once before any test in the class, so every test shares the same gateway
        /// server and the same environment settings.
        /// </summary>
        static MovingFurnitureTests()
        {
            var url = PostGatewayServer.Start();
            // Both base-URL variables point to the same local server; the gateway in use is told
            // apart by the Gateway field of each recorded message.
            Environment.SetEnvironmentVariable(Post.AllSys.AllSysInterceptor.BaseUrlVariable, url);
            Environment.SetEnvironmentVariable(Post.SMMControl.SMMControlInterceptor.BaseUrlVariable, url);
        }

        // Customers 1 (mobile 01012345678) and 2 (short mobile), a worker, a machine, two furniture types and the costs.
        static void Seed(TestHost host)
        {
            // The client user with TestHost.UserId must exist for the permission rows and for the
            // orders' CreatedId.
            host.Db.ClientUsers.Add(new ClientUser { Id = TestHost.UserId, ClientId = 1 });
            host.Db.Customers.AddRange(new Customer { CustomerId = 1, ClientId = 1, Code = 1, Name = "Ahmed", Mobile = "01012345678" },
                new Customer { CustomerId = 2, ClientId = 1, Code = 2, Name = "Omar", Mobile = "0101" });
            host.Db.Workers.Add(new Worker { WorkerId = 1, ClientId = 1, Code = 1, Name = "Sayed", Mobile = "01198765432" });
            host.Db.Machines.AddRange(new Machine { MachineId = 1, ClientId = 1, Code = 1, Name = "Crane" }, new Machine { MachineId = 2, ClientId = 1, Code = 2, Name = "Lift" });
            host.Db.FurnitureTypes.AddRange(new FurnitureType { FurnitureTypeId = 1, ClientId = 1, Code = 1, Name = "Sofa" }, new FurnitureType { FurnitureTypeId = 2, ClientId = 1, Code = 2, Name = "Bed" });
            host.Db.AdditionalCosts.Add(new AdditionalCost { AdditionalCostId = 1, ClientId = 1, Code = 1, Name = "Packing", Cost = 30 });
            host.Db.ShipmentCosts.Add(new ShipmentCost { ShipmentCostId = 1, ClientId = 1, Code = 1, Name = "Truck", Cost = 70 });
            host.Db.SaveChanges();
            host.Db.ChangeTracker.Clear();
        }

        /// <summary>
        /// Stores a Post configuration for client 1 as JSON. ConfirmMessageBy selects the gateway,
        /// and the message templates use numbered placeholders that the service fills in.
        /// </summary>
        static void PostSettings(TestHost host, PostTypeEnum by)
        {
            host.Db.ClientConfigurations.Add(new ClientConfiguration
            {
                ClientId = 1, ClientConfigurationTypeId = (int)ClientConfigurationTypeEnum.Post,
                Json = JsonConvert.SerializeObject(new PostConfig
                {
                    ConfirmMessageBy = by, AllSysApiKey = "key", SMMControlInstanceId = "inst", SMMControlAccessToken = "token",
                    MovingFurnitureClientMessage = "Dear {1}, order of {2}", MovingFurnitureWorkerMessage = "Hi {1}, customer {5} {6}",
                    MovingFurnitureFeedBackClientMessage = "Thanks {1}"
                })
            });
            host.Db.SaveChanges();
        }

        static MovingFurnitureService Service(TestHost host, bool allowed = true)
        {
            // The request scheme and host give the service a base address; the worker message test
            // expects file links built from them.
            var http = new HttpContextAccessor { HttpContext = new DefaultHttpContext() };
            http.HttpContext.Request.Scheme = "https";
            http.HttpContext.Request.Host = new HostString("erp.test");
            // The View and Discount permissions decide what the service keeps and returns; passing
            // false leaves the user with neither.
            if (allowed)
            {
                host.Db.ClientUserPermissions.AddRange(new ClientUserPermission { ClientUserId = TestHost.UserId, PartTypeId = PartTypeEnum.MovingFurniture, PermissionTypeId = PermissionTypeEnum.View },
                    new ClientUserPermission { ClientUserId = TestHost.UserId, PartTypeId = PartTypeEnum.MovingFurniture, PermissionTypeId = PermissionTypeEnum.Discount });
                host.Db.SaveChanges();
            }
            return host.Service<MovingFurnitureService>(host.Service<ClientUserService>(), host.Service<MovingFurnitureEditHelper>(), http);
        }

        /// <summary>
        /// Item one moves 2 sofas up at 100 less 10 each, giving (100 − 10) × 2 = 180. Item two
        /// moves 1 bed down at 50 less 20 percent, giving 40. The item total is therefore 220.
        /// Machine 9 does not exist.
        /// </summary>
        static MovingFurnitureViewModel Order(int customerId = 1) => new()
        {
            CustomerId = customerId, ClientBranchId = 1, RequestDate = new DateTime(2026, 5, 1), ExecuteDate = new DateTime(2026, 5, 3), StartTime = "09:30",
            Discount = 20, Notes = "third floor", WorkerList = [1], MachineList = [1, 9], AdditionalCostList = [1],
            MovingFurnitureItem =
            [
                new() { MovingType = MovingTypeEnum.Up, Floor = 0, FloorTo = 3, FurnitureTypeId = 1, Count = 2, ItemPrice = 100, ItemDiscount = 10 },
                new() { MovingType = MovingTypeEnum.Down, Floor = 2, FloorTo = 0, FurnitureTypeId = 2, Count = 1, ItemPrice = 50, ItemDiscountPercentage = 20, IsPercentage = true }
            ]
        };

        /// <summary>
        /// Runs one order through every service operation with both permissions granted.
        /// </summary>
        [Fact]
        public async Task Orders_InsertGetSearchEditLightEditDelete()
        {
            using var host = new TestHost();
            Seed(host);
            var service = Service(host);

            var inserted = await service.Insert(Order(), 1, "u1");
            // Total 220 is the sum of the two item lines; AdditionalPrice 30 comes from additional
            // cost 1 and the order discount of 20 is kept.
            Assert.Equal((1, 220f, 30f, 20f), (inserted.Code, inserted.Total, inserted.AdditionalPrice, inserted.Discount));
            int id = inserted.MovingFurnitureId.Value;

            var order = await service.GetById(id, 1, "u1");
            Assert.Equal(["Sofa", "Bed"], order.MovingFurnitureItem.Select(s => s.FurnitureTypeName));
            // The worker list and machine list each come back as [1]; machine 9 was dropped
            // because no such machine exists.
            Assert.Equal([1, 1], order.WorkerList.Concat(order.MachineList));

            // The search matches customer 1, the text "Ahm" against the customer name and status
            // 1, which a new order has.
            var found = await service.Search(new MovingFurnitureSearchModel { CustomerId = 1, Text = "Ahm", Status = [1] }, 1, "u1");
            Assert.Equal(1, found.Total);
            // Filtering by another user id returns an empty Data list of orders.
            Assert.Empty((List<MovingFurniture>)(await service.Search(new MovingFurnitureSearchModel { UserId = "u2" }, 1, "u1")).Data);

            order.MovingFurnitureItem[0].Count = 3;
            order.MovingFurnitureItem_Delete = [order.MovingFurnitureItem[1].MovingFurnitureItemId.Value];
            order.MovingFurnitureItem.RemoveAt(1);
            order.MachineList = [2];
            order.ShipmentCostList = [1];
            order.Notes = "changed";
            // After the edit only the sofa line is left, at 3 × 90 = 270. Shipment cost 1 adds a
            // ShipmentPrice of 70, and the machines are replaced by [2].
            var edited = await service.Edit(order, 1, "u1");
            Assert.Equal((270f, 30f, 70f, "changed", 3), (edited.Total, edited.AdditionalPrice, edited.ShipmentPrice, edited.Notes, edited.MovingFurnitureItem.Single().Count));
            Assert.Equal([2, 1], edited.MachineList.Concat(edited.ShipmentCostList));

            edited.WorkerList = [];
            edited.MachineList = [1, 2];
            // LightEdit stores the new worker and machine lists: the workers are cleared and both
            // machines are kept.
            var light = await service.LightEdit(edited, 1, "u1");
            Assert.Equal((0, 2), (light.WorkerList.Count, light.MachineList.Count));

            // GetAll is not supported here and throws.
            await Assert.ThrowsAsync<Exception>(() => service.GetAll(1, "u1"));
            Assert.True(await service.Delete(id, 1, "u1"));
            // A second delete of the same order returns false.
            Assert.False(await service.Delete(id, 1, "u1"));
            Assert.Empty(host.Db.MovingFurnitureItems);
        }

        /// <summary>
        /// Runs the same order without View and Discount permissions and checks the failure paths.
        /// </summary>
        [Fact]
        public async Task Orders_ErrorPaths()
        {
            using var host = new TestHost();
            Seed(host);
            var service = Service(host, allowed: false);

            var error = await Assert.ThrowsAsync<Exception>(() => service.Insert(Order(customerId: 99), 1, "u1"));
            // An unknown customer throws with this exact message before anything is stored.
            Assert.Equal("Customer Not Found", error.Message);

            var inserted = await service.Insert(Order(), 1, "u1");
            // Without the Discount permission both the order discount and the item discounts are
            // dropped: 2 × 100 + 1 × 50 = 250.
            Assert.Equal((0f, 250f), (inserted.Discount, inserted.Total));
            var order = await service.GetById(inserted.MovingFurnitureId.Value, 1, "u1");
            // Without the View permission the order reads back with no items.
            Assert.Empty(order.MovingFurnitureItem);

            order.CustomerId = 2;
            // Changing the customer is refused: Edit returns null and writes the reason to the
            // Mongo error log instead of throwing.
            Assert.Null(await service.Edit(order, 1, "u1"));
            Assert.Contains(host.MongoDocuments<Mongo.ErrorLog.ServiceErrorLog>("ServiceErrorLog"), l => l.Message == "You Can't Edit Customer Id");

            // moved to a branch the user does not hold: saved, but not read back for him
            host.Db.ClientBranches.Add(new ClientBranch { ClientBranchId = 2, ClientId = 1, Code = 2, Name = "North" });
            host.Db.SaveChanges();
            (order.CustomerId, order.ClientBranchId) = (1, 2);
            Assert.Null(await service.Edit(order, 1, "u1"));
            // The row is read without tracking, so the branch value comes from the store and shows
            // that the edit was saved.
            Assert.Equal(2, host.Db.MovingFurnitures.AsNoTracking().Single(s => s.MovingFurnitureId == order.MovingFurnitureId).ClientBranchId);
        }

        /// <summary>
        /// Builds the PDF report for a seeded order with one payment and looks for item and total
        /// lines in the file's text.
        /// </summary>
        [Fact]
        public async Task ExportReport_PdfHoldsItemsAndTotals()
        {
            using var host = new TestHost();
            Seed(host);
            var service = Service(host);
            var order = await service.Insert(Order(), 1, "u1");
            host.Db.MovingFurniturePayments.Add(new MovingFurniturePayment { ClientId = 1, Code = 1, MovingFurnitureId = order.MovingFurnitureId.Value, Paid = 50 });
            host.Db.SaveChanges();

            // TotalPaid 50 is the sum of the payment added above.
            Assert.Equal((50f, 2), ((await service.GetById(1, 0, order.MovingFurnitureId.Value)).TotalPaid, order.MovingFurnitureItem.Count));
            var path = await service.ExportReport(order.MovingFurnitureId.Value, 1, "u1");
            // The file bytes are read as UTF-8 and searched directly, so each label and value pair
            // must appear as plain text in the PDF.
            var pdf = Encoding.UTF8.GetString(File.ReadAllBytes(path));
            Assert.StartsWith("%PDF", pdf);
            // FullTotal 230 is 220 + 30 − 20; RemainingTotalPaid 180 is 230 − 50.
            foreach (var text in new[] { "Name: Sofa", "MovingType: طالع", "Count: 2; ItemPrice: 100; ItemDiscount: 10; Total: 180", "Name: Bed",
                "Total: 220", "AdditionalPrice: 30", "Discount: 20", "FullTotal: 230", "TotalPaid: 50", "RemainingTotalPaid: 180", "CustomerName: Ahmed", "ClientName: Client One", "TotalByWords: فقط مائة وثمانون ريالاً" })
                Assert.Contains(text, pdf);
        }

        /// <summary>
        /// Sends client, worker and feedback messages through the gateway server. It first uses
        /// AllSys, then switches the stored setting to SMMControl.
        /// </summary>
        [Fact]
        public async Task Messages_ThroughTheGateways_AreLogged()
        {
            using var host = new TestHost();
            Seed(host);
            PostSettings(host, PostTypeEnum.AllSys);
            var service = Service(host);
            int id = (await service.Insert(Order(), 1, "u1")).MovingFurnitureId.Value;
            int shortMobile = (await service.Insert(Order(customerId: 2), 1, "u1")).MovingFurnitureId.Value;

            Assert.True(await service.SendPDFClient(id, "https", "erp.test", 1, "u1"));
            // The customer mobile 01012345678 is sent as 201012345678; the client message carries
            // a PDF file name.
            Assert.Contains(PostGatewayServer.Messages, m => m.Gateway == "AllSys" && m.Mobile == "201012345678" && m.Message.StartsWith("Dear Ahmed") && m.File.EndsWith(".pdf"));
            // Customer 2's mobile "0101" is too short, so nothing is sent and the call returns
            // false.
            Assert.False(await service.SendPDFClient(shortMobile, "https", "erp.test", 1, "u1"));

            var config = host.Db.ClientConfigurations.Single();
            // Only the ConfirmMessageBy value in the stored JSON is replaced, so later sends read
            // the new gateway from the configuration.
            config.Json = config.Json.Replace("\"ConfirmMessageBy\":" + (int)PostTypeEnum.AllSys, "\"ConfirmMessageBy\":" + (int)PostTypeEnum.SMMControl);
            host.Db.SaveChanges();
            Assert.True(await service.SendPDFWorker(id, "https", "erp.test", 1, "u1"));
            // In the worker template, {1} is filled with the worker name, {5} with the customer
            // name and {6} with the customer mobile. The file is sent as a link under the
            // request's scheme and host, then client 1.
            Assert.Contains(PostGatewayServer.Messages, m => m.Gateway == "SMMControl" && m.Mobile == "201198765432" && m.Message == "Hi Sayed, customer Ahmed 01012345678" && m.File.StartsWith("https://erp.test/1/"));

            var done = host.Db.MovingFurnitures.ToList(); // Omar's short mobile is skipped, Ahmed is still thanked
            done.ForEach(s => s.Status = 2);
            host.Db.Customers.Add(new Customer { CustomerId = 3, ClientId = 2, Code = 1, Name = "Other", Mobile = "01055555555" });
            // Client 2's order has the same status and execute date as client 1's orders, so
            // leaving out "Thanks Other" shows feedback is sent only for the caller's client.
            host.Db.MovingFurnitures.Add(new MovingFurniture { ClientId = 2, Code = 1, CustomerId = 3, ClientBranchId = 1, Status = 2, RequestDate = done[0].RequestDate, ExecuteDate = done[0].ExecuteDate, CreatedId = TestHost.UserId });
            host.Db.SaveChanges();
            Assert.True(await service.FeedbackMessage(new DateTime(2026, 5, 3), 1, "u1"));
            Assert.Contains(PostGatewayServer.Messages, m => m.Gateway == "SMMControl" && m.Message == "Thanks Ahmed");
            Assert.DoesNotContain(PostGatewayServer.Messages, m => m.Message == "Thanks Other");

            var logs = host.MongoDocuments<HttpClientRequestLog>("HttpClientRequestLog");
            // Exactly three HTTP requests are logged: the AllSys client message, the SMMControl
            // worker message and one SMMControl feedback message. None are logged for the skipped
            // short mobile.
            Assert.Equal(["AllSys", "SMMControl", "SMMControl"], logs.Select(l => l.HttpClientRequestLogType));
            Assert.All(logs, l => Assert.Equal(System.Net.HttpStatusCode.OK, l.StatusCode));
        }

        /// <summary>
        /// Runs a moving-furniture price list through insert, edit, search, search by term and
        /// delete.
        /// </summary>
        [Fact]
        public async Task PriceList_InsertEditSearchDelete()
        {
            using var host = new TestHost();
            Seed(host);
            var service = host.Service<MovingFurniturePriceListService>();

            var list = await service.Insert(new MovingFurniturePriceListViewModel
            {
                Notes = "summer",
                MovingFurniturePriceListItem = [new() { MovingType = MovingTypeEnum.Up, Floor = 0, FloorTo = 3, FurnitureTypeId = 1, ItemPrice = 100 }, new() { MovingType = MovingTypeEnum.Down, Floor = 1, FloorTo = 0, FurnitureTypeId = 2, ItemPrice = 40 }]
            }, 1, "u1");
            // The two items get codes 1 and 2 in insert order, and the notes are stored as given.
            Assert.Equal(["1", "2", "summer"], list.MovingFurniturePriceListItem.Select(s => s.Code.ToString()).Append(list.Notes));

            list.Notes = "winter";
            list.MovingFurniturePriceListItem[0].ItemPrice = 120;
            list.MovingFurniturePriceListItem_Delete = [list.MovingFurniturePriceListItem[1].MovingFurniturePriceListItemId.Value];
            list.MovingFurniturePriceListItem.RemoveAt(1);
            // The added UpDown item has no floors; it follows the kept sofa item, now priced 120.
            list.MovingFurniturePriceListItem.Add(new() { MovingType = MovingTypeEnum.UpDown, FurnitureTypeId = 2, ItemPrice = 60 });
            var edited = await service.Edit(list, 1, "u1");
            Assert.Equal(["winter", "120", "60"], edited.MovingFurniturePriceListItem.Select(s => s.ItemPrice.ToString()).Prepend(edited.Notes));

            Assert.Equal(1, (await service.Search(new MovingFurniturePriceListSearchModel { Notes = "win" }, 1, "u1")).Total);
            // The same notes searched as client 2 find nothing.
            Assert.Equal(0, (await service.Search(new MovingFurniturePriceListSearchModel { Notes = "win" }, 2, "u1")).Total);
            var terms = JsonConvert.SerializeObject(await service.SearchByTrem("win", edited.MovingFurniturePriceListId.ToString(), 1, "u1"));
            // The serialized search-by-term result contains the bed's furniture type name, which
            // only the newly added item refers to.
            Assert.Contains("\"Name\":\"Bed\"", terms);
            await Assert.ThrowsAsync<Exception>(() => service.GetAll(1, "u1"));

            // Deleting the list also removes its items, as the empty item table shows.
            Assert.True(await service.Delete(edited.MovingFurniturePriceListId.Value, 1, "u1"));
            Assert.Null(await service.GetById(edited.MovingFurniturePriceListId.Value, 1, "u1"));
            Assert.Empty(host.Db.MovingFurniturePriceListItems);
        }

        /// <summary>
        /// Inserts each lookup on an empty host; every first row of its kind for client 1 gets code
        /// 1.
        /// </summary>
        [Fact]
        public async Task Lookups_CrudPerClient_AndStatuses()
        {
            using var host = new TestHost();
            var worker = await host.Service<WorkerService>().Insert(new WorkerViewModel { Name = "Sayed", Mobile = "011" }, 1, "u1");
            var machine = await host.Service<MachineService>().Insert(new MachineViewModel { Name = "Crane" }, 1, "u1");
            var type = await host.Service<FurnitureTypeService>().Insert(new FurnitureTypeViewModel { Name = "Sofa" }, 1, "u1");
            var shipment = await host.Service<ShipmentCostService>().Insert(new ShipmentCostViewModel { Name = "Truck", Cost = 70 }, 1, "u1");
            var extra = await host.Service<ClientService.AdditionalCostSection.AdditionalCostService>().Insert(new ClientModel.ShipmentSection.AdditionalCostViewModel { Name = "Packing", Cost = 30 }, 1, "u1");
            var lookupCosts = host.Service<ClientService.MovingFurnitureSection.Lookup.AdditionalCostService>();
            var second = await lookupCosts.Insert(new ClientModel.MovingFurnitureSection.Lookup.AdditionalCostViewModel { Name = "Night", Cost = 50 }, 1, "u1");
            // The two cost services come from different namespaces, yet the second one's row gets
            // code 2 after the first one's row, and its GetAll lists both. They share one set of
            // rows.
            Assert.Equal((1, 1, 1, 1, 1, 2), (worker.Code, machine.Code, type.Code, shipment.Code, extra.Code, second.Code));

            worker.Name = "Sayed Ali";
            Assert.Equal("Sayed Ali", (await host.Service<WorkerService>().Edit(worker, 1, "u1")).Name);
            Assert.Equal(["Night", "Packing"], (await lookupCosts.GetAll(1, "u1")).Select(s => s.Name).Order());
            // GetAll for client 2 returns nothing, so cost rows are kept per client.
            Assert.Empty(await lookupCosts.GetAll(2, "u1"));
            Assert.True(await host.Service<MachineService>().Delete(machine.MachineId.Value, 1, "u1"));

            // Statuses are listed with no client or user arguments and come back in the order New,
            // Done, Canceled.
            var statuses = await host.Service<MovingFurnitureStatusService>().GetAll();
            Assert.Equal(["New", "Done", "Canceled"], statuses.Select(s => s.Value));
        }
    }
}
