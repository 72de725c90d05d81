using Models;
using System.Threading.Tasks;

namespace BoatRepository.Service
{
    /// <summary>
    /// The boat data service: boat ids, boats with their owner, crew and port, and boat updates.
    /// </summary>
    public interface IBoatService
    {
        /// <summary>
        /// Generates a unique boat ID.
        /// </summary>
        Task<string> GenerateUniqueBoatId();

        /// <summary>
        /// Updates the boat, its crew and its owners' roles; returns the boat as it was before.
        /// </summary>
        Task<BoatModel> UpdateActiveBoatAsync(string boatId, BoatModel boatModel, string updatedUserId);

        /// <summary>
        /// Retrieves the boat with its active users, owner details and port; null for an unknown boat.
        /// </summary>
        Task<BoatWithOwnerDto> GetBoatWithOwner(string boatId);
    }
}
