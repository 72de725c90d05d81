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
        /// Opens the given database on the server of the connection string.
        /// </summary>
        /// <param name="connectionString">The MongoDB connection string.</param>
        /// <param name="database">The name of the database.</param>
        public MongoConnection(string connectionString, string database)
        {
            _database = new MongoClient(connectionString).GetDatabase(database);
        }

        /// <summary>
        /// Gets the collection named after the document type.
        /// </summary>
        /// <typeparam name="T">The document type.</typeparam>
        /// <returns>The collection of documents of that type.</returns>
        public IMongoCollection<T> GetCollection<T>()
        {
            return _database.GetCollection<T>(typeof(T).Name);
        }
    }
}
