using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace Models
{
    /// <summary>
    /// A boat, with its owner, crew and home port.
    /// </summary>
    public class BoatModel
    {
        /// <summary>The boat's document id.</summary>
        [BsonId]
        public ObjectId _Id { get; set; }

        /// <summary>The user id of the boat's contact owner.</summary>
        public string OwnerId { get; set; }

        /// <summary>The user ids of the boat's crew, comma-separated.</summary>
        public string UsersId { get; set; }

        /// <summary>The port id of the boat's port.</summary>
        public string Region { get; set; }
    }
}
