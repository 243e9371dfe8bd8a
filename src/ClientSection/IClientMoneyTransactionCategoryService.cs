/*
 * Service contract for ClientMoneyTransactionCategory rows and their view model; it declares
 * nothing beyond IBaseBusinessService.
 */
using ClientModel.ClientSection;
using Model.ClientSection;

namespace ClientService.ClientSection;

public interface IClientMoneyTransactionCategoryService : IBaseBusinessService<ClientMoneyTransactionCategory, ClientMoneyTransactionCategoryViewModel>
{
}
