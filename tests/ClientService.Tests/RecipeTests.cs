/*
 * Tests for the recipe, recipe category and manufacturing services, each on a fresh TestHost and
 * for client 1 unless stated. Recipes are inserted with a base amount and a choice whose options
 * carry their own amounts. They are then edited, unlocked, searched per client and by term, and
 * deleted along with their children. Categories are checked for refusing a parent that is
 * themselves or one of their descendants, with and without a SQL function name. Manufacturing
 * records are edited through delete lists and added rows, then searched and deleted.
 */
using ClientModel.ManufacturingSection;
using ClientModel.RecipeSection;
using ClientService.ManufacturingSection;
using ClientService.RecipeSection;
using Mongo.ErrorLog;

namespace ClientService.Tests
{
    public class RecipeTests
    {
        /// <summary>
        /// The base recipe uses 0.3 of product 1. The Size choice has a Large option that adds 0.2
        /// more and a Small option with no amounts, so empty option lists are covered too.
        /// </summary>
        static RecipeViewModel Pizza(int? categoryId) => new()
        {
            Name = "Pizza",
            RecipeCategoryId = categoryId,
            CookingMinutes = 15,
            BasePrice = 80,
            RecipeAmount = [new() { ProductId = 1, ProductUnitId = 1, Amount = 0.3f }],
            RecipeChoice = [new()
            {
                Name = "Size",
                RecipeChoiceOption = [new() { Name = "Large", RecipeAmount = [new() { ProductId = 1, ProductUnitId = 1, Amount = 0.2f }] }, new() { Name = "Small" }]
            }]
        };

        [Fact]
        public async Task Recipe_InsertGetEditSearchRemoveLockDelete()
        {
            using var host = new TestHost();
            var categories = host.Service<RecipeCategoryService>();
            var service = host.Service<RecipeService>();
            var category = await categories.Insert(new RecipeCategoryViewModel { Name = "Oven" }, 1, "u1");

            var pizza = await service.Insert(Pizza(category.RecipeCategoryId), 1, "u1");
            // A second recipe, with no category or amounts, so searches over all recipes count 2.
            await service.Insert(new RecipeViewModel { Name = "Soup" }, 1, "u1");
            Assert.Equal(0.3f, Assert.Single(pizza.RecipeAmount).Amount);
            var choice = Assert.Single(pizza.RecipeChoice);
            Assert.Equal(["Large", "Small"], choice.RecipeChoiceOption.Select(o => o.Name));
            Assert.Equal([0.2f], choice.RecipeChoiceOption[0].RecipeAmount.Select(a => a.Amount));
            Assert.Empty(choice.RecipeChoiceOption[1].RecipeAmount);

            pizza.Name = "Pizza Margherita";
            // The lock is then set on the stored row itself, whatever Edit did with the model's
            // flag. That gives RemoveLock a locked recipe to clear.
            pizza.IsLock = true;
            Assert.Equal("Pizza Margherita", (await service.Edit(pizza, 1, "u1")).Name);
            host.Db.Recipes.Find(pizza.RecipeId).IsLock = true;
            host.Db.SaveChanges();
            Assert.True(await service.RemoveLock(pizza.RecipeId, 1, "u1"));
            Assert.False((await service.GetById(pizza.RecipeId, 1, "u1")).IsLock);

            // "Marg" is a part of the new name, and a part is enough to match.
            var found = await service.Search(new RecipeSearchModel { RecipeName = "Marg" }, 1, "u1");
            Assert.Equal(1, found.Total);
            Assert.Equal(2, (await service.Search(new RecipeSearchModel(), 1, "u1")).Total);
            // Client 2 sees none of client 1's recipes.
            Assert.Equal(0, (await service.Search(new RecipeSearchModel(), 2, "u2")).Total);
            Assert.Single((IEnumerable<object>)await service.SearchByTrem("margh", null, null, 1, "u1"));
            // The third argument, "2", brings in one more recipe besides the one found by the
            // term.
            Assert.Equal(2, ((IEnumerable<object>)await service.SearchByTrem("margh", null, "2", 1, "u1")).Count());
            // An empty term within a category id that doesn't exist returns nothing.
            Assert.Empty((IEnumerable<object>)await service.SearchByTrem("", category.RecipeCategoryId + 1, null, 1, "u1"));

            // Deleting the recipe also removes its amounts and choice options, including the
            // option amounts.
            Assert.True(await service.Delete(pizza.RecipeId, 1, "u1"));
            Assert.Null(await service.GetById(pizza.RecipeId, 1, "u1"));
            Assert.Empty(host.Db.RecipeAmounts);
            Assert.Empty(host.Db.RecipeChoiceOptions);
        }

        [Fact]
        public async Task RecipeCategory_RefusesItselfOrOneOfItsChildrenAsParent()
        {
            using var host = new TestHost();
            var service = host.Service<RecipeCategoryService>();
            var root = await service.Insert(new RecipeCategoryViewModel { Name = "Food" }, 1, "u1");
            var child = await service.Insert(new RecipeCategoryViewModel { Name = "Hot", ParentId = root.RecipeCategoryId }, 1, "u1");
            var grandChild = await service.Insert(new RecipeCategoryViewModel { Name = "Soups", ParentId = child.RecipeCategoryId }, 1, "u1");
            var other = await service.Insert(new RecipeCategoryViewModel { Name = "Drinks" }, 1, "u1");

            // Making the root a child of its own grandchild would form a loop, so the edit returns
            // null.
            root.ParentId = grandChild.RecipeCategoryId;
            Assert.Null(await service.Edit(root, 1, "u1"));
            Assert.Null(await service.Edit(root, 1, "u1", "[dbo].[FN_RecipeCategoryChildren]"));
            // the SQL function refused the second edit before the service's own check (which throws and logs) ran
            Assert.Equal("A father cannot be one of the children.", Assert.Single(host.MongoDocuments<ServiceErrorLog>("ServiceErrorLog")).Message);
            // A category can't be its own parent either; the stored parent stays null.
            root.ParentId = root.RecipeCategoryId;
            Assert.Null(await service.Edit(root, 1, "u1"));
            Assert.Null(host.Db.RecipeCategories.Find(root.RecipeCategoryId).ParentId);

            // Moving the grandchild under an unrelated category is allowed, and its rename is
            // saved in the same edit.
            grandChild.ParentId = other.RecipeCategoryId;
            grandChild.Name = "Cold soups";
            Assert.Equal("Cold soups", (await service.Edit(grandChild, 1, "u1", "FN_RecipeCategoryChildren")).Name);
            // Once "Drinks" is no descendant of the root, the root may move under it.
            root.ParentId = other.RecipeCategoryId;
            Assert.Equal(other.RecipeCategoryId, (await service.Edit(root, 1, "u1")).ParentId);
        }

        [Fact]
        public async Task Manufacturing_CrudAndSearch_WithInputsAndOutputs()
        {
            using var host = new TestHost();
            var service = host.Service<ManufacturingService>();
            // The record has two inputs and one output; "Cake" is inserted with none, so the
            // unfiltered search later counts 2.
            var made = await service.Insert(new ManufacturingViewModel
            {
                Name = "Bread",
                ManufacturingInput = [new() { ProductId = 1, ProductUnitId = 1, Count = 2 }, new() { ProductId = 2, ProductUnitId = 2, Count = 1 }],
                ManufacturingOutput = [new() { ProductId = 3, ProductUnitId = 3, Count = 10 }]
            }, 1, "u1");
            await service.Insert(new ManufacturingViewModel { Name = "Cake" }, 1, "u1");
            Assert.Equal([2f, 1f], made.ManufacturingInput.Select(i => i.Count));

            made.Name = "Brown bread";
            made.ManufacturingInput[0].Count = 3;
            // The second input is both named in the delete list and removed from the model's list,
            // so the edit keeps only the first input, now with count 3.
            made.ManufacturingInput_Delete = [made.ManufacturingInput[1].ManufacturingInputId];
            made.ManufacturingInput.RemoveAt(1);
            // A new output with no id is added next to the existing one, so the outputs read 10
            // then 5.
            made.ManufacturingOutput.Add(new() { ProductId = 4, ProductUnitId = 4, Count = 5, Notes = "crumbs" });
            var edited = await service.Edit(made, 1, "u1");
            Assert.Equal("Brown bread", edited.Name);
            Assert.Equal([3f], edited.ManufacturingInput.Select(i => i.Count));
            Assert.Equal([10f, 5f], edited.ManufacturingOutput.Select(o => o.Count));

            var found = await service.Search(new ManufacturingSearchModel { Name = "Brown" }, 1, "u1");
            Assert.Equal(["Brown bread"], ((List<ManufacturingViewModel>)found.Data).Select(m => m.Name));
            Assert.Equal(2, (await service.Search(new ManufacturingSearchModel(), 1, "u1")).Total);

            // Deleting the record also removes its inputs.
            Assert.True(await service.Delete(made.ManufacturingId.Value, 1, "u1"));
            Assert.Null(await service.GetById(made.ManufacturingId.Value, 1, "u1"));
            Assert.Empty(host.Db.ManufacturingInputs);
        }
    }
}
