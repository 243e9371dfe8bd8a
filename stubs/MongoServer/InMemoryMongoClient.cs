// Stand-in for a MongoDB server: IMongoClient and IMongoDatabase answer GetDatabase and
// GetCollection with in-memory collections; every other member throws NotSupportedException.
using System.Collections.Concurrent;
using System.Reflection;
using MongoDB.Driver;

namespace MongoServer
{
    public static class InMemoryMongoClient
    {
        public static IMongoClient Create()
        {
            var client = DispatchProxy.Create<IMongoClient, ClientProxy>();
            return client;
        }

        public class ClientProxy : DispatchProxy
        {
            readonly ConcurrentDictionary<string, IMongoDatabase> databases = new();

            protected override object? Invoke(MethodInfo? method, object?[]? args)
            {
                // Only GetDatabase is answered; members such as ListDatabaseNames or DropDatabase
                // throw here, unlike the driver's client.
                if (method?.Name == nameof(IMongoClient.GetDatabase))
                {
                    var name = (string)args![0]!;
                    return databases.GetOrAdd(name, n =>
                    {
                        var database = DispatchProxy.Create<IMongoDatabase, DatabaseProxy>();
                        ((DatabaseProxy)(object)database).Init((IMongoClient)(object)this, n);
                        return database;
                    });
                }
                throw new NotSupportedException("In-memory Mongo client: " + method?.Name);
            }
        }

        public class DatabaseProxy : DispatchProxy
        {
            readonly ConcurrentDictionary<string, object> collections = new();
            IMongoClient client = null!;
            DatabaseNamespace databaseNamespace = null!;

            internal void Init(IMongoClient client, string name)
            {
                this.client = client;
                databaseNamespace = new DatabaseNamespace(name);
            }

            protected override object? Invoke(MethodInfo? method, object?[]? args)
            {
                switch (method?.Name)
                {
                    // The settings argument is ignored here, and DropCollection or
                    // ListCollectionNames throw, unlike the driver's database.
                    case nameof(IMongoDatabase.GetCollection):
                        var type = method.GetGenericArguments()[0];
                        var name = (string)args![0]!;
                        var store = (InMemoryStore)collections.GetOrAdd(name, _ => new InMemoryStore());
                        return typeof(InMemoryCollection).GetMethod(nameof(InMemoryCollection.Create))!.MakeGenericMethod(type)
                            .Invoke(null, [(IMongoDatabase)(object)this, new CollectionNamespace(databaseNamespace, name), store]);
                    case "get_" + nameof(IMongoDatabase.DatabaseNamespace):
                        return databaseNamespace;
                    case "get_" + nameof(IMongoDatabase.Client):
                        return client;
                }
                throw new NotSupportedException("In-memory Mongo database: " + method?.Name);
            }
        }
    }
}
