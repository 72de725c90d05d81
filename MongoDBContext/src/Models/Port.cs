using MongoDB.Bson;

namespace Models
{
    /// <summary>
    /// A port that boats belong to.
    /// </summary>
    public class Port
    {
        /// <summary>The port's document id.</summary>
        public ObjectId Id { get; set; }

        /// <summary>The port's id, as a boat's region names it.</summary>
        public string PortId { get; set; }
    }
}
