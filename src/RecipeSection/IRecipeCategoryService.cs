/*
 * Binds recipe categories to IBaseBusinessService, adding no members.
 */
using ClientModel.RecipeSection;
using Model.RecipeSection;

namespace ClientService.RecipeSection
{
    public interface IRecipeCategoryService : IBaseBusinessService<RecipeCategory, RecipeCategoryViewModel>
    {
    }
}
