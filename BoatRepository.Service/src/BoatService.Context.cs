using Microsoft.Extensions.Configuration;
using MongoDBContext;

namespace BoatRepository.Service
{
    public partial class BoatService
    {
        /// <summary>
        /// Read again on every GenerateUniqueBoatId call for ConnectionStrings:DefaultConnection
        /// and :database, which then get their own connection.
        /// </summary>
        private readonly IConfiguration _configuration;
        private readonly MongoDbConnection _mongoDbContext;

        /// <summary>
        /// Creates the service on the configuration (ConnectionStrings:DefaultConnection and :database) and the database's collections.
        /// </summary>
        public BoatService(IConfiguration configuration, MongoDbConnection mongoDbContext)
        {
            _configuration = configuration;
            _mongoDbContext = mongoDbContext;
        }
    }
}
