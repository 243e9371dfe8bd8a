/*
 * Lists townships for a town id, scoped by client id and client user id.
 */
using ClientModel.TuningSection;

namespace ClientService.TuningSection
{
    public interface ITownshipService : IBaseService
    {
        Task<List<TownshipViewModel>> GetAll(int townId, int clientId, string clientUserId);
    }
}
