// STAND-IN, NOT THE REAL THING: a small in-memory replacement for a MongoDB server, for the
// document database mission (DD1) on machines where no MongoDB server can be had. It listens on
// 127.0.0.1:27017 unless told otherwise (arguments: host port), keeps its databases only in
// memory, and speaks just the part of the wire protocol that the official driver uses for what
// the game and a player call: the handshake, create, drop, insert, find and update with equality
// filters and $set. Anything else is answered with an error that names the command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

namespace MongoStandIn
{
    public static class Program
    {
        const int OpReply = 1;
        const int OpQuery = 2004;
        const int OpMsg = 2013;

        // database name -> collection name -> documents
        static readonly Dictionary<string, Dictionary<string, List<BsonDocument>>> databases = new Dictionary<string, Dictionary<string, List<BsonDocument>>>();
        static int nextConnectionId;
        static int nextRequestId;

        public static void Main(string[] args)
        {
            IPAddress address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            int port = args.Length > 1 ? int.Parse(args[1]) : 27017;
            TcpListener listener = new TcpListener(address, port);
            listener.Start();
            Console.WriteLine("MongoDB stand-in listening on " + address + ":" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                int connectionId = Interlocked.Increment(ref nextConnectionId);
                Task.Run(() => Serve(client, connectionId));
            }
        }

        static void Serve(TcpClient client, int connectionId)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                BinaryReader reader = new BinaryReader(stream);
                try
                {
                    while (true)
                    {
                        int length = reader.ReadInt32();
                        int requestId = reader.ReadInt32();
                        reader.ReadInt32(); // responseTo
                        int opCode = reader.ReadInt32();
                        byte[] body = reader.ReadBytes(length - 16);
                        byte[] reply;
                        if (opCode == OpQuery)
                            reply = ReplyToQuery(body, requestId, connectionId);
                        else if (opCode == OpMsg)
                            reply = ReplyToMessage(body, requestId, connectionId);
                        else
                            throw new InvalidDataException("Unsupported opcode " + opCode);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (EndOfStreamException)
                {
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// OP_QUERY, which the driver only sends for the first hello of a connection.
        /// </summary>
        static byte[] ReplyToQuery(byte[] body, int requestId, int connectionId)
        {
            using BinaryReader reader = new BinaryReader(new MemoryStream(body));
            reader.ReadInt32(); // flags
            ReadCString(reader); // full collection name, admin.$cmd
            reader.ReadInt32(); // numberToSkip
            reader.ReadInt32(); // numberToReturn
            BsonDocument command = ReadDocument(reader);
            BsonDocument answer = Execute(command, new Dictionary<string, List<BsonDocument>>(), connectionId);

            MemoryStream output = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(output);
            writer.Write(0); // responseFlags
            writer.Write(0L); // cursorID
            writer.Write(0); // startingFrom
            writer.Write(1); // numberReturned
            writer.Write(answer.ToBson());
            return Frame(output.ToArray(), requestId, OpReply);
        }

        /// <summary>
        /// OP_MSG: a body document, and document sequences (kind 1) such as insert's documents.
        /// </summary>
        static byte[] ReplyToMessage(byte[] body, int requestId, int connectionId)
        {
            using BinaryReader reader = new BinaryReader(new MemoryStream(body));
            uint flags = reader.ReadUInt32();
            long end = body.Length - ((flags & 1) != 0 ? 4 : 0); // checksum present
            BsonDocument command = null;
            Dictionary<string, List<BsonDocument>> sequences = new Dictionary<string, List<BsonDocument>>();
            while (reader.BaseStream.Position < end)
            {
                byte kind = reader.ReadByte();
                if (kind == 0)
                {
                    command = ReadDocument(reader);
                }
                else
                {
                    long start = reader.BaseStream.Position;
                    int size = reader.ReadInt32();
                    string identifier = ReadCString(reader);
                    List<BsonDocument> documents = new List<BsonDocument>();
                    while (reader.BaseStream.Position < start + size)
                        documents.Add(ReadDocument(reader));
                    sequences[identifier] = documents;
                }
            }
            BsonDocument answer = Execute(command, sequences, connectionId);

            MemoryStream output = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(output);
            writer.Write(0); // flagBits
            writer.Write((byte)0);
            writer.Write(answer.ToBson());
            return Frame(output.ToArray(), requestId, OpMsg);
        }

        static byte[] Frame(byte[] body, int responseTo, int opCode)
        {
            MemoryStream output = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(output);
            writer.Write(16 + body.Length);
            writer.Write(Interlocked.Increment(ref nextRequestId));
            writer.Write(responseTo);
            writer.Write(opCode);
            writer.Write(body);
            return output.ToArray();
        }

        static BsonDocument ReadDocument(BinaryReader reader)
        {
            int size = reader.ReadInt32();
            reader.BaseStream.Position -= 4;
            return BsonSerializer.Deserialize<BsonDocument>(reader.ReadBytes(size));
        }

        static string ReadCString(BinaryReader reader)
        {
            List<byte> bytes = new List<byte>();
            for (byte b = reader.ReadByte(); b != 0; b = reader.ReadByte())
                bytes.Add(b);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        static BsonDocument Execute(BsonDocument command, Dictionary<string, List<BsonDocument>> sequences, int connectionId)
        {
            string name = command.GetElement(0).Name;
            string databaseName = command.GetValue("$db", "admin").AsString;
            lock (databases)
            {
                if (!databases.TryGetValue(databaseName, out Dictionary<string, List<BsonDocument>> database))
                    databases[databaseName] = database = new Dictionary<string, List<BsonDocument>>();
                switch (name.ToLowerInvariant())
                {
                    case "hello":
                    case "ismaster":
                        // No topologyVersion and no logicalSessionTimeoutMinutes: the driver then
                        // neither streams its monitoring nor sends sessions.
                        return new BsonDocument
                        {
                            { "ismaster", true },
                            { "isWritablePrimary", true },
                            { "helloOk", true },
                            { "maxBsonObjectSize", 16 * 1024 * 1024 },
                            { "maxMessageSizeBytes", 48000000 },
                            { "maxWriteBatchSize", 100000 },
                            { "localTime", DateTime.UtcNow },
                            { "minWireVersion", 0 },
                            { "maxWireVersion", 21 },
                            { "connectionId", connectionId },
                            { "ok", 1.0 }
                        };
                    case "ping":
                    case "endsessions":
                        return Ok();
                    case "buildinfo":
                        // The version here is fixed, whereas a real MongoDB server reports the
                        // version it actually runs.
                        return new BsonDocument { { "version", "7.0.0" }, { "versionArray", new BsonArray { 7, 0, 0, 0 } }, { "ok", 1.0 } };
                    case "create":
                        if (database.ContainsKey(command[name].AsString))
                            return Error("Collection " + databaseName + "." + command[name].AsString + " already exists.", 48, "NamespaceExists");
                        database[command[name].AsString] = new List<BsonDocument>();
                        return Ok();
                    case "drop":
                        database.Remove(command[name].AsString);
                        return Ok();
                    case "insert":
                        return Insert(Collection(database, command[name].AsString), Documents(command, sequences, "documents"));
                    case "find":
                        return Find(databaseName, command, Collection(database, command[name].AsString));
                    case "update":
                        return Update(Collection(database, command[name].AsString), Documents(command, sequences, "updates"));
                    case "getmore":
                        // This always sends an empty final batch with cursor id 0. It holds up
                        // because find here puts every match in its first batch, while a real
                        // server splits large results into batches and serves the rest through
                        // getMore.
                        return new BsonDocument { { "cursor", new BsonDocument { { "nextBatch", new BsonArray() }, { "id", 0L }, { "ns", databaseName + "." + command.GetValue("collection", "").AsString } } }, { "ok", 1.0 } };
                    case "killcursors":
                        // Every listed cursor is reported as killed without being looked up. A
                        // real server also sorts cursors into not found, alive and unknown.
                        return new BsonDocument { { "cursorsKilled", command.GetValue("cursors", new BsonArray()) }, { "ok", 1.0 } };
                    default:
                        return Error("no such command: '" + name + "' (this MongoDB stand-in does not run it)", 59, "CommandNotFound");
                }
            }
        }

        static BsonDocument Ok()
        {
            return new BsonDocument("ok", 1.0);
        }

        static BsonDocument Error(string message, int code, string codeName)
        {
            return new BsonDocument { { "ok", 0.0 }, { "errmsg", message }, { "code", code }, { "codeName", codeName } };
        }

        /// <summary>
        /// A collection springs into being when first written, as in MongoDB.
        /// </summary>
        static List<BsonDocument> Collection(Dictionary<string, List<BsonDocument>> database, string name)
        {
            if (!database.TryGetValue(name, out List<BsonDocument> documents))
                database[name] = documents = new List<BsonDocument>();
            return documents;
        }

        /// <summary>
        /// The command's array argument, sent either in the body or as a document sequence.
        /// </summary>
        static List<BsonDocument> Documents(BsonDocument command, Dictionary<string, List<BsonDocument>> sequences, string field)
        {
            if (sequences.TryGetValue(field, out List<BsonDocument> documents))
                return documents;
            return command[field].AsBsonArray.Select(value => value.AsBsonDocument).ToList();
        }

        /// <summary>
        /// An empty filter matches everything; otherwise every top-level field must be equal.
        /// </summary>
        static bool Matches(BsonDocument document, BsonDocument filter)
        {
            // Each filter value is compared as a plain value, so an operator such as $gt or a
            // dotted path is taken literally. MongoDB instead evaluates operators and walks into
            // embedded documents.
            return filter.All(element => document.TryGetValue(element.Name, out BsonValue value) && value.Equals(element.Value));
        }

        static BsonDocument Insert(List<BsonDocument> collection, List<BsonDocument> documents)
        {
            // Documents are stored as sent: no _id is added and repeated ids are not checked. A
            // MongoDB server adds a missing _id and rejects a repeated one with a duplicate key
            // error.
            collection.AddRange(documents.Select(document => document.DeepClone().AsBsonDocument));
            return new BsonDocument { { "n", documents.Count }, { "ok", 1.0 } };
        }

        static BsonDocument Find(string databaseName, BsonDocument command, List<BsonDocument> collection)
        {
            // Only filter and limit are read here, so sort, skip and projection are ignored.
            // MongoDB applies all of them.
            BsonDocument filter = command.GetValue("filter", new BsonDocument()).AsBsonDocument;
            IEnumerable<BsonDocument> found = collection.Where(document => Matches(document, filter));
            int limit = Math.Abs(command.GetValue("limit", 0).ToInt32());
            if (limit > 0)
                found = found.Take(limit);
            BsonArray batch = new BsonArray(found.Select(document => document.DeepClone()));
            return new BsonDocument
            {
                { "cursor", new BsonDocument { { "firstBatch", batch }, { "id", 0L }, { "ns", databaseName + "." + command[0].AsString } } },
                { "ok", 1.0 }
            };
        }

        /// <summary>
        /// Each update statement sets the fields of its $set on the documents its filter matches:
        /// the first one, or all of them when multi is true.
        /// </summary>
        static BsonDocument Update(List<BsonDocument> collection, List<BsonDocument> updates)
        {
            int matched = 0, modified = 0;
            foreach (BsonDocument update in updates)
            {
                BsonDocument change = update["u"].AsBsonDocument;
                // This accepts only a lone $set, while MongoDB also accepts other update operators
                // and replacement documents.
                if (change.ElementCount != 1 || change.GetElement(0).Name != "$set")
                    return Error("this MongoDB stand-in only updates with $set", 9, "FailedToParse");
                List<BsonDocument> targets = collection.Where(document => Matches(document, update["q"].AsBsonDocument)).ToList();
                // The upsert flag is ignored, so a statement that matches nothing inserts nothing.
                // MongoDB with upsert true would insert a document.
                if (!update.GetValue("multi", false).ToBoolean())
                    targets = targets.Take(1).ToList();
                foreach (BsonDocument target in targets)
                {
                    matched++;
                    bool changed = false;
                    foreach (BsonElement element in change["$set"].AsBsonDocument)
                    {
                        changed |= !target.TryGetValue(element.Name, out BsonValue old) || !old.Equals(element.Value);
                        target[element.Name] = element.Value;
                    }
                    if (changed)
                        modified++;
                }
            }
            return new BsonDocument { { "n", matched }, { "nModified", modified }, { "ok", 1.0 } };
        }
    }
}
