using ClientModel.ExpenseSection;
using ClientService.ClientSection;
using ClientService.ExpenseSection;
using Core.Enum.Table;
using Microsoft.EntityFrameworkCore;
using Model.ClientSection;
using Model.ClientUserSection;
using Mongo.ErrorLog;

namespace ClientService.Tests
{
    /// <summary>
    /// Tests for ExpenseService and the locker money-transaction row it keeps in step with each
    /// expense.
    /// </summary>
    public class ExpenseTests
    {
        /// <summary>
        /// The transaction service is built on the same host, so the expense and its locker row
        /// share one database context.
        /// </summary>
        static ExpenseService Expenses(TestHost host) =>
            new(host.Db, host.Mapper, host.Service<ClientMoneyTransactionService>(), host.MongoSettings, host.Mongo);

        [Fact]
        public async Task Expense_InsertEditSearchDelete_WithItsLockerRow()
        {
            using var host = new TestHost();
            var category = await host.Service<ExpenseCategoryService>().Insert(new ExpenseCategoryViewModel { Name = "Rent" }, 1, "u1");
            var service = Expenses(host);
            var rent = await service.Insert(new ExpenseViewModel { Title = "Shop rent", Money = 500, ExpenseDate = new DateTime(2026, 3, 1), ExpenseCategoryId = category.ExpenseCategoryId, ClientBranchId = 1, ClientLockerId = 1 }, 1, "u1");
            await service.Insert(new ExpenseViewModel { Title = "Tea", Money = 20, ExpenseDate = new DateTime(2026, 3, 9), ClientBranchId = 1, ClientLockerId = 1 }, 1, "u1");
            var row = host.Db.ClientMoneyTransactions.Single(t => t.ClientMoneyTransactionId == rent.ClientMoneyTransactionId);
            // An expense writes one transaction of the expense type with 0 in, the money as out,
            // and the expense's locker.
            Assert.Equal((ClientMoneyTransactionTypeEnum.هزینه, 0f, 500f, 1), (row.TransactionTypeId, row.In, row.Out, row.ClientLockerId));

            rent.Money = 550;
            rent.ExpenseDate = new DateTime(2026, 3, 2);
            Assert.Equal(550, (await service.Edit(rent, 1, "u1")).Money);
            // The tracker is cleared so the edited transaction is read from the store.
            host.Db.ChangeTracker.Clear();
            row = host.Db.ClientMoneyTransactions.Single(t => t.ClientMoneyTransactionId == rent.ClientMoneyTransactionId);
            Assert.Equal((550f, new DateTime(2026, 3, 2)), (row.Out, row.TransactionDate));

            // The edit moved the rent date into this window, and the second expense falls outside
            // it, so only one row is found.
            var found = await service.Search(new ExpenseSearchModel { ReleaseDateFrom = new DateTime(2026, 3, 1), ReleaseDateTo = new DateTime(2026, 3, 5) }, 1, "u1");
            Assert.Equal(1, found.Total);
            // The row's text ends with the locker and category names, so this check depends on the
            // order of the row's properties.
            Assert.EndsWith("ClientLocker = Locker, ExpenseCategory = Rent }", Assert.Single((IEnumerable<object>)found.Data).ToString());
            // An empty search model returns every expense of the client.
            Assert.Equal(2, (await service.Search(new ExpenseSearchModel(), 1, "u1")).Total);

            Assert.True(await service.Delete(rent.ExpenseId, 1, "u1"));
            Assert.Null(await service.GetById(rent.ExpenseId, 1, "u1"));
            // Deleting the expense also removes its transaction row.
            Assert.False(host.Db.ClientMoneyTransactions.Any(t => t.ClientMoneyTransactionId == rent.ClientMoneyTransactionId));
        }

        [Fact]
        public async Task Expense_EditToAnotherLockerOrBranch_MovesItsLockerRow()
        {
            using var host = new TestHost();
            host.Db.ClientBranches.Add(new ClientBranch { ClientBranchId = 2, ClientId = 1, Code = 2, Name = "North" });
            host.Db.ClientLockers.Add(new ClientLocker { ClientLockerId = 2, ClientId = 1, ClientBranchId = 2, Code = 2, Name = "Safe" });
            host.Db.ClientUserClientBranches.Add(new ClientUserClientBranch { ClientUserId = TestHost.UserId, ClientBranchId = 2 });
            host.Db.ClientUserClientLockers.Add(new ClientUserClientLocker { ClientUserId = TestHost.UserId, ClientLockerId = 2 });
            host.Db.SaveChanges();
            var service = Expenses(host);
            // The user is granted branch 2 and locker 2 above. Without those grants the edits
            // below are refused.
            var tea = await service.Insert(new ExpenseViewModel { Title = "Tea", Money = 20, ExpenseDate = DateTime.UtcNow, ClientBranchId = 1, ClientLockerId = 1 }, 1, "u1");
            (int, int) Row() => host.Db.ClientMoneyTransactions.AsNoTracking().AsEnumerable().Select(t => (t.ClientBranchId, t.ClientLockerId)).Single();

            tea.ClientLockerId = 2;
            Assert.NotNull(await service.Edit(tea, 1, "u1"));
            // A locker change moves the row's locker and keeps its branch; the branch follows on
            // the next edit.
            Assert.Equal((1, 2), Row());
            tea.ClientBranchId = 2;
            Assert.NotNull(await service.Edit(tea, 1, "u1"));
            Assert.Equal((2, 2), Row());
        }

        [Fact]
        public async Task Expense_InsertTheDatabaseRefuses_LeavesNoLockerRow()
        {
            using var host = new TestHost();
            var service = Expenses(host);

            // Category 99 does not exist, so the database refuses the expense, and no transaction
            // row may remain either.
            Assert.Null(await service.Insert(new ExpenseViewModel { Title = "Tea", Money = 20, ExpenseDate = DateTime.UtcNow, ExpenseCategoryId = 99, ClientBranchId = 1, ClientLockerId = 1 }, 1, "u1"));
            Assert.Empty(host.Db.Expenses);
            Assert.Empty(host.Db.ClientMoneyTransactions);
        }

        [Fact]
        public async Task Expense_RefusedForALockerTheUserDoesNotHold()
        {
            using var host = new TestHost();
            // Locker 2 exists, but the user has no grant for it.
            host.Db.ClientLockers.Add(new ClientLocker { ClientLockerId = 2, ClientId = 1, ClientBranchId = 1, Code = 2, Name = "Safe" });
            host.Db.SaveChanges();
            var service = Expenses(host);
            var tea = await service.Insert(new ExpenseViewModel { Title = "Tea", Money = 20, ExpenseDate = DateTime.UtcNow, ClientBranchId = 1, ClientLockerId = 1 }, 1, "u1");

            Assert.Null(await service.Insert(new ExpenseViewModel { Title = "Tea", Money = 20, ExpenseDate = DateTime.UtcNow, ClientBranchId = 1, ClientLockerId = 2 }, 1, "u1"));
            tea.ClientLockerId = 2;
            Assert.Null(await service.Edit(tea, 1, "u1"));
            // A search on a locker the user does not hold returns null, not an empty result.
            Assert.Null(await service.Search(new ExpenseSearchModel { ClientLockerList = [2] }, 1, "u1"));
            Assert.Equal(1, host.Db.Expenses.Single().ClientLockerId);
            Assert.Single(host.Db.ClientMoneyTransactions);
            Assert.All(host.MongoDocuments<ServiceErrorLog>("ServiceErrorLog"), l => Assert.Contains("from a locker over which he has no control", l.Message));
            // Each of the three refusals logs one error entry.
            Assert.Equal(3, host.MongoDocuments<ServiceErrorLog>("ServiceErrorLog").Count);
        }
    }
}
