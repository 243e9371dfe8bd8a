/*
 * Declares insert, edit and delete of client money transfers. Each returns a nullable bool, so
 * callers must handle three outcomes.
 */
using ClientModel.ClientSection;
using System.Threading.Tasks;

namespace ClientService.ClientSection;

public interface IClientMoneyTransferService : IBaseService
{
    Task<bool?> Insert(ClientMoneyTransferViewModel model, int clientId, string clientUserId);
    Task<bool?> Edit(ClientMoneyTransferViewModel model, int clientId, string clientUserId);
    Task<bool?> Delete(int clientMoneyTransactionId, int clientId, string clientUserId);
}
