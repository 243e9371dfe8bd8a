/*
 * Binds the generic business service base to ExpenseCategory and its view model, adding no members
 * of its own.
 */
using AutoMapper;
using ClientModel.ExpenseSection;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.ExpenseSection;
using Mongo;
using MongoDB.Driver;

namespace ClientService.ExpenseSection
{
  public class ExpenseCategoryService : BaseBusinessService<ExpenseCategory, ExpenseCategoryViewModel>, IExpenseCategoryService
  {
    /// <summary>
    /// Forwards all four dependencies unchanged to the base constructor.
    /// </summary>
    public ExpenseCategoryService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
    {
    }
  }
}
