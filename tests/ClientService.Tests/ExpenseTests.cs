using ClientModel.ExpenseSection;
using ClientService.ExpenseSection;

namespace ClientService.Tests
{
    public class ExpenseTests
    {
        [Fact]
        public async Task ExpenseCategory_Crud()
        {
            using var host = new TestHost();
            var service = host.Service<ExpenseCategoryService>();
            var rent = await service.Insert(new ExpenseCategoryViewModel { Name = "Rent" }, 1, "u1");
            rent.Name = "Shop rent";
            Assert.Equal("Shop rent", (await service.Edit(rent, 1, "u1")).Name);
            Assert.True(await service.Delete(rent.ExpenseCategoryId, 1, "u1"));
            Assert.Empty(await service.GetAll(1, "u1"));
        }
    }
}
