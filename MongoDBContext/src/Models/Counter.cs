using MongoDB.Bson;

namespace Models
{
    /// <summary>
    /// A named sequence counter.
    /// </summary>
    public class Counter
    {
        /// <summary>The counter's document id.</summary>
        public ObjectId Id { get; set; }

        /// <summary>The counter's name.</summary>
        public string CounterName { get; set; }

        /// <summary>The counter's last value.</summary>
        public int SequenceValue { get; set; }
    }
}
