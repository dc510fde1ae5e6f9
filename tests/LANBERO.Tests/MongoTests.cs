/*
 * Exercises the Mongo persistence registration against a MongoServer created per test class
 * instance, and xUnit builds a new instance for every test, so each test starts from its own
 * server. The constructor registers the services with that server's connection string and the
 * "shop" database, opens a scope and resolves the unit of work. Tests take repositories from the
 * unit of work and seed three items through Stocked. They then query with filters, aggregation
 * pipelines, sessions and named collections. Dispose tears the pieces down in reverse order.
 */
using LANBERO.Application.Common.MongoDb;
using Microsoft.Extensions.DependencyInjection;
using Mongo.Persistence.Web;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoStandIn;

namespace LANBERO.Tests;

public sealed class MongoTests : IDisposable
{
    private readonly MongoServer server = new();
    private readonly ServiceProvider provider;
    private readonly IServiceScope scope;

    public MongoTests()
    {
        provider = new ServiceCollection().AddMongoPersistenceServices(server.ConnectionString, "shop").BuildServiceProvider();
        scope = provider.CreateScope();
        // Resolved from the scope rather than the root provider, and this one instance serves the
        // whole test.
        UnitOfWork = scope.ServiceProvider.GetRequiredService<IMongoUnitOfWork>();
    }

    private IMongoUnitOfWork UnitOfWork { get; }

    public class Item
    {
        public ObjectId Id { get; set; }
        public string Name { get; set; } = "";
        public string Kind { get; set; } = "";
        public int Quantity { get; set; }
    }

    /// <summary>
    /// Seeds two office items with quantities 10 and 4 and one kitchen item with 2 into the default
    /// Item collection; the filter and pipeline expectations below are worked out from exactly
    /// these values.
    /// </summary>
    private async Task<IMongoRepository<Item>> Stocked()
    {
        var repository = UnitOfWork.GetRepository<Item>();
        await repository.Insert(new Item { Name = "pen", Kind = "office", Quantity = 10 });
        await repository.Insert(new Item { Name = "ink", Kind = "office", Quantity = 4 });
        await repository.Insert(new Item { Name = "mug", Kind = "kitchen", Quantity = 2 });
        return repository;
    }

    [Fact]
    public async Task Insert_ThenFindByFilter()
    {
        var repository = await Stocked();

        // Both conditions must hold: pen (10) and ink (4) pass the quantity test, and only ink
        // passes the name test. Find returns a single document, and null when nothing matches, as
        // the next assertion expects.
        var found = await repository.Find(Builders<Item>.Filter.Gt(x => x.Quantity, 3) & Builders<Item>.Filter.Eq(x => x.Name, "ink"));
        Assert.Equal(("ink", 4), (found.Name, found.Quantity));
        Assert.Null(await repository.Find(Builders<Item>.Filter.In(x => x.Name, ["cup", "bowl"])));
        Assert.Equal(3, await repository.GetCollection().CountDocumentsAsync(FilterDefinition<Item>.Empty));
    }

    [Fact]
    public async Task Find_ByPipeline_GivesDocumentsOrItems()
    {
        var repository = await Stocked();

        // All three items pass $gte 2. Grouping by Kind gives office total 14, average 7.0 and
        // fewest 4, and kitchen 2, 2.0 and 2. Sorting by total descending puts office first.
        var grouped = await repository.Find(PipelineDefinition<Item, BsonDocument>.Create(
            "{ $match: { Quantity: { $gte: 2 } } }",
            "{ $group: { _id: '$Kind', total: { $sum: '$Quantity' }, average: { $avg: '$Quantity' }, fewest: { $min: '$Quantity' } } }",
            "{ $sort: { total: -1 } }"));
        Assert.Equal([("office", 14, 7.0, 4), ("kitchen", 2, 2.0, 2)],
            grouped.Select(g => (g["_id"].AsString, g["total"].AsInt32, g["average"].AsDouble, g["fewest"].AsInt32)));

        // Ascending order is mug 2, ink 4, pen 10; skipping one and taking one leaves ink.
        var items = await repository.Find(PipelineDefinition<Item, Item>.Create("{ $sort: { Quantity: 1 } }", "{ $skip: 1 }", "{ $limit: 1 }"));
        Assert.Equal("ink", Assert.Single(items).Name);
    }

    [Fact]
    public async Task Insert_WithinASession()
    {
        var repository = UnitOfWork.GetRepository<Item>();
        using var session = await UnitOfWork.BeginTransactionAsync();

        // The lamp insert passes the session and the desk insert passes null and runs without one.
        // The plain Find calls below, made without the session, see both items.
        await repository.Insert(new Item { Name = "lamp", Quantity = 1 }, session);
        await repository.Insert(new Item { Name = "desk", Quantity = 5 }, null);

        Assert.NotNull(session.ServerSession.Id);
        Assert.Equal("lamp", (await repository.Find(Builders<Item>.Filter.Eq(x => x.Quantity, 1))).Name);
        Assert.Equal("desk", (await repository.Find(Builders<Item>.Filter.Eq(x => x.Quantity, 5))).Name);
    }

    [Fact]
    public void GetRepository_IsCachedPerName_AndTheDatabaseNameIsRequired()
    {
        // Repositories are cached by collection name. Two calls for the default name return one
        // instance, and asking for another document type under the name already holding the Item
        // repository ends in InvalidCastException.
        Assert.Same(UnitOfWork.GetRepository<Item>(), UnitOfWork.GetRepository<Item>());
        Assert.Throws<InvalidCastException>(() => UnitOfWork.GetRepository<BsonDocument>(nameof(Item)));
        // A repository resolved straight from the container uses the type name as its collection
        // name.
        Assert.Equal(nameof(Item), scope.ServiceProvider.GetRequiredService<IMongoRepository<Item>>().GetCollection().CollectionNamespace.CollectionName);

        // A whitespace database name passes registration; the ArgumentException only surfaces when
        // the unit of work is resolved.
        using var empty = new ServiceCollection().AddMongoPersistenceServices(server.ConnectionString, " ").BuildServiceProvider();
        Assert.Throws<ArgumentException>(() => empty.CreateScope().ServiceProvider.GetRequiredService<IMongoUnitOfWork>());
    }

    [Fact]
    public async Task GetRepository_WithACollectionName_WorksOnThatCollection()
    {
        // A named repository targets that collection instead of the type name. The item lands in
        // "archive", a second repository for the same name finds it, and the default Item
        // collection stays empty.
        await UnitOfWork.GetRepository<Item>("archive").Insert(new Item { Name = "old pen" });

        Assert.Equal("old pen", (await UnitOfWork.GetRepository<Item>("archive").Find(FilterDefinition<Item>.Empty)).Name);
        Assert.Null(await UnitOfWork.GetRepository<Item>().Find(FilterDefinition<Item>.Empty));
    }

    public void Dispose()
    {
        // Reverse of construction: the scope's services go before the provider that built them,
        // and the server they connect to goes last.
        scope.Dispose();
        provider.Dispose();
        server.Dispose();
    }
}
