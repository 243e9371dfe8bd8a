/*
 * Lists states for a country id, scoped by client id and client user id.
 */
using ClientModel.TuningSection;

namespace ClientService.TuningSection
{
    public interface IStateService:IBaseService
    {
        Task<List<StateViewModel>> GetAll(int countryId, int clientId, string clientUserId);
    }
}
