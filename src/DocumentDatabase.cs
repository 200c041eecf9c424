/*
 * Challenge steps that open a MongoDB connection from config settings, then use it to query or to
 * create and drop collections, and finally close it. The open step stores the client in a
 * challenge object slot, and every other step casts that slot back to a MongoClient, so the open
 * step must run first with the same connectionSlot. Each step reads the database name from config
 * again rather than sharing it. Only the open step catches failures, turning them into a finished
 * challenge with an error message.
 */
using MongoDB.Bson;
using MongoDB.Driver;

namespace DataTrek
{
    public class DocumentDatabaseConnectionOpen : ChallengeStep
    {
        public int connectionSlot = 0;

        public override bool Perform()
        {
            MongoClient client;

            // With mongo disabled the challenge ends with an error before any connection string is
            // built.
            if (!Config.GetBool("mongoEnabled"))
            {
                challenge.result = ChallengeResult.error;
                challenge.errorMessage = "Para jugar a esta misión debes habilitar el soporte para mongo DB en el fichero 'config.txt'.";
                challenge.state = ChallengeState.finished;
                return true;
            }
            string host = Config.Get("mongoHost");
            int port = Config.GetInt("mongoPort");
            string database = Config.Get("mongoDatabase");
            bool authEnabled = Config.GetBool("mongoAuthEnabled");
            string authUser = Config.Get("mongoAuthUser");
            string authPassword = Config.Get("mongoAuthPassword");
            // The user and password are escaped, so characters such as '@', ':' or '/' in them
            // cannot change where the connection string's parts begin and end.
            string authSection = authEnabled ? System.Uri.EscapeDataString(authUser) + ":" + System.Uri.EscapeDataString(authPassword) + "@" : "";
            string connectionString = "mongodb://" + authSection + host + ":" + port + "/";

            try
            {
                // The driver connects lazily, so a bad host or bad credentials only surface in the
                // collection round trip below, inside this try.
                client = new MongoClient(connectionString);

                IMongoDatabase mongoDB = client.GetDatabase(database);
                
                // A collection named "test" left behind by an earlier probe is dropped first, so
                // the create does not fail because it already exists.
                mongoDB.DropCollection("test");
                mongoDB.CreateCollection("test");
                mongoDB.DropCollection("test");
            }
            catch (System.Exception ex)
            {
                challenge.result = ChallengeResult.error;
                challenge.errorMessage = "No se ha podido establecer una conexión con mongoDB. Revisa las propiedades correspondientes en el fichero 'config.txt'.\nError: '" + ex.Message + "'.";
                challenge.state = ChallengeState.finished;
                return true;
            }

            // The client is stored only when the probe succeeded, and a dispose action is
            // registered with the challenge for it.
            challenge._SetObject(connectionSlot, client);
            challenge._AddDisposeAction(() => { client.Dispose(); client = null; });

            return true;
        }
    }

    public class DocumentDatabaseConnectionClose : ChallengeStep
    {
        public int connectionSlot = 0;

        public override bool Perform()
        {
            // The cast throws if the slot holds anything other than the client stored by the open
            // step.
            MongoClient client = (MongoClient)challenge._GetObject(connectionSlot);

            client.Dispose();

            return true;
        }
    }

    public class DocumentDatabaseFind : ChallengeStep
    {
        public int connectionSlot = 0;
        public int resultSlot = 0;
        public string collection;
        public string query;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            MongoClient client = (MongoClient)challenge._GetObject(connectionSlot);

            string database = Config.Get("mongoDatabase");
            var mongoCollection = client.GetDatabase(database).GetCollection<BsonDocument>(collection);
            // The query string is parsed as a JSON filter, for example "{ \"name\": \"x\" }";
            // ToList runs it and loads every matching document into memory.
            var results = mongoCollection.Find(query).ToList();

            challenge._SetObject(resultSlot, results);

            return true;
        }
    }

    /// <summary>
    /// Crea una colección dentro de la base de datos.
    /// </summary>
    public class DocumentDatabaseCreateCollection : ChallengeStep
    {
        public int connectionSlot = 0;
        public string collection;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            MongoClient client = (MongoClient)challenge._GetObject(connectionSlot);
            string database = Config.Get("mongoDatabase");
            IMongoDatabase mongoDB = client.GetDatabase(database);
                
            // Exceptions here are not caught, and creating a collection that already exists
            // throws.
            mongoDB.CreateCollection(collection);

            return true;
        }
    }

    /// <summary>
    /// Borra una colección dentro de la base de datos.
    /// </summary>
    public class DocumentDatabaseDeleteCollection : ChallengeStep
    {
        public int connectionSlot = 0;
        public string collection;

        /* Las acciones ------------------------------------- */

        public override bool Perform()
        {
            MongoClient client = (MongoClient)challenge._GetObject(connectionSlot);
            string database = Config.Get("mongoDatabase");
            IMongoDatabase mongoDB = client.GetDatabase(database);

            mongoDB.DropCollection(collection);

            return true;
        }
    }
}
