/*
 * Drives the shared service layer through a fresh TestHost per test, so no test sees another's
 * rows. It covers per-client code numbering and ownership checks in a business CRUD service, and
 * the guards that refuse branch, stock and locker ids the user isn't linked to. It also covers
 * reading a client's JSON configuration, ShadowText normalisation and error logging into a Mongo
 * collection.
 */
using ClientModel.ClientSection;
using ClientService.ClientSection;
using Core.Enum.Table;
using Model.ClientSection;
using Mongo.ErrorLog;

namespace ClientService.Tests
{
    public class BaseServiceTests
    {
        [Fact]
        public async Task BusinessCrud_CodesPerClient_EditAndDeleteOnlyOwnRecords()
        {
            using var host = new TestHost();
            var service = host.Service<ClientCurrencyService>();

            // Codes run per client. EGP gets 1 and SAR gets 2 even though it asks for 50, so a
            // supplied code is not kept. OMR under client 2 starts again at 1.
            var first = await service.Insert(new ClientCurrencyViewModel { Name = "EGP" }, 1, "u1");
            var second = await service.Insert(new ClientCurrencyViewModel { Name = "SAR", Code = 50 }, 1, "u1");
            var other = await service.Insert(new ClientCurrencyViewModel { Name = "OMR" }, 2, "u2");
            Assert.Equal([1, 2, 1], new[] { first.Code, second.Code, other.Code });
            Assert.Equal("SAR", (await service.GetByCode(2, 1, "u1")).Name);

            second.Name = "USD";
            Assert.Equal("USD", (await service.Edit(second, 1, "u1")).Name);
            Assert.Equal("USD", (await service.GetById(second.ClientCurrencyId, 1, "u1")).Name);
            // A record of client 2 can't be edited or read while acting as client 1; both calls
            // give null rather than throwing.
            Assert.Null(await service.Edit(new ClientCurrencyViewModel { ClientCurrencyId = other.ClientCurrencyId, Code = 1, Name = "X" }, 1, "u1"));
            Assert.Null(await service.GetById(other.ClientCurrencyId, 1, "u1"));

            // Delete reports false for the foreign row and leaves it, while the own EGP row goes,
            // leaving USD as client 1's only record.
            Assert.False(await service.Delete(other.ClientCurrencyId, 1, "u1"));
            Assert.True(await service.Delete(first.ClientCurrencyId, 1, "u1"));
            Assert.Equal(["USD"], (await service.GetAll(1, "u1")).Select(c => c.Name));
        }

        [Fact]
        public async Task AccessGuards_RefuseIdsTheUserDoesNotHold()
        {
            using var host = new TestHost();
            var service = host.Service<BaseService>();
            // The seeded user holds stock, branch and locker 1. Each guard takes one id or a list
            // and throws a plain Exception once any id is not held, so [1, 2] fails on 2 and user
            // u2 fails even on locker 1.
            await service.CheckClientUserClientStock(1, TestHost.UserId);
            await service.CheckClientUserClientBranch([1], TestHost.UserId);
            await service.CheckClientUserClientLocker(1, TestHost.UserId);
            await Assert.ThrowsAsync<Exception>(() => service.CheckClientUserClientStock([1, 2], TestHost.UserId));
            await Assert.ThrowsAsync<Exception>(() => service.CheckClientUserClientBranch(2, TestHost.UserId));
            await Assert.ThrowsAsync<Exception>(() => service.CheckClientUserClientLocker(1, "u2"));
        }

        class MoneyConfig { public int CashLockerId { get; set; } }

        [Fact]
        public async Task ClientConfig_ReadsTheClientsJson_AndThrowsWhenMissing()
        {
            using var host = new TestHost();
            host.Db.ClientConfigurations.Add(new ClientConfiguration { ClientId = 1, ClientConfigurationTypeId = (int)ClientConfigurationTypeEnum.Money, Json = "{\"CashLockerId\":7}" });
            host.Db.SaveChanges();
            var service = host.Service<BaseService>();

            Assert.Equal(7, (await service.ClientConfig<MoneyConfig>(1, ClientConfigurationTypeEnum.Money)).CashLockerId);
            // Client 2 has no configuration row, so the lookup throws with this fixed message
            // instead of returning null.
            var error = await Assert.ThrowsAsync<Exception>(() => service.ClientConfig<MoneyConfig>(2, ClientConfigurationTypeEnum.Money));
            Assert.Equal("Error in Client Config", error.Message);
        }

        [Fact]
        public async Task ShadowText_GoesThroughTheSqlFunction()
        {
            using var host = new TestHost();
            var service = host.Service<BaseService>();
            // The expected text shows outer spaces trimmed and the inner run collapsed to one. The
            // hamza-carrying alef becomes plain alef, the fatha is dropped and final alef maqsura
            // is written as ya. Empty input gives null.
            Assert.Equal("احمد علي", await service.ShadowText("  أحمد   عَلى "));
            Assert.Null(await service.ShadowText(""));
        }

        [Fact]
        public async Task LogError_WritesToServiceErrorLog()
        {
            using var host = new TestHost();
            await host.Service<BaseService>().LogError(new InvalidOperationException("boom"), "Url", 1, "u1", new { Id = 3 });
            var log = Assert.Single(host.MongoDocuments<ServiceErrorLog>("ServiceErrorLog"));
            // The anonymous model object is stored as its JSON text next to the message, URL,
            // client and user.
            Assert.Equal(("boom", "Url", 1, "u1", "{\"Id\":3}"), (log.Message, log.URL, log.ClientId, log.UserId, log.Model));
        }
    }
}
