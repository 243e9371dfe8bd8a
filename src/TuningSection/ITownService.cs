/*
 * Lists towns for a state id, scoped by client id and client user id.
 */
using ClientModel.TuningSection;

namespace ClientService.TuningSection
{
    public interface ITownService : IBaseService
    {
        Task<List<TownViewModel>> GetAll(int stateId, int clientId, string clientUserId);
    }
}
