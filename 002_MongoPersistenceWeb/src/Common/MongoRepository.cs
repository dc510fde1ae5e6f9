/*
 * Wraps one MongoDB collection of T. It offers single-document lookup by filter, aggregation
 * pipelines that return either raw BSON documents or T, and inserts that may join a client
 * session. The collection is chosen once in the constructor, and every method goes through it.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using LANBERO.Application.Common.MongoDb;

namespace Mongo.Persistence.Web.Common
{
    public class MongoRepository<T> : IMongoRepository<T>
    {
        private bool disposedValue;
        private readonly IMongoDatabase database;
        private readonly IMongoCollection<T> _collection;

        public MongoRepository(IMongoDatabase database, string? collectionName = null)
        {
            this.database = database;

            // Without a collection name, the type's simple name, with no namespace, so two types
            // with the same name share one collection.
            _collection = database.GetCollection<T>(collectionName ?? typeof(T).Name);
        }

        /// <summary>
        /// Returns the first matching document, or default(T) (null for reference types) when
        /// nothing matches; with several matches and no sort, which one comes first is up to the
        /// server.
        /// </summary>
        public async Task<T> Find(FilterDefinition<T> filter)
        {
            return await _collection.Find(filter).FirstOrDefaultAsync();
        }

        public async Task<List<BsonDocument>> Find(PipelineDefinition<T, BsonDocument> pipelineDefinition)
        {
            return await _collection.Aggregate(pipelineDefinition).ToListAsync();
        }

        /// <summary>
        /// A null session falls back to the sessionless overload, so callers can pass either a
        /// handle from BeginTransactionAsync or nothing.
        /// </summary>
        public async Task Insert(T entity, IClientSessionHandle? clientSessionHandle, CancellationToken cancellationToken = default)
        {
            if (clientSessionHandle == null)
                await Insert(entity, cancellationToken);
            else
                await _collection.InsertOneAsync(clientSessionHandle, entity, cancellationToken: cancellationToken);
        }

        public async Task Insert(T entity, CancellationToken cancellationToken = default)
        {
            await _collection.InsertOneAsync(entity, null, cancellationToken);
        }

        /// <summary>
        /// Only sets the flag; nothing is released here, and later calls do nothing more.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }


        public IMongoCollection<T> GetCollection()
        {
            return _collection;
        }

        public async Task<List<T>> Find(PipelineDefinition<T, T> pipelineDefinition)
        {
            return await _collection.Aggregate(pipelineDefinition).ToListAsync();
        }
    }
}
