using MongoDB.Bson;

namespace Models
{
    /// <summary>
    /// A user of the service: an owner or a crew member of boats.
    /// </summary>
    public class UserModels
    {
        /// <summary>The user's document id.</summary>
        public ObjectId Id { get; set; }

        /// <summary>The user's id.</summary>
        public string UserId { get; set; }

        /// <summary>The ids of the user's boats, comma-separated.</summary>
        public string BoatID { get; set; }

        /// <summary>Whether the user is active.</summary>
        public bool IsActive { get; set; }

        /// <summary>1 when the user has admin access with a boat, else 0.</summary>
        public int IsAdmin { get; set; }

        /// <summary>The user's role ids, comma-separated.</summary>
        public string RoleId { get; set; }

        /// <summary>The user's first name.</summary>
        public string FirstName { get; set; }

        /// <summary>The user's last name.</summary>
        public string LastName { get; set; }

        /// <summary>The user's e-mail address.</summary>
        public string Email { get; set; }

        /// <summary>The user's phone number.</summary>
        public string PhoneNumber { get; set; }
    }
}
