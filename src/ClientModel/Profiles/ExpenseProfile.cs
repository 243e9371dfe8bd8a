/*
 * AutoMapper maps for expenses and their categories, each going both ways between entity and view
 * model.
 */
using AutoMapper;
using ClientModel.ExpenseSection;
using Model.ExpenseSection;

namespace ClientModel.Profiles
{
    public class ExpenseProfile : Profile
    {
        public ExpenseProfile()
        {
            CreateMap<ExpenseCategory, ExpenseCategoryViewModel>().ReverseMap();
            CreateMap<Expense, ExpenseViewModel>().ReverseMap();
        }
    }
}
