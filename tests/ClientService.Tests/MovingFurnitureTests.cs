using System.Text;
using ClientModel.MovingFurnitureSection;
using ClientModel.MovingFurnitureSection.Lookup;
using ClientModel.ShipmentSection;
using ClientService.MovingFurnitureSection;
using ClientService.MovingFurnitureSection.Helper;
using ClientService.MovingFurnitureSection.Lookup;
using ClientService.ShipmentCostSection;
using Core.Enum.Table;
using Core.Model.ClientSection.ClientConfiguration;
using Microsoft.AspNetCore.Http;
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
        static MovingFurnitureTests()
        {
            var url = PostGatewayServer.Start();
            Environment.SetEnvironmentVariable(Post.AllSys.AllSysInterceptor.BaseUrlVariable, url);
            Environment.SetEnvironmentVariable(Post.SMMControl.SMMControlInterceptor.BaseUrlVariable, url);
        }

        // Customers 1 (mobile 01012345678) and 2 (short mobile), a worker, a machine, two furniture types and the costs.
        static void Seed(TestHost host)
        {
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
            Assert.Equal(["1", "2", "summer"], list.MovingFurniturePriceListItem.Select(s => s.Code.ToString()).Append(list.Notes));

            list.Notes = "winter";
            list.MovingFurniturePriceListItem[0].ItemPrice = 120;
            list.MovingFurniturePriceListItem_Delete = [list.MovingFurniturePriceListItem[1].MovingFurniturePriceListItemId.Value];
            list.MovingFurniturePriceListItem.RemoveAt(1);
            list.MovingFurniturePriceListItem.Add(new() { MovingType = MovingTypeEnum.UpDown, FurnitureTypeId = 2, ItemPrice = 60 });
            var edited = await service.Edit(list, 1, "u1");
            Assert.Equal(["winter", "120", "60"], edited.MovingFurniturePriceListItem.Select(s => s.ItemPrice.ToString()).Prepend(edited.Notes));

            Assert.Equal(1, (await service.Search(new MovingFurniturePriceListSearchModel { Notes = "win" }, 1, "u1")).Total);
            Assert.Equal(0, (await service.Search(new MovingFurniturePriceListSearchModel { Notes = "win" }, 2, "u1")).Total);
            var terms = JsonConvert.SerializeObject(await service.SearchByTrem("win", edited.MovingFurniturePriceListId.ToString(), 1, "u1"));
            Assert.Contains("\"Name\":\"Bed\"", terms);
            await Assert.ThrowsAsync<Exception>(() => service.GetAll(1, "u1"));

            Assert.True(await service.Delete(edited.MovingFurniturePriceListId.Value, 1, "u1"));
            Assert.Null(await service.GetById(edited.MovingFurniturePriceListId.Value, 1, "u1"));
            Assert.Empty(host.Db.MovingFurniturePriceListItems);
        }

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
            Assert.Equal((1, 1, 1, 1, 1, 2), (worker.Code, machine.Code, type.Code, shipment.Code, extra.Code, second.Code));

            worker.Name = "Sayed Ali";
            Assert.Equal("Sayed Ali", (await host.Service<WorkerService>().Edit(worker, 1, "u1")).Name);
            Assert.Equal(["Night", "Packing"], (await lookupCosts.GetAll(1, "u1")).Select(s => s.Name).Order());
            Assert.Empty(await lookupCosts.GetAll(2, "u1"));
            Assert.True(await host.Service<MachineService>().Delete(machine.MachineId.Value, 1, "u1"));

            var statuses = await host.Service<MovingFurnitureStatusService>().GetAll();
            Assert.Equal(["New", "Done", "Canceled"], statuses.Select(s => s.Value));
        }
    }
}
