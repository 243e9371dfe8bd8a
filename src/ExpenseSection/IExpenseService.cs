/*
 * Declares expense handling: the base CRUD contract plus one search over ExpenseSearchModel.
 */
using ClientModel.ExpenseSection;
using Core.Model;
using Model.ExpenseSection;
using System.Threading.Tasks;

namespace ClientService.ExpenseSection;

public interface IExpenseService : IBaseBusinessService<Expense, ExpenseViewModel>
{
    Task<SearchResponseViewModel> Search(ExpenseSearchModel model, int clientId, string clientUserId);
}
