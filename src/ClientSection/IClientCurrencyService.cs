/*
 * Service contract for ClientCurrency and its view model; it adds nothing to IBaseBusinessService.
 */
using ClientModel.ClientSection;
using Model.ClientSection;

namespace ClientService.ClientSection;

public interface IClientCurrencyService : IBaseBusinessService<ClientCurrency, ClientCurrencyViewModel>
{
}
