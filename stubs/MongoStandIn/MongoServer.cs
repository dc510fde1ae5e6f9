// Stand-in for a MongoDB server (none is served here): a small in-memory server on 127.0.0.1 that
// speaks the MongoDB wire protocol (OP_QUERY and OP_MSG) for what MongoDB.Driver sends on the
// library's calls: the handshake, ping, buildInfo, endSessions, insert, find and aggregate.
// Documents live in memory for the life of the process.
//   dotnet run --project stubs/MongoStandIn -- PORT
using System.Net;
using System.Net.Sockets;
using System.Text;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoStandIn;

public sealed class MongoServer : IDisposable
{
    private const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
    private readonly TcpListener listener;
    private readonly Dictionary<string, List<BsonDocument>> collections = [];
    private int connections;

    public MongoServer(int port = 0)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        _ = Task.Run(Accept);
    }

    public int Port { get; }

    public string ConnectionString => $"mongodb://127.0.0.1:{Port}/?directConnection=true";

    private async Task Accept()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return;
            }
            _ = Task.Run(() => Serve(client));
        }
    }

    private async Task Serve(TcpClient client)
    {
        var connectionId = Interlocked.Increment(ref connections);
        using (client)
        {
            var stream = client.GetStream();
            try
            {
                while (true)
                {
                    var header = new byte[16];
                    await stream.ReadExactlyAsync(header);
                    var body = new byte[BitConverter.ToInt32(header, 0) - 16];
                    await stream.ReadExactlyAsync(body);
                    var requestId = BitConverter.ToInt32(header, 4);
                    var reply = BitConverter.ToInt32(header, 12) switch
                    {
                        OpQuery => ReplyToQuery(body, requestId, connectionId),
                        OpMsg => ReplyToMessage(body, requestId, connectionId),
                        _ => throw new IOException("Unsupported opcode")
                    };
                    if (reply is not null) await stream.WriteAsync(reply);
                }
            }
            catch (Exception ex) when (ex is IOException or EndOfStreamException or ObjectDisposedException)
            {
            }
        }
    }

    /// <summary>
    /// OP_QUERY on "db.$cmd", answered with OP_REPLY.
    /// </summary>
    private byte[] ReplyToQuery(byte[] body, int requestId, int connectionId)
    {
        var position = 4;
        var collection = ReadCString(body, ref position);
        position += 8;
        var query = ReadDocument(body, ref position);
        if (query.TryGetValue("$query", out var inner)) query = inner.AsBsonDocument;
        query["$db"] = collection.Split('.')[0];
        var result = Run(query, connectionId).ToBson();

        var reply = new List<byte>();
        reply.AddRange(BitConverter.GetBytes(0));
        reply.AddRange(BitConverter.GetBytes(0L));
        reply.AddRange(BitConverter.GetBytes(0));
        reply.AddRange(BitConverter.GetBytes(1));
        reply.AddRange(result);
        return Frame(reply, requestId, OpReply);
    }

    /// <summary>
    /// OP_MSG: a body section and document sequences (such as insert's "documents").
    /// </summary>
    private byte[]? ReplyToMessage(byte[] body, int requestId, int connectionId)
    {
        var flags = BitConverter.ToUInt32(body, 0);
        // Bit 0 marks a trailing CRC-32C checksum, which this server skips without checking it,
        // whereas MongoDB verifies it.
        var end = body.Length - ((flags & 1) != 0 ? 4 : 0);
        var position = 4;
        BsonDocument command = [];
        var sequences = new List<(string, BsonArray)>();
        while (position < end)
        {
            var kind = body[position++];
            if (kind == 0)
            {
                command = ReadDocument(body, ref position);
                continue;
            }
            var sectionEnd = position + BitConverter.ToInt32(body, position);
            position += 4;
            var identifier = ReadCString(body, ref position);
            var documents = new BsonArray();
            while (position < sectionEnd) documents.Add(ReadDocument(body, ref position));
            sequences.Add((identifier, documents));
        }
        foreach (var (identifier, documents) in sequences) command[identifier] = documents;

        var result = Run(command, connectionId);
        if ((flags & 2) != 0) return null;

        var reply = new List<byte>();
        reply.AddRange(BitConverter.GetBytes(0));
        reply.Add(0);
        reply.AddRange(result.ToBson());
        return Frame(reply, requestId, OpMsg);
    }

    private static byte[] Frame(List<byte> payload, int responseTo, int opCode)
    {
        var message = new List<byte>();
        message.AddRange(BitConverter.GetBytes(payload.Count + 16));
        message.AddRange(BitConverter.GetBytes(0));
        message.AddRange(BitConverter.GetBytes(responseTo));
        message.AddRange(BitConverter.GetBytes(opCode));
        message.AddRange(payload);
        return message.ToArray();
    }

    private static string ReadCString(byte[] buffer, ref int position)
    {
        var end = Array.IndexOf(buffer, (byte)0, position);
        var text = Encoding.UTF8.GetString(buffer, position, end - position);
        position = end + 1;
        return text;
    }

    private static BsonDocument ReadDocument(byte[] buffer, ref int position)
    {
        var length = BitConverter.ToInt32(buffer, position);
        var document = BsonSerializer.Deserialize<BsonDocument>(buffer.AsSpan(position, length).ToArray());
        position += length;
        return document;
    }

    private BsonDocument Run(BsonDocument command, int connectionId)
    {
        var name = command.GetElement(0).Name;
        var database = command.GetValue("$db", "admin").AsString;
        try
        {
            // Session, transaction and write-concern fields in a command are ignored here, and
            // buildInfo always reports the fixed version 6.0.0, whereas a MongoDB server honours
            // those fields and reports its own build.
            return name.ToLowerInvariant() switch
            {
                "hello" or "ismaster" => new BsonDocument
                {
                    { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true },
                    { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 },
                    { "maxWriteBatchSize", 100000 }, { "localTime", DateTime.UtcNow },
                    { "logicalSessionTimeoutMinutes", 30 }, { "connectionId", connectionId },
                    { "minWireVersion", 0 }, { "maxWireVersion", 17 }, { "readOnly", false }, { "ok", 1.0 }
                },
                "buildinfo" => new BsonDocument
                {
                    { "version", "6.0.0" }, { "versionArray", new BsonArray { 6, 0, 0, 0 } },
                    { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "ok", 1.0 }
                },
                "ping" or "endsessions" or "killcursors" => new BsonDocument("ok", 1.0),
                "insert" => Insert(database, command),
                "find" => Cursor(database, command, Find(Documents(database, command["find"].AsString), command)),
                "aggregate" => Cursor(database, command,
                    Aggregate(Documents(database, command["aggregate"].AsString), command["pipeline"].AsBsonArray)),
                _ => Error(59, "CommandNotFound", $"no such command: '{name}'")
            };
        }
        catch (NotSupportedException ex)
        {
            // Filters and stages that are not implemented here come back as BadValue (code 2),
            // whereas MongoDB runs them or answers with its own error codes.
            return Error(2, "BadValue", ex.Message);
        }
    }

    private static BsonDocument Error(int code, string codeName, string message) =>
        new() { { "ok", 0.0 }, { "errmsg", message }, { "code", code }, { "codeName", codeName } };

    private List<BsonDocument> Documents(string database, string collection)
    {
        lock (collections)
        {
            return collections.TryGetValue($"{database}.{collection}", out var documents)
                ? documents.Select(d => d.DeepClone().AsBsonDocument).ToList()
                : [];
        }
    }

    /// <summary>
    /// There is no unique index on _id here, so a document whose _id is already stored is added
    /// again, whereas MongoDB rejects it with a duplicate key error.
    /// </summary>
    private BsonDocument Insert(string database, BsonDocument command)
    {
        var documents = command["documents"].AsBsonArray.Select(d => d.AsBsonDocument.DeepClone().AsBsonDocument).ToList();
        foreach (var document in documents.Where(d => !d.Contains("_id"))) document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
        lock (collections)
        {
            var key = $"{database}.{command["insert"].AsString}";
            if (!collections.TryGetValue(key, out var stored)) collections[key] = stored = [];
            stored.AddRange(documents);
        }
        return new BsonDocument { { "n", documents.Count }, { "ok", 1.0 } };
    }

    /// <summary>
    /// All results come back in firstBatch with cursor id 0, so the driver never sends getMore.
    /// MongoDB limits a first batch (101 documents by default for find) and returns a live cursor
    /// when more remain.
    /// </summary>
    private static BsonDocument Cursor(string database, BsonDocument command, IEnumerable<BsonDocument> documents) =>
        new()
        {
            { "cursor", new BsonDocument
                {
                    { "firstBatch", new BsonArray(documents) }, { "id", 0L },
                    { "ns", $"{database}.{command.GetElement(0).Value.AsString}" }
                }
            },
            { "ok", 1.0 }
        };

    private static IEnumerable<BsonDocument> Find(IEnumerable<BsonDocument> documents, BsonDocument command)
    {
        if (command.TryGetValue("filter", out var filter)) documents = documents.Where(d => Query.Matches(d, filter.AsBsonDocument));
        if (command.TryGetValue("sort", out var sort)) documents = Query.Sort(documents, sort.AsBsonDocument);
        if (command.TryGetValue("skip", out var skip)) documents = documents.Skip(skip.ToInt32());
        if (command.TryGetValue("limit", out var limit) && limit.ToInt32() != 0) documents = documents.Take(Math.Abs(limit.ToInt32()));
        if (command.TryGetValue("projection", out var projection)) documents = documents.Select(d => Query.Project(d, projection.AsBsonDocument));
        return documents.ToList();
    }

    private static IEnumerable<BsonDocument> Aggregate(IEnumerable<BsonDocument> documents, BsonArray pipeline)
    {
        foreach (var stage in pipeline.Select(s => s.AsBsonDocument.GetElement(0)))
        {
            // $count always yields one document, with 0 on empty input, whereas MongoDB outputs no
            // document for empty input.
            documents = stage.Name switch
            {
                "$match" => documents.Where(d => Query.Matches(d, stage.Value.AsBsonDocument)),
                "$sort" => Query.Sort(documents, stage.Value.AsBsonDocument),
                "$skip" => documents.Skip(stage.Value.ToInt32()),
                "$limit" => documents.Take(stage.Value.ToInt32()),
                "$project" => documents.Select(d => Query.Project(d, stage.Value.AsBsonDocument)),
                "$group" => Query.Group(documents, stage.Value.AsBsonDocument),
                "$count" => [new BsonDocument(stage.Value.AsString, documents.Count())],
                _ => throw new NotSupportedException($"Unrecognized pipeline stage name: '{stage.Name}'")
            };
        }
        return documents.ToList();
    }

    public void Dispose() => listener.Stop();

    public static void Main(string[] args)
    {
        using var server = new MongoServer(int.Parse(args[0]));
        Console.WriteLine($"MongoDB stand-in listening on {server.ConnectionString}");
        Thread.Sleep(Timeout.Infinite);
    }
}
