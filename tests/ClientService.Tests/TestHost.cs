/*
 * Builds one isolated fixture per test and disposes it afterwards. The constructor seeds the
 * SQLite context, then clears the change tracker so tests start with nothing tracked. Service
 * creates any service by reflection, passing the context, mapper and Mongo objects in that order
 * and then any extra collaborators. MongoDocuments reads a whole collection back so tests can
 * check what services wrote. Dispose releases the context before the connection it runs on.
 */
using AutoMapper;
using Microsoft.Data.Sqlite;
using Model;
using Model.ClientSection;
using Model.ClientUserSection;
using Mongo;
using MongoDB.Driver;
using SqlServer;

namespace ClientService.Tests
{
    // One test's world: a new in-memory SQLite database behind SqlContext, the project's mapping
    // profiles, an in-memory Mongo, and client 1 whose user "u1" holds branch, stock and locker 1.
    public sealed class TestHost : IDisposable
    {
        public const int ClientId = 1;
        public const string UserId = "u1";
        /// <summary>
        /// Kept for the host's lifetime because an in-memory SQLite database exists only while its
        /// connection stays open.
        /// </summary>
        public readonly SqliteConnection Connection = SqliteDatabase.Connect();
        public readonly SqlContext Db;
        /// <summary>
        /// Loads every AutoMapper profile found in the assembly that defines SqlContext.
        /// </summary>
        public readonly IMapper Mapper = new MapperConfiguration(cfg => cfg.AddMaps(typeof(SqlContext).Assembly)).CreateMapper();
        public readonly IMongoClient Mongo = MongoServer.InMemoryMongoClient.Create();
        public readonly IMongoDatabaseSettings MongoSettings = new TestMongoSettings { DatabaseName = "test" };

        public TestHost()
        {
            Db = SqliteDatabase.Open(Connection);
            // Client 2 gets no branch, stock, locker or user grants.
            Db.Clients.AddRange(new Client { ClientId = 1, Name = "Client One" }, new Client { ClientId = 2, Name = "Client Two" });
            Db.ClientBranches.Add(new ClientBranch { ClientBranchId = 1, ClientId = 1, Code = 1, Name = "Main", IsMain = true });
            Db.ClientStocks.Add(new ClientStock { ClientStockId = 1, ClientId = 1, ClientBranchId = 1, Code = 1, Name = "Stock" });
            Db.ClientLockers.Add(new ClientLocker { ClientLockerId = 1, ClientId = 1, ClientBranchId = 1, Code = 1, Name = "Locker" });
            Db.ClientUserClientBranches.Add(new ClientUserClientBranch { ClientUserId = UserId, ClientBranchId = 1 });
            Db.ClientUserClientStocks.Add(new ClientUserClientStock { ClientUserId = UserId, ClientStockId = 1 });
            Db.ClientUserClientLockers.Add(new ClientUserClientLocker { ClientUserId = UserId, ClientLockerId = 1 });
            Db.SaveChanges();
            // Detaches the seed so entities the tests attach with the same keys do not clash with
            // tracked copies.
            Db.ChangeTracker.Clear();
        }

        // The constructor arguments every service takes, in its order.
        public T Service<T>(params object[] helpers) =>
            (T)Activator.CreateInstance(typeof(T), [Db, Mapper, MongoSettings, Mongo, .. helpers])!;

        /// <summary>
        /// Reads every document in the named collection of the test database, using an empty
        /// filter.
        /// </summary>
        public List<TDocument> MongoDocuments<TDocument>(string collection) =>
            Mongo.GetDatabase(MongoSettings.DatabaseName).GetCollection<TDocument>(collection).Find(FilterDefinition<TDocument>.Empty).ToList();

        class TestMongoSettings : IMongoDatabaseSettings
        {
            public string ConnectionString { get; set; } = "";
            public string DatabaseName { get; set; } = "";
        }

        public void Dispose()
        {
            // The context goes first, since it still uses the connection closed on the next line.
            Db.Dispose();
            Connection.Dispose();
        }
    }
}
