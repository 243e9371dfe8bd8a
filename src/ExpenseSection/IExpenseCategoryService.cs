/*
 * Service contract for ExpenseCategory and its view model, no added members.
 */
using ClientModel.ExpenseSection;
using Model.ExpenseSection;

namespace ClientService.ExpenseSection;

public interface IExpenseCategoryService : IBaseBusinessService<ExpenseCategory, ExpenseCategoryViewModel>
{
}
