// The caller's part for the Mongo library: AddMongoPersistenceServices against a running server
// (the stand-in in stubs/MongoStandIn will do), then one action on a small document class.
//   dotnet run --project examples/MongoExample -- CONNECTION ACTION ARGUMENT
// ACTION: insert JSON | find FILTER | aggregate PIPELINE | aggregate-typed PIPELINE | session JSON
using LANBERO.Application.Common.MongoDb;
using Microsoft.Extensions.DependencyInjection;
using Mongo.Persistence.Web;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: MongoExample CONNECTION insert|find|aggregate|aggregate-typed|session JSON");
    return 2;
}

var services = new ServiceCollection();
// Registers the Mongo persistence against the connection string in the first argument, using a
// database named "example".
services.AddMongoPersistenceServices(args[0], "example");
await using var provider = services.BuildServiceProvider();
using var scope = provider.CreateScope();
var unitOfWork = scope.ServiceProvider.GetRequiredService<IMongoUnitOfWork>();
var repository = unitOfWork.GetRepository<Product>();

switch (args[1])
{
    case "insert":
        // Uses the BSON serializer rather than System.Text.Json, so the argument is read as
        // MongoDB extended JSON, and the printed document shows its state after Insert returns.
        var product = BsonSerializer.Deserialize<Product>(args[2]);
        await repository.Insert(product);
        Console.WriteLine(product.ToJson());
        break;
    case "find":
        // When Find gives null, the word null is printed.
        Console.WriteLine((await repository.Find(new BsonDocumentFilterDefinition<Product>(BsonDocument.Parse(args[2]))))?.ToJson() ?? "null");
        break;
    case "aggregate":
        var stages = BsonSerializer.Deserialize<BsonArray>(args[2]).Select(s => s.AsBsonDocument);
        // The untyped pipeline yields BsonDocuments, which are wrapped in a BsonArray so the
        // output is one JSON array; the typed case below needs stages whose output still
        // deserialises as Product.
        Console.WriteLine(new BsonArray(await repository.Find(PipelineDefinition<Product, BsonDocument>.Create(stages))).ToJson());
        break;
    case "aggregate-typed":
        var typedStages = BsonSerializer.Deserialize<BsonArray>(args[2]).Select(s => s.AsBsonDocument);
        Console.WriteLine((await repository.Find(PipelineDefinition<Product, Product>.Create(typedStages))).ToJson());
        break;
    case "session":
        // The insert goes through the session opened here, and the session is disposed at the end
        // of the block.
        using (var session = await unitOfWork.BeginTransactionAsync())
        {
            var inSession = BsonSerializer.Deserialize<Product>(args[2]);
            await repository.Insert(inSession, session);
            Console.WriteLine(inSession.ToJson());
        }
        break;
    default:
        Console.Error.WriteLine($"unknown action {args[1]}");
        // An unknown action exits with 2, as bad usage does.
        return 2;
}
return 0;

public class Product
{
    public ObjectId Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public double Price { get; set; }
    public int Quantity { get; set; }
}
