/*
 * Registers the MongoDB client, database, repositories and unit of work as scoped services, so
 * each scope builds its own MongoClient from the connection string.
 */
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Driver;
using Mongo.Persistence.Web.Common;
using LANBERO.Application.Common.MongoDb;


namespace Mongo.Persistence.Web
{
    public static class DependencyInjection
    {
        public static IServiceCollection AddMongoPersistenceServices(this IServiceCollection services, string connectionString, string databaseName)
        {
            // Repositories resolved from the container take the scoped IMongoDatabase and leave
            // collectionName null, so they use the type name and are separate instances from those
            // cached by the unit of work.
            services.AddScoped(typeof(IMongoRepository<>), typeof(MongoRepository<>));
            services.AddScoped<IMongoClient, MongoClient>(sp => new MongoClient(connectionString));
            services.AddScoped(sp => sp.GetRequiredService<IMongoClient>().GetDatabase(databaseName));
            services.AddScoped<IMongoUnitOfWork, MongoUnitOfWork>(sp => new MongoUnitOfWork(sp.GetRequiredService<IMongoClient>(), databaseName));
            
            return services;
        }
    }
}
