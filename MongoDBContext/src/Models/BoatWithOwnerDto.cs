using System.Collections.Generic;

namespace Models
{
    /// <summary>
    /// A boat with its active users, its owner's details and its port.
    /// </summary>
    public class BoatWithOwnerDto
    {
        /// <summary>The boat.</summary>
        public BoatModel Boat { get; set; }

        /// <summary>The active users of the boat.</summary>
        public List<UserModels> Users { get; set; }

        /// <summary>The boat's port.</summary>
        public Port Port { get; set; }

        /// <summary>The owner's user id.</summary>
        public string OwnerId { get; set; }

        /// <summary>The owner's full name.</summary>
        public string OwnerName { get; set; }

        /// <summary>The owner's e-mail address.</summary>
        public string OwnerEmail { get; set; }

        /// <summary>The owner's phone number.</summary>
        public string OwnerPhoneNumber { get; set; }
    }
}
