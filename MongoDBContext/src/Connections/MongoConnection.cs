using MongoDB.Driver;

namespace MongoDBContext.Connections
{
    /// <summary>
    /// A connection to one database of a MongoDB server.
    /// </summary>
    public class MongoConnection
    {
        private readonly IMongoDatabase _database;

        /// <summary>
        /// Opens the named database on the server of the connection string.
        /// </summary>
        public MongoConnection(string connectionString, string database)
        {
            // Each instance creates its own MongoClient.
            _database = new MongoClient(connectionString).GetDatabase(database);
        }

        /// <summary>
        /// Gets the collection named after the document type.
        /// </summary>
        public IMongoCollection<T> GetCollection<T>()
        {
            // The collection name is the type name, so Counter documents are read from the
            // "Counter" collection.
            return _database.GetCollection<T>(typeof(T).Name);
        }
    }
}
