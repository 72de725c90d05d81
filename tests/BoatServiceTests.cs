using BoatRepository.Service;
using Microsoft.Extensions.Configuration;
using Models;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDBContext;
using MongoDBContext.Connections;
using MongoStandIn;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BoatRepository.Tests
{
    /// <summary>
    /// Tests of BoatService on MongoDbConnection, each on a stand-in server of its own.
    /// </summary>
    public class BoatServiceTests
    {
        /// <summary>
        /// Port 0 lets the listener pick a free port, which is then put into the connection string.
        /// </summary>
        private readonly string _connectionString = $"mongodb://127.0.0.1:{new Server().Start(0)}";
        private readonly string _boatId = ObjectId.GenerateNewId().ToString();
        private readonly MongoDbConnection _db;
        private readonly BoatService _service;

        /// <summary>Starts a stand-in server for the service.</summary>
        public BoatServiceTests()
        {
            _db = new MongoDbConnection(_connectionString);
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:DefaultConnection"] = _connectionString,
                ["ConnectionStrings:database"] = "DSM_DORSAVEL"
            }).Build();
            _service = new BoatService(configuration, _db);
        }

        /// <summary>New boat ids.</summary>
        [Fact]
        public async Task GenerateUniqueBoatId_CountsOnFromTheBoatCounter()
        {
            // The other counter at 7 must not affect the result. The boat counter at 0 should give
            // sequence 1 and then 2.
            await new MongoConnection(_connectionString, "DSM_DORSAVEL").GetCollection<Counter>().InsertManyAsync(new[]
            {
                new Counter { CounterName = "otherCounter", SequenceValue = 7 },
                new Counter { CounterName = "boatCounter", SequenceValue = 0 }
            });

            var year = DateTime.Now.ToString("yy");
            Assert.Equal($"00/{year}/00001", await _service.GenerateUniqueBoatId());
            Assert.Equal($"00/{year}/00002", await _service.GenerateUniqueBoatId());
        }

        /// <summary>The boat with its owner, port and active users; null for an unknown boat.</summary>
        [Fact]
        public async Task GetBoatWithOwner_ReturnsBoatOwnerActiveCrewAndPort()
        {
            // U2 lists the boat after ", ", U3 is inactive, U4 lists only another boat, and U5 has
            // no boats.
            await SeedAsync(User("U1", _boatId), User("U2", $"other, {_boatId}"), User("U3", _boatId, isActive: false), User("U4", "other"), User("U5", null));

            var result = await _service.GetBoatWithOwner(_boatId);

            Assert.Equal("U1,U2,U3,U4", result.Boat.UsersId);
            // Only active users whose BoatID includes the boat are expected. U4 is in the boat's
            // UsersId but is excluded.
            Assert.Equal(new[] { "U1", "U2" }, result.Users.Select(u => u.UserId));
            // P2 is seeded ahead of P1, so the port must be found by the boat's Region and not
            // simply taken as the first document.
            Assert.Equal("P1", result.Port.PortId);
            Assert.Equal(("U1", "U1 Doe", "U1@boats.test", "555-U1"), (result.OwnerId, result.OwnerName, result.OwnerEmail, result.OwnerPhoneNumber));
            Assert.Null(await _service.GetBoatWithOwner(ObjectId.GenerateNewId().ToString()));
        }

        /// <summary>Crew and owner changes; the boat as it was comes back.</summary>
        [Fact]
        public async Task UpdateActiveBoatAsync_MovesCrewAndOwnerRoles()
        {
            await SeedAsync(User("U1", _boatId, "1,0,9,10,7"), User("U2", _boatId), User("U3", $"other,{_boatId}", "4,5,2,9,10,3"),
                User("U4", $"{_boatId},other"), User("U5", null, "5,6", isActive: false));

            // U3 becomes the owner in place of U1. U2 and U4 leave the crew, and U5 joins it.
            var before = await _service.UpdateActiveBoatAsync(_boatId, Boat("U3", "U1,U3,U5"), "U5");

            Assert.Equal(("U1", "U1,U2,U3,U4"), (before.OwnerId, before.UsersId));
            var boat = await _db.boatmodel.Find(b => b._Id == ObjectId.Parse(_boatId)).FirstAsync();
            Assert.Equal(("U3", "U1,U3,U5"), (boat.OwnerId, boat.UsersId));
            // U2 had only this boat, so it ends with an empty BoatID and is deactivated. U4 keeps
            // its other boat and stays active.
            Assert.Equal(("", false), await StoredAsync("U2", u => (u.BoatID, u.IsActive)));
            Assert.Equal(("other", true), await StoredAsync("U4", u => (u.BoatID, u.IsActive)));
            // U5 gets the boat, is activated and loses role 5, which leaves "6".
            Assert.Equal((_boatId, true, "6"), await StoredAsync("U5", u => (u.BoatID, u.IsActive, u.RoleId)));
            // The new owner becomes admin and its roles "4,5,2,9,10,3" are expected to reduce to
            // "3".
            Assert.Equal(($"other,{_boatId}", 1, "3"), await StoredAsync("U3", u => (u.BoatID, u.IsAdmin, u.RoleId)));
            // The old owner loses admin, and "1,0,9,10,7" is expected to become "7,4".
            Assert.Equal((_boatId, 0, "7,4"), await StoredAsync("U1", u => (u.BoatID, u.IsAdmin, u.RoleId)));
        }

        /// <summary>Without an owner change the owner keeps boats and roles.</summary>
        [Fact]
        public async Task UpdateActiveBoatAsync_SameOwner_KeepsOwnerRoles()
        {
            await SeedAsync(User("U1", $"{_boatId},other", "1,9"), User("U2", _boatId));

            // The owner is unchanged and no updating user is given.
            await _service.UpdateActiveBoatAsync(_boatId, Boat("U1", "U1,U2"), null);

            Assert.Equal(($"{_boatId},other", 1, "1,9"), await StoredAsync("U1", u => (u.BoatID, u.IsAdmin, u.RoleId)));
        }

        private BoatModel Boat(string ownerId, string usersId) =>
            new BoatModel { _Id = ObjectId.Parse(_boatId), OwnerId = ownerId, UsersId = usersId, Region = "P1" };

        /// <summary>
        /// Only U1 is admin, which matches the owner of the boat stored by SeedAsync.
        /// </summary>
        private static UserModels User(string userId, string boatIds, string roleIds = "4", bool isActive = true) =>
            new UserModels { UserId = userId, BoatID = boatIds, RoleId = roleIds, IsActive = isActive, IsAdmin = userId == "U1" ? 1 : 0, FirstName = userId, LastName = "Doe", Email = $"{userId}@boats.test", PhoneNumber = $"555-{userId}" };

        private async Task SeedAsync(params UserModels[] users)
        {
            // Every seed stores the same boat, owned by U1 with crew U1 to U4, under the test's
            // _boatId.
            await _db.boatmodel.InsertOneAsync(Boat("U1", "U1,U2,U3,U4"));
            await _db.Ports.InsertManyAsync(new[] { new Port { PortId = "P2" }, new Port { PortId = "P1" } });
            await _db._usersCollection.InsertManyAsync(users);
        }

        private async Task<T> StoredAsync<T>(string userId, Func<UserModels, T> fields) =>
            fields(await _db._usersCollection.Find(u => u.UserId == userId).FirstAsync());
    }
}
