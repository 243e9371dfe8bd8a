/*
 * Declares the recipe contract: base operations, paged search, term search with optional category
 * and included ids, and lock removal.
 */
using ClientModel.RecipeSection;
using Core.Model;

namespace ClientService.RecipeSection
{
    public interface IRecipeService : IBaseBusinessService<Model.RecipeSection.Recipe, RecipeViewModel>
    {
        Task<SearchResponseViewModel?> Search(RecipeSearchModel model, int clientId, string clientUserId);
        Task<dynamic?> SearchByTrem(string term, int? recipeCategoryId, string includeIds, int clientId, string clientUserId);
        Task<bool> RemoveLock(int id, int clientId, string clientUserId);
    }

}
