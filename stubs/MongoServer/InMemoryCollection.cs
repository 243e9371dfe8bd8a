// Stand-in for a MongoDB server collection: documents kept as BSON in memory behind the real
// driver's IMongoCollection<T>. Filters and sorts are rendered by the real driver and matched here
// on the BSON documents. The driver's fluent Find and its expression overloads end in the members
// answered here; any other member throws NotSupportedException.
using System.Reflection;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

namespace MongoServer
{
    public class InMemoryStore
    {
        public readonly List<BsonDocument> Documents = new();
    }

    public static class InMemoryCollection
    {
        public static IMongoCollection<T> Create<T>(IMongoDatabase database, CollectionNamespace collectionNamespace, InMemoryStore store)
        {
            var collection = DispatchProxy.Create<IMongoCollection<T>, CollectionProxy<T>>();
            ((CollectionProxy<T>)(object)collection).Init(database, collectionNamespace, store);
            return collection;
        }
    }

    public class CollectionProxy<T> : DispatchProxy
    {
        IMongoDatabase database = null!;
        CollectionNamespace collectionNamespace = null!;
        InMemoryStore store = null!;
        readonly IBsonSerializer<T> serializer = BsonSerializer.LookupSerializer<T>();

        internal void Init(IMongoDatabase database, CollectionNamespace collectionNamespace, InMemoryStore store)
        {
            this.database = database;
            this.collectionNamespace = collectionNamespace;
            this.store = store;
        }

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            args ??= [];
            var name = method!.Name;
            bool async = name.EndsWith("Async");
            if (async) name = name[..^5];
            // Members not listed, such as UpdateOne, Aggregate or FindOneAndUpdate, throw
            // NotSupportedException; a session argument is ignored, so nothing runs in a
            // transaction, the With* methods return this same collection instead of a reconfigured
            // one, and count options such as Limit and Skip are not applied.
            object? result = name switch
            {
                "get_CollectionNamespace" => collectionNamespace,
                "get_Database" => database,
                "get_DocumentSerializer" => serializer,
                "get_Settings" => new MongoCollectionSettings(),
                "InsertOne" => Insert(args.OfType<T>()),
                "InsertMany" => Insert(args.OfType<IEnumerable<T>>().First()),
                "DeleteOne" => Delete(Filter(args), true),
                "DeleteMany" => Delete(Filter(args), false),
                "ReplaceOne" => Replace(Filter(args), args.OfType<T>().First(), args.OfType<ReplaceOptions>().FirstOrDefault()?.IsUpsert == true),
                "CountDocuments" or "Count" => (long)Matching(Filter(args)).Count,
                "EstimatedDocumentCount" => (long)store.Documents.Count,
                "FindSync" or "Find" => typeof(CollectionProxy<T>).GetMethod(nameof(Find), BindingFlags.NonPublic | BindingFlags.Instance)!
                    .MakeGenericMethod(method.GetGenericArguments()[0]).Invoke(this, [Filter(args), args.FirstOrDefault(a => a is FindOptionsBase)]),
                "WithReadPreference" or "WithWriteConcern" or "WithReadConcern" => this,
                _ => throw new NotSupportedException("In-memory Mongo collection: " + method.Name)
            };
            if (method.ReturnType == typeof(void)) return null;
            if (method.ReturnType == typeof(Task)) return Task.CompletedTask;
            if (async)
            {
                var resultType = method.ReturnType.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(resultType).Invoke(null, [result]);
            }
            return result;
        }

        FilterDefinition<T> Filter(object?[] args) => args.OfType<FilterDefinition<T>>().FirstOrDefault() ?? FilterDefinition<T>.Empty;

        RenderArgs<T> RenderArgs => new(serializer, BsonSerializer.SerializerRegistry);

        List<BsonDocument> Matching(FilterDefinition<T> filter)
        {
            var rendered = filter.Render(RenderArgs);
            lock (store) return store.Documents.Where(d => BsonMatcher.Matches(d, rendered)).ToList();
        }

        BsonDocument ToDocument(T document)
        {
            if (serializer is IBsonIdProvider idProvider && idProvider.GetDocumentId(document!, out var id, out _, out var generator)
                && generator != null && generator.IsEmpty(id))
                idProvider.SetDocumentId(document!, generator.GenerateId(this, document!));
            var bson = document.ToBsonDocument(serializer);
            if (!bson.Contains("_id")) bson.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            return bson;
        }

        object? Insert(IEnumerable<T> documents)
        {
            var bson = documents.Select(ToDocument).ToList();
            // No unique index on _id is kept here, so a duplicate _id is stored, where MongoDB
            // rejects it with a duplicate key error.
            lock (store) store.Documents.AddRange(bson);
            return null;
        }

        DeleteResult Delete(FilterDefinition<T> filter, bool one)
        {
            var found = Matching(filter);
            if (one) found = found.Take(1).ToList();
            lock (store) foreach (var document in found) store.Documents.Remove(document);
            return new DeleteResult.Acknowledged(found.Count);
        }

        ReplaceOneResult Replace(FilterDefinition<T> filter, T replacement, bool upsert)
        {
            var found = Matching(filter).FirstOrDefault();
            var bson = ToDocument(replacement);
            lock (store)
            {
                if (found != null)
                {
                    bson["_id"] = found["_id"];
                    store.Documents[store.Documents.IndexOf(found)] = bson;
                }
                else if (upsert) store.Documents.Add(bson);
            }
            // ModifiedCount is 1 whenever a document matched, even when the replacement is
            // identical, where MongoDB reports 0.
            return new ReplaceOneResult.Acknowledged(found == null ? 0 : 1, found == null ? 0 : 1, found == null && upsert ? bson["_id"] : null);
        }

        IAsyncCursor<TProjection> Find<TProjection>(FilterDefinition<T> filter, FindOptions<T, TProjection>? options)
        {
            IEnumerable<BsonDocument> found = Matching(filter);
            if (options?.Sort != null) found = found.Order(new BsonSortComparer(options.Sort.Render(RenderArgs)));
            if (options?.Skip is int skip) found = found.Skip(skip);
            // A zero or negative limit is ignored here, while MongoDB returns at most the absolute
            // value of a negative limit.
            if (options?.Limit is int limit && limit > 0) found = found.Take(limit);
            if (options?.Projection != null) throw new NotSupportedException("In-memory Mongo collection: projection");
            return new ListCursor<TProjection>(found.Select(d => (TProjection)(object)BsonSerializer.Deserialize<T>(d)!).ToList());
        }
    }

    public class ListCursor<T> : IAsyncCursor<T>
    {
        List<T>? pending;
        public ListCursor(List<T> items) { pending = items; }
        public IEnumerable<T> Current { get; private set; } = Array.Empty<T>();

        public bool MoveNext(CancellationToken cancellationToken = default)
        {
            if (pending == null) return false;
            Current = pending;
            pending = null;
            return true;
        }

        public Task<bool> MoveNextAsync(CancellationToken cancellationToken = default) => Task.FromResult(MoveNext(cancellationToken));
        public void Dispose() { }
    }
}
