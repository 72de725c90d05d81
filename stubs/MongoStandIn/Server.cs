// A stand-in for a MongoDB server, to run and test this project where none can be installed: it speaks
// MongoDB's wire protocol on 127.0.0.1, keeps documents in memory per database and collection, and
// serves only the commands and operators that the project's calls send through the MongoDB driver.
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MongoStandIn
{
    /// <summary>
    /// The stand-in server: a listener on 127.0.0.1 and the collections in memory.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// Documents are kept only in memory and are lost when the process ends, unlike a MongoDB
        /// server, which stores them on disk.
        /// </summary>
        private readonly Dictionary<string, List<BsonDocument>> _collections = new Dictionary<string, List<BsonDocument>>();
        private int _lastId;

        /// <summary>
        /// Starts the stand-in on the port of the first argument (default 27017) and serves until stopped.
        /// </summary>
        public static async Task Main(string[] args)
        {
            var port = new Server().Start(args.Length > 0 ? int.Parse(args[0]) : 27017);
            Console.WriteLine($"MongoDB stand-in listening on 127.0.0.1:{port}");
            await Task.Delay(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening on 127.0.0.1 and the given port (0 takes a free one).
        /// </summary>
        /// <returns>The port listened on.</returns>
        public int Start(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client.GetStream()));
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        // Answers the handshake's OP_QUERY (2004) with an OP_REPLY (1), and each OP_MSG (2013) with an OP_MSG.
        private void Serve(NetworkStream stream)
        {
            var reader = new BinaryReader(stream);
            while (true)
            {
                var length = reader.ReadInt32();
                var requestId = reader.ReadInt32();
                reader.ReadInt32(); // responseTo
                var opCode = reader.ReadInt32();
                var message = new BinaryReader(new MemoryStream(reader.ReadBytes(length - 16)));
                message.ReadInt32(); // flags
                BsonDocument command = null;
                if (opCode == 2004)
                {
                    var database = ReadCString(message).Split('.')[0];
                    message.ReadInt64(); // numberToSkip, numberToReturn
                    command = ReadDocument(message);
                    command["$db"] = database;
                }
                while (opCode == 2013 && message.BaseStream.Position < message.BaseStream.Length)
                {
                    if (message.ReadByte() == 0)
                    {
                        command = ReadDocument(message);
                        continue;
                    }
                    var end = message.BaseStream.Position + message.ReadInt32();
                    var name = ReadCString(message);
                    var documents = new BsonArray();
                    while (message.BaseStream.Position < end)
                    {
                        documents.Add(ReadDocument(message));
                    }
                    command[name] = documents;
                }
                var reply = new BinaryWriter(new MemoryStream());
                reply.Write(0); // length, written last
                reply.Write(Interlocked.Increment(ref _lastId));
                reply.Write(requestId);
                reply.Write(opCode == 2004 ? 1 : 2013);
                reply.Write(0); // flags
                if (opCode == 2004)
                {
                    reply.Write(0L); // cursorID
                    reply.Write(0);  // startingFrom
                    reply.Write(1);  // numberReturned
                }
                else
                {
                    reply.Write((byte)0); // body section
                }
                BsonDocument response;
                try
                {
                    lock (_collections)
                    {
                        response = Execute(command);
                    }
                }
                catch (Exception e)
                {
                    // The error carries only ok and errmsg, whereas MongoDB also returns a numeric
                    // code and codeName.
                    response = new BsonDocument { { "ok", 0 }, { "errmsg", e.Message } };
                }
                reply.Write(response.ToBson());
                reply.Seek(0, SeekOrigin.Begin);
                reply.Write((int)reply.BaseStream.Length);
                stream.Write(((MemoryStream)reply.BaseStream).ToArray());
            }
        }

        private static string ReadCString(BinaryReader reader)
        {
            var bytes = new MemoryStream();
            for (var b = reader.ReadByte(); b != 0; b = reader.ReadByte())
            {
                bytes.WriteByte(b);
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        private static BsonDocument ReadDocument(BinaryReader reader)
        {
            var length = reader.ReadInt32();
            reader.BaseStream.Position -= 4;
            return BsonSerializer.Deserialize<BsonDocument>(reader.ReadBytes(length));
        }

        private BsonDocument Execute(BsonDocument command)
        {
            var name = command.GetElement(0).Name;
            var ns = $"{command["$db"]}.{command[0]}";
            var documents = _collections.GetValueOrDefault(ns) ?? new List<BsonDocument>();
            switch (name)
            {
                case "hello":
                case "isMaster":
                case "ismaster":
                    var connectionId = Interlocked.Increment(ref _lastId);
                    // A fixed handshake reply without fields such as maxBsonObjectSize or
                    // minWireVersion, which a MongoDB server reports.
                    return new BsonDocument { { "ismaster", true }, { "helloOk", true }, { "maxWireVersion", 21 }, { "connectionId", connectionId }, { "ok", 1 } };
                case "insert":
                    _collections[ns] = documents;
                    // A duplicate _id is stored a second time here, whereas MongoDB rejects it
                    // with a duplicate key error.
                    documents.AddRange(command["documents"].AsBsonArray.Select(d => d.AsBsonDocument));
                    return new BsonDocument { { "n", command["documents"].AsBsonArray.Count }, { "ok", 1 } };
                case "find":
                    var found = documents.Where(d => Matches(d, command.GetValue("filter", new BsonDocument()).AsBsonDocument));
                    // Sort, projection and skip are ignored, and the whole result comes back in
                    // the first batch with cursor id 0; MongoDB honours them and batches large
                    // results.
                    return Cursor(ns, command.Contains("limit") ? found.Take(command["limit"].ToInt32()) : found);
                case "aggregate":
                    IEnumerable<BsonDocument> result = documents;
                    foreach (var stage in command["pipeline"].AsBsonArray.Select(s => s.AsBsonDocument.GetElement(0)))
                    {
                        // Only $match and $limit are handled; MongoDB supports many more stages.
                        result = stage.Name switch
                        {
                            "$match" => result.Where(d => Matches(d, stage.Value.AsBsonDocument)).ToList(),
                            "$limit" => result.Take(stage.Value.ToInt32()).ToList(),
                            _ => throw new NotSupportedException($"Unrecognized pipeline stage name: '{stage.Name}'")
                        };
                    }
                    return Cursor(ns, result);
                case "findAndModify":
                    // Upsert and sort are ignored, so a missing document is never inserted, unlike
                    // in MongoDB.
                    var index = documents.FindIndex(d => Matches(d, command["query"].AsBsonDocument));
                    var before = index < 0 ? null : documents[index];
                    if (index >= 0)
                    {
                        documents[index] = Apply(before, command["update"].AsBsonDocument);
                    }
                    var value = command.GetValue("new", false).ToBoolean() && index >= 0 ? documents[index] : before;
                    return new BsonDocument { { "value", (BsonValue)value ?? BsonNull.Value }, { "ok", 1 } };
                case "update":
                    var matched = 0;
                    // Each statement changes at most one document even when multi is set, and
                    // nModified counts no-op updates, which MongoDB leaves out.
                    foreach (var update in command["updates"].AsBsonArray.Select(u => u.AsBsonDocument))
                    {
                        var at = documents.FindIndex(d => Matches(d, update["q"].AsBsonDocument));
                        if (at >= 0)
                        {
                            documents[at] = Apply(documents[at], update["u"].AsBsonDocument);
                            matched++;
                        }
                    }
                    return new BsonDocument { { "n", matched }, { "nModified", matched }, { "ok", 1 } };
                default:
                    throw new NotSupportedException($"no such command: '{name}'");
            }
        }

        private static BsonDocument Cursor(string ns, IEnumerable<BsonDocument> documents)
        {
            return new BsonDocument { { "cursor", new BsonDocument { { "firstBatch", new BsonArray(documents) }, { "id", 0L }, { "ns", ns } } }, { "ok", 1 } };
        }

        // A replacement keeps the document's _id; an update document applies its $inc.
        private static BsonDocument Apply(BsonDocument document, BsonDocument update)
        {
            if (!update.GetElement(0).Name.StartsWith('$'))
            {
                if (update.GetValue("_id", document["_id"]) != document["_id"])
                {
                    throw new InvalidOperationException("the (immutable) field '_id' was altered");
                }
                return new BsonDocument("_id", document["_id"]).Merge(update);
            }
            var updated = document.DeepClone().AsBsonDocument;
            foreach (var operation in update)
            {
                if (operation.Name != "$inc")
                {
                    throw new NotSupportedException($"Unknown modifier: {operation.Name}");
                }
                foreach (var field in operation.Value.AsBsonDocument)
                {
                    // The sum is stored as Int32 whatever the field's type, whereas MongoDB keeps
                    // long and double values.
                    updated[field.Name] = updated.GetValue(field.Name, 0).ToInt32() + field.Value.ToInt32();
                }
            }
            return updated;
        }

        // Equality (null also matches a missing field), or the operators $ne and $nin.
        private static bool Matches(BsonDocument document, BsonDocument filter)
        {
            return filter.All(condition =>
            {
                var value = document.GetValue(condition.Name, BsonNull.Value);
                if (condition.Value is BsonDocument operators && operators.ElementCount > 0 && operators.GetElement(0).Name.StartsWith('$'))
                {
                    return operators.All(operation => operation.Name switch
                    {
                        "$ne" => value != operation.Value,
                        "$nin" => !operation.Value.AsBsonArray.Contains(value),
                        _ => throw new NotSupportedException($"unknown operator: {operation.Name}")
                    });
                }
                return condition.Name.StartsWith('$') ? throw new NotSupportedException($"unknown top level operator: {condition.Name}") : value == condition.Value;
            });
        }
    }
}
