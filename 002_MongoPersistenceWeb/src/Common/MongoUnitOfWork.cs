/*
 * Hands out repositories that share one database taken from the injected client, caching one per
 * collection name for the life of the instance. It also opens client sessions on that client for
 * callers who want their inserts grouped.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using LANBERO.Application.Common.MongoDb;

namespace Mongo.Persistence.Web.Common
{
    public class MongoUnitOfWork : IMongoUnitOfWork
    {
        private bool disposedValue;
        private readonly IMongoDatabase _database;
        private readonly IMongoClient mongoClient;

        private readonly Dictionary<string, object> _repositories;
        public MongoUnitOfWork(IMongoClient mongoClient, string databaseName)
        {
            if (string.IsNullOrWhiteSpace(databaseName))
                throw new ArgumentException($"'{nameof(databaseName)}' cannot be null or whitespace.", nameof(databaseName));

            this.mongoClient = mongoClient;
            _database = this.mongoClient.GetDatabase(databaseName);
            _repositories = new Dictionary<string, object>();
        }

        /// <summary>
        /// Returns a new session handle only; starting, committing or aborting a transaction on it
        /// is left to the caller.
        /// </summary>
        public async Task<IClientSessionHandle> BeginTransactionAsync()
        {
            return await mongoClient.StartSessionAsync();
        }

        public IMongoRepository<T> GetRepository<T>(string collectionName = null)
        {
            if (collectionName == null)
            {
                collectionName = typeof(T).Name;
            }

            // The cache key is the collection name alone: asking again for a name first used with
            // another T makes the cast below throw InvalidCastException.
            if (!_repositories.TryGetValue(collectionName, out var repository))
            {
                repository = new MongoRepository<T>(_database, collectionName);
                _repositories.Add(collectionName, repository);
            }
            return (IMongoRepository<T>)repository;
        }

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
    }
}
