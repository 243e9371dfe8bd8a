/*
 * View models for recipes: a category tree through ParentId, and a recipe that lists product
 * amounts both directly and through choices. Each choice holds options that carry their own
 * amounts. Every amount names a product, a product unit and a float quantity, the same shape at
 * both levels. RecipeProfile maps every level both ways.
 */
using Core.Interface;

namespace ClientModel.RecipeSection
{
    public class RecipeCategoryViewModel : ICodeInterface
    {
        public int RecipeCategoryId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// Nullable, so a category can have no parent.
        /// </summary>
        public int? ParentId { get; set; }
    }

    public class RecipeViewModel : ICodeInterface
    {
        /// <summary>
        /// Ids here are plain int, so a new recipe carries 0 rather than null, unlike the nullable
        /// ids of the manufacturing and moving-furniture view models.
        /// </summary>
        public int RecipeId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
        public int? RecipeCategoryId { get; set; }
        public int CookingMinutes { get; set; }
        public decimal BasePrice { get; set; }
        public string? Description { get; set; }
        public string? Image { get; set; }
        public bool IsLock { get; set; }
        public List<RecipeAmountViewModel>? RecipeAmount { get; set; }
        public List<RecipeChoiceViewModel>? RecipeChoice { get; set; }
    }

    public class RecipeChoiceViewModel
    {
        public int RecipeChoiceId { get; set; }
        public string Name { get; set; } = "";
        public List<RecipeChoiceOptionViewModel>? RecipeChoiceOption { get; set; }
    }

    public class RecipeChoiceOptionViewModel
    {
        public int RecipeChoiceOptionId { get; set; }
        public string Name { get; set; } = "";
        public List<RecipeAmountViewModel>? RecipeAmount { get; set; }
    }

    public class RecipeAmountViewModel
    {
        public int RecipeAmountId { get; set; }
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        public float Amount { get; set; }
    }

    public class RecipeSearchModel
    {
        public string? RecipeName { get; set; }
        public int? Code { get; set; }
        public int? RecipeCategoryId { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; } = 20;
    }
}
