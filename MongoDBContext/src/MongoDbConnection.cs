/*
 * Opens a MongoDB client from a connection string and exposes typed handles to named collections
 * in one fixed database. The constructor runs first: it creates the client and selects the
 * database. Each property then asks that database for a collection on every read, so callers get a
 * collection mapped to a model type without knowing its name. Nothing is queried or written here;
 * all reads and writes happen on the returned collections.
 */
using MongoDB.Driver;
using Models;

namespace MongoDBContext
{
    public class MongoDbConnection
    {
        /// <summary>
        /// Set once in the constructor and shared by every collection property below.
        /// </summary>
        private readonly IMongoDatabase _database = null;
        private readonly IMongoClient client;
        public MongoDbConnection(string connectionString)
        {
            client = new MongoClient(connectionString);
            // The database name is fixed here, so the connection string selects the server and
            // credentials but not which database is used; GetDatabase itself does not contact the
            // server.
            _database = client.GetDatabase("DSM_DORSAVEL");
        }
        public IMongoCollection<UserModels> _usersCollection
        {
            get
            {
                // Each read calls GetCollection again rather than caching a handle. MongoDB
                // collection names are case-sensitive, so these literals must match the stored
                // names exactly.
                return _database.GetCollection<UserModels>("USER");
            }
        }
        public IMongoCollection<Role> roles
        {
            get
            {
                return _database.GetCollection<Role>("ROLE");
            }
        }
        public IMongoCollection<EmailConfiguration> EmailConfig
        {
            get
            {
                return _database.GetCollection<EmailConfiguration>("EMAILCONFIG");
            }
        }
        public IMongoCollection<BoatModel> boatmodel
        {
            get
            {
                return _database.GetCollection<BoatModel>("BOAT");
            }
        }
        public IMongoCollection<Country> Countries
        {
            get
            {
                return _database.GetCollection<Country>("COUNTRIES");
            }
        }
        public IMongoCollection<State> States
        {
            get
            {
                return _database.GetCollection<State>("STATES");
            }
        }
        public IMongoCollection<Port> Ports
        {
            get
            {
                return _database.GetCollection<Port>("PORTS");
            }
        }
        public IMongoCollection<Group> Groups
        {
            get
            {
                // Singular like USER and ROLE, while COUNTRIES, STATES and PORTS are plural; use
                // each literal as written.
                return _database.GetCollection<Group>("GROUP");
            }
        }
        public IMongoCollection<KeepAliveData> KeepAlivedata
        {
            get
            {
                return _database.GetCollection<KeepAliveData>("KEEPALIVEDATA");
            }
        }
        public IMongoCollection<DeviceData> deviceData
        {
            get
            {
                return _database.GetCollection<DeviceData>("DEVICEDATA");
            }
        }
        public IMongoCollection<AlertEventData> Alertdata
        {
            get
            {
                return _database.GetCollection<AlertEventData>("ALERTS");
            }
        }
        public IMongoCollection<EventData> Eventdata
        {
            get
            {
                return _database.GetCollection<EventData>("EVENTS");
            }
        }
        public IMongoCollection<SubscriptionModel> Subscriptiondata
        {
            get
            {
                return _database.GetCollection<SubscriptionModel>("SUBSCRIPTION");
            }
        }
        public IMongoCollection<NotificationData> NotificationData
        {
            get
            {
                return _database.GetCollection<NotificationData>("NOTIFICATION");
            }
        }
        public IMongoCollection<TableReceivedMessage> recievedmessagedata
        {
            get
            {
                // Mixed-case, unlike most names here. The same TableReceivedMessage type is also
                // mapped to SOSNOTIFICATIONS below, so both collections hold documents of one
                // shape.
                return _database.GetCollection<TableReceivedMessage>("ReceivedMessages");
            }
        }
        public IMongoCollection<TableReceivedMessage> sosNotification
        {
            get
            {
                return _database.GetCollection<TableReceivedMessage>("SOSNOTIFICATIONS");
            }
        }
        public IMongoCollection<ForwardMessageDataDTO> OutgoingMessages
        {
            get
            {
                // Mapped to the DTO type, while forwardMessageData below uses ForwardMessageData
                // on a separate collection.
                return _database.GetCollection<ForwardMessageDataDTO>("OUTGOINGSOSALERTS");
            }
        }
        public IMongoCollection<ForwardMessageData> forwardMessageData
        {
            get
            {
                return _database.GetCollection<ForwardMessageData>("ForwardMessages");
            }
        }
    }
}
