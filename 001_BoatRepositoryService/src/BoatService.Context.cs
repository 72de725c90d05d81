using Microsoft.Extensions.Configuration;
using MongoDBContext;

namespace BoatRepository.Service
{
    public partial class BoatService
    {
        private readonly IConfiguration _configuration;
        private readonly MongoDbConnection _mongoDbContext;

        /// <summary>
        /// Creates the service on the configuration (connection strings) and the database's collections.
        /// </summary>
        /// <param name="configuration">The configuration holding ConnectionStrings:DefaultConnection and ConnectionStrings:database.</param>
        /// <param name="mongoDbContext">The database's typed collections.</param>
        public BoatService(IConfiguration configuration, MongoDbConnection mongoDbContext)
        {
            _configuration = configuration;
            _mongoDbContext = mongoDbContext;
        }
    }
}
