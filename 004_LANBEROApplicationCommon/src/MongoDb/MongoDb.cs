/*
 * Contracts for MongoDB access. A unit of work starts client sessions and hands out repositories
 * by collection name, and repositories find by filter or aggregation pipeline and insert, with or
 * without a session.
 */
using MongoDB.Bson;
using MongoDB.Driver;

namespace LANBERO.Application.Common.MongoDb;

public interface IMongoRepository<T> : IDisposable
{
    Task<T> Find(FilterDefinition<T> filter);
    Task<List<BsonDocument>> Find(PipelineDefinition<T, BsonDocument> pipelineDefinition);
    Task<List<T>> Find(PipelineDefinition<T, T> pipelineDefinition);
    Task Insert(T entity, IClientSessionHandle? clientSessionHandle, CancellationToken cancellationToken = default);
    Task Insert(T entity, CancellationToken cancellationToken = default);
    IMongoCollection<T> GetCollection();
}

public interface IMongoUnitOfWork : IDisposable
{
    Task<IClientSessionHandle> BeginTransactionAsync();
    IMongoRepository<T> GetRepository<T>(string collectionName = null);
}
