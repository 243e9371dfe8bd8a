/*
 * Declares the root service contract: a NextCode call for any class type implementing
 * IClientInterface, scoped by client.
 */
using Core.Interface;
using Model.ClientUserSection;
using System.Threading.Tasks;

namespace ClientService;

public interface IBaseService
{
    Task<int> NextCode<T>(int clientId) where T : class, IClientInterface;       
}
