/*
 * Declares lookups of one client by id: a typed view model and an untyped configuration object.
 */
using Core.Model.ClientSection;
using System.Threading.Tasks;

namespace ClientService.ClientSection;

public interface IClientService : IBaseService
{
    Task<ClientViewModel> GetById(int clientId);
    Task<object> GetClientConfiguration(int clientId);
}
