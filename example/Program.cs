/*
 * Reads the server and database names from appsettings.json, seeds one port, four users, one boat
 * and a boat counter, then calls the three BoatService methods and prints their results as JSON.
 * The seeding must come first because the service reads these documents. MongoDbConnection gets
 * only the connection string, so the counter goes through a MongoConnection on the database named
 * by ConnectionStrings:database. The last two prints show the boat before and after the update.
 */
using BoatRepository.Service;
using Microsoft.Extensions.Configuration;
using Models;
using MongoDB.Bson;
using MongoDBContext;
using MongoDBContext.Connections;
using System;
using System.Threading.Tasks;

namespace Example
{
    /// <summary>
    /// Stores a port, users, a boat and the boat counter, then prints what BoatService returns for it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the example against the server of appsettings.json.
        /// </summary>
        public static async Task Main()
        {
            // appsettings.json must sit in the output directory and hold
            // ConnectionStrings:DefaultConnection and ConnectionStrings:database.
            var configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build();
            var connectionString = configuration.GetConnectionString("DefaultConnection");
            var mongoDbContext = new MongoDbConnection(connectionString);
            var boatService = new BoatService(configuration, mongoDbContext);

            // U1 is the owner and the crew is U1 to U3; Region "P1" matches the port stored next.
            var boat = new BoatModel { _Id = ObjectId.GenerateNewId(), OwnerId = "U1", UsersId = "U1,U2,U3", Region = "P1" };
            var boatId = boat._Id.ToString();
            await mongoDbContext.Ports.InsertOneAsync(new Port { PortId = "P1" });
            // U4 has no BoatID and stays inactive, so it is outside the boat until the update
            // below adds it.
            await mongoDbContext._usersCollection.InsertManyAsync(new[]
            {
                new UserModels { UserId = "U1", BoatID = boatId, IsActive = true, IsAdmin = 1, RoleId = "1,9", FirstName = "Ann", LastName = "Lee", Email = "ann@example.com", PhoneNumber = "555-0101" },
                new UserModels { UserId = "U2", BoatID = boatId, IsActive = true, RoleId = "4" },
                new UserModels { UserId = "U3", BoatID = boatId, IsActive = true, RoleId = "4,5" },
                new UserModels { UserId = "U4", RoleId = "5" }
            });
            await mongoDbContext.boatmodel.InsertOneAsync(boat);
            // GetCollection names the collection "Counter" after the type; SequenceValue starts at
            // 0.
            await new MongoConnection(connectionString, configuration.GetConnectionString("database"))
                .GetCollection<Counter>().InsertOneAsync(new Counter { CounterName = "boatCounter" });

            Console.WriteLine($"New boat ids: {await boatService.GenerateUniqueBoatId()}, {await boatService.GenerateUniqueBoatId()}");
            Console.WriteLine($"Boat with owner: {(await boatService.GetBoatWithOwner(boatId)).ToJson()}");
            // Makes U3 the owner, drops U2 from the crew and adds U4, which is also passed as the
            // updating user.
            var update = new BoatModel { _Id = boat._Id, OwnerId = "U3", UsersId = "U1,U3,U4", Region = "P1" };
            Console.WriteLine($"Before the update: {(await boatService.UpdateActiveBoatAsync(boatId, update, "U4")).ToJson()}");
            Console.WriteLine($"After it: {(await boatService.GetBoatWithOwner(boatId)).ToJson()}");
        }
    }
}
