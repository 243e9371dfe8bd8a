/*
 * Declares the generic CRUD contract that business services inherit, in which T2 is the model
 * every member exchanges. Every member is scoped by clientId, and all but NextCode also take
 * clientUserId. The second Edit overload adds a dbFNToCheckParent string.
 */
using Core.Interface;
using Core.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ClientService;

public interface IBaseBusinessService<T1, T2> : IBaseService
{
    Task<int> NextCode(int clientId);
    Task<List<T2>> GetAll(int clientId, string clientUserId);
    Task<T2> GetById(int id, int clientId, string clientUserId);
    Task<T2> GetByCode(int code, int clientId, string clientUserId);
    Task<T2> Insert(T2 model, int clientId, string clientUserId);
    Task<T2> Edit(T2 model, int clientId, string clientUserId);
    Task<T2> Edit(T2 model, int clientId, string clientUserId, string dbFNToCheckParent);
    Task<bool> Delete(int id, int clientId, string clientUserId);
}
