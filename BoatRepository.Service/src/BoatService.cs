using Microsoft.Extensions.Configuration;
using Models;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using MongoDBContext.Connections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BoatRepository.Service
{
    public partial class BoatService : IBoatService
    {

        /// <summary>
        /// Generates a unique boat ID.
        /// </summary>
        /// <returns>A unique boat ID.</returns>
        public async Task<string> GenerateUniqueBoatId()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("DefaultConnection");
                var database = _configuration.GetConnectionString("database");

                var mongoConnection = new MongoConnection(connectionString, database);
                var counterCollection = mongoConnection.GetCollection<Counter>();

                var builder = Builders<Counter>.Update;
                var update = builder.Inc(x => x.SequenceValue, 1);  // Increment the sequence value
                // The $inc and the read are one atomic server operation, so concurrent calls get
                // distinct values. There is no upsert, so without a "boatCounter" document,
                // counter is null.
                var counter = await counterCollection.FindOneAndUpdateAsync(
                    filter: Builders<Counter>.Filter.Eq(x => x.CounterName, "boatCounter"),
                    update: update,
                    options: new FindOneAndUpdateOptions<Counter> { ReturnDocument = ReturnDocument.After });

                // D5 pads to at least five digits and never truncates: 42 gives "00042", and
                // 123456 stays "123456".
                string paddedString = counter.SequenceValue.ToString("D5");  // If boatCounter is 0, then BoatId will be 00/{last 2 digits of current year}/00001
                // Characters 2 and 3 of the local-time year, so the year part follows the server's
                // clock.
                string boatID = $"00/{DateTime.Now.Year.ToString()[2..4]}/{paddedString}";

                return boatID;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Updates the active boats based on the user ID in the database.
        /// </summary>
        /// <param name="boatId">The ID used for retrieving boat data from the database.</param>
        /// <param name="boatModel">The boat information to be updated in the database.</param>
        /// <param name="updatedUserId">The ID of the user sending the boat update request.</param>
        /// <returns> boat details as they were before the update </returns>
        public async Task<BoatModel> UpdateActiveBoatAsync(string boatId, BoatModel boatModel, string updatedUserId)
        {
            // boatId must be the 24-hex-digit ObjectId of a stored boat whose owner and port
            // exist, because existingBoat is used without a check. The writes are separate calls
            // without a transaction, so an exception partway keeps the earlier ones.
            try
            {
                // Get all active user IDs associated with the boat
                var existingBoat = await GetBoatWithOwner(boatId);

                // Get the user ID of the boat contact owner
                var ownerUserId = boatModel.OwnerId;

                // Get the incoming user IDs encoded in the boat model
                var incomingUserIds = boatModel.UsersId.Split(',').Select(id => id.Trim()).ToList();

                // Find the users that are neither the owner nor among the incoming users
                var usersToUpdate = await _mongoDbContext._usersCollection.Find(u => u.UserId != ownerUserId && !incomingUserIds.Contains(u.UserId)).ToListAsync();

                // Entries must equal boatId whole, so boat "B1" is not found in "B10". The match
                // runs in memory because BoatID is one comma-joined string.
                if (usersToUpdate != null)
                {
                    // Match the boatID with an array of comma-separated BoatIds in the usersToUpdate
                    usersToUpdate = usersToUpdate.Where(x => x.BoatID != null && x.BoatID.Split(',', StringSplitOptions.RemoveEmptyEntries)
                                    .Contains(boatId)).ToList();

                    foreach (var user in usersToUpdate)
                    {
                        // Convert the BoatID field to a list of values
                        var boatIds = user.BoatID.Split(',').Where(id => id != boatId).ToList();

                        // Join the values back into a comma-separated string
                        user.BoatID = string.Join(",", boatIds);

                        // Removing the last id leaves "", not null: "B1" gives "", and "B1,B2"
                        // gives "B2".
                        if (string.IsNullOrEmpty(user.BoatID))
                        {
                            user.IsActive = false;  // If user does not have any boats, mark user InActive
                        }

                        await _mongoDbContext._usersCollection.ReplaceOneAsync(u => u.Id == user.Id, user);  // Update user
                    }
                }

                // Handle the removed crew by marking them inactive when they have no boat left
                for (int i = existingBoat.Users.Count - 1; i >= 0; i--)
                {
                    // Without this, the replace below would write back the BoatID loaded before
                    // the first loop and undo its removal.
                    var user = usersToUpdate.Find(u => u.Id == existingBoat.Users[i].Id) ?? existingBoat.Users[i];  // The copy the first loop updated, if any

                    if (!incomingUserIds.Contains(user.UserId))
                    {
                        if (user.BoatID == null)  // If there are other boats associated with the user, do not set to inactive
                        {
                            user.IsActive = false;
                        }
                        await _mongoDbContext._usersCollection.ReplaceOneAsync(u => u.Id == user.Id, user);
                    }
                    else // Check for already existing user
                    {
                        // Only newcomers go on to the next step. Remove drops one occurrence, so
                        // an id listed twice still goes on once.
                        incomingUserIds.Remove(user.UserId); // Remove existing user
                    }
                }

                // Add the boat to each remaining incoming user and reactivate them
                var updateTasks = incomingUserIds.Select(async uId =>
                {
                    // These run concurrently under Task.WhenAll, each on its own user; ids
                    // matching no user are skipped.
                    var newUser = await _mongoDbContext._usersCollection.Find(u => u.UserId == uId).FirstOrDefaultAsync();

                    if (newUser != null)
                    {
                        // Add new user to a boat if not already exists
                        if (newUser.BoatID == null)
                        {
                            newUser.BoatID = boatId;
                        }
                        else if (!newUser.BoatID.Contains(boatId))
                        {
                            newUser.BoatID = newUser.BoatID + "," + boatId;
                        }

                        // Force the user to get reactivated even if inactive
                        if (!newUser.IsActive)
                        {
                            newUser.IsActive = true;
                        }

                        await _mongoDbContext._usersCollection.ReplaceOneAsync(u => u.Id == newUser.Id, newUser);
                    }
                });
                await Task.WhenAll(updateTasks);

                // Check if boat contact owners are different and change roles accordingly
                if (existingBoat.OwnerId != ownerUserId)
                {
                    // Promote the new contact owner
                    var ContactOwner = await _mongoDbContext._usersCollection.Find(u => u.UserId == ownerUserId).FirstOrDefaultAsync();
                    // Both owners are reloaded rather than reused, so they carry the crew changes
                    // written above.
                    if (ContactOwner != null)
                    {
                        // BoatID "B1" with boat B2 gives "B1,B2"; a null BoatID gives the boat id
                        // alone.
                        ContactOwner.BoatID = ContactOwner.BoatID == null ? boatId : ContactOwner.BoatID.Contains(boatId) ? ContactOwner.BoatID : ContactOwner.BoatID + "," + boatId;  // Keep the owner's other boats
                        ContactOwner.IsAdmin = 1; // Add admin access with a boat
                        ContactOwner.IsActive = true;
                        // RoleId must not be null. Remove drops only the first match, so "4,4"
                        // keeps one "4".
                        var ownerRoleIds = ContactOwner.RoleId.Split(',').Select(id => id.Trim()).ToList();

                        // Remove specific access if role exists
                        ownerRoleIds.Remove("4"); // Remove crew access
                        ownerRoleIds.Remove("5"); // Remove request access
                        ownerRoleIds.Remove("2"); // Remove dayworker
                        // And to remove any new/existing admin roleIds in-case role changes into new contact
                        ownerRoleIds.Remove("9");  // Remove landmarks access
                        ownerRoleIds.Remove("10"); // Remove forms access

                        ContactOwner.RoleId = string.Join(",", ownerRoleIds);

                        await _mongoDbContext._usersCollection.ReplaceOneAsync(u => u.Id == ContactOwner.Id, ContactOwner);
                    }

                    // Demote the old owner of the boat to crew
                    var oldOwner = await _mongoDbContext._usersCollection.Find(u => u.UserId == existingBoat.OwnerId).FirstOrDefaultAsync();

                    if (oldOwner != null)
                    {
                        // Add default crew access with a boat
                        var oldUserRoleIds = oldOwner.RoleId.Split(',').Select(id => id.Trim()).ToList();
                        oldUserRoleIds.Remove("1"); // Remove contact access
                        oldUserRoleIds.Remove("0"); // Remove super admin access - if any
                        oldUserRoleIds.Remove("9"); // Remove landmarks access - if any
                        oldUserRoleIds.Remove("10"); // Remove forms access - if any

                        // "1,9" becomes "4", and "1,4" stays "4". BoatID and IsActive are left
                        // alone, so the old owner stays on the boat as crew.
                        if (!oldUserRoleIds.Contains("4"))
                        {
                            oldUserRoleIds.Add("4");
                        }
                        oldOwner.RoleId = string.Join(",", oldUserRoleIds);
                        oldOwner.IsAdmin = 0; // Remove admin access 

                        await _mongoDbContext._usersCollection.ReplaceOneAsync(u => u.Id == oldOwner.Id, oldOwner);  // Replace owner with crew
                    }
                }

                // To remove boat owner's roleIDs "5" - New User - if any existing
                if(updatedUserId != null)
                {
                    // Activate the updating user and drop their request access
                    var updatingUser = await _mongoDbContext._usersCollection.Find(u => u.UserId == updatedUserId).FirstOrDefaultAsync();
                    // Reloaded after the owner steps, so if this user is also an owner, those role
                    // changes survive and only "5" goes.
                    if (updatingUser != null)
                    {
                        updatingUser.IsActive = true;
                        var ownerRoleIds = updatingUser.RoleId.Split(',').Select(id => id.Trim()).ToList();

                        // Remove specific access if role exists
                        ownerRoleIds.Remove("5");  // Remove request access

                        updatingUser.RoleId = string.Join(",", ownerRoleIds);

                        await _mongoDbContext._usersCollection.ReplaceOneAsync(u => u.Id == updatingUser.Id, updatingUser);
                    }
                }

                // Replace the boat document with the updated information
                var result = await _mongoDbContext.boatmodel.FindOneAndReplaceAsync(b => b._Id == ObjectId.Parse(boatId), boatModel);

                // The driver returns the document as it was before the replace by default, or null
                // when no boat has this id. boatModel._Id must equal boatId, as MongoDB rejects a
                // replacement that changes _id.
                return result;

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Retrieves the boat details along with the owner information from the database based on the provided boat ID.
        /// </summary>
        /// <param name="boatId">The boat ID.</param>
        /// <returns>Returns the boat with its active users, owner details and port.</returns>
        public async Task<BoatWithOwnerDto> GetBoatWithOwner(string boatId)
        {
            try
            {
                var boat = await _mongoDbContext.boatmodel
                    .AsQueryable()
                    .Where(x => x._Id == ObjectId.Parse(boatId))
                    .FirstOrDefaultAsync();

                if (boat == null) return null;

                // Filtered in memory since BoatID is a comma-joined string; entries are trimmed,
                // so "B1, B2" lists B2.
                var users = await _mongoDbContext._usersCollection.Find(u => u.IsActive == true && u.BoatID != null)
                          .ToListAsync();

                var filteredUsers = users.Where(user =>
                    user.BoatID.Split(',')
                    .Select(id => id.Trim())
                    .Contains(boatId)
                ).ToList();

                var owner = await _mongoDbContext._usersCollection.Find(u => u.UserId == boat.OwnerId).FirstOrDefaultAsync();
                // A port whose PortId equals Region must exist: First throws
                // InvalidOperationException when there is none and takes the first of several. The
                // owner must exist too.
                var ports = await _mongoDbContext.Ports.Find(p => p.PortId == boat.Region).ToListAsync();

                var result = new BoatWithOwnerDto
                {
                    Boat = boat,
                    Users = filteredUsers,
                    Port = ports.First(),
                    OwnerId = owner.UserId,
                    OwnerName = $"{owner.FirstName} {owner.LastName}",
                    OwnerEmail = owner.Email,
                    OwnerPhoneNumber = owner.PhoneNumber
                };

                return result;
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
