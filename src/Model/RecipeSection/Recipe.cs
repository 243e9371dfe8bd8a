/*
 * Recipes for a client: a category tree, each recipe with its choices and their options, and the
 * product amounts a recipe uses. Choices and amounts pair with RecipeId by naming convention.
 * RecipeCategoryConfiguration maps the tree's self-reference, which the conventions can't infer
 * from ParentId.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Model.RecipeSection
{
    // A tree: ParentId points at the parent category.
    public class RecipeCategory : BaseClientEntity
    {
        public int RecipeCategoryId { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// Null for a root category. There is no Parent navigation, so moving up the tree means
        /// looking up ParentId.
        /// </summary>
        public int? ParentId { get; set; }
        public ICollection<RecipeCategory> Children { get; set; } = [];
    }

    public class Recipe : BaseClientEntity
    {
        public int RecipeId { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// Optional: a recipe can sit outside every category.
        /// </summary>
        public int? RecipeCategoryId { get; set; }
        public RecipeCategory? RecipeCategory { get; set; }
        public int CookingMinutes { get; set; }
        /// <summary>
        /// Decimal, like the other money fields in this section.
        /// </summary>
        public decimal BasePrice { get; set; }
        public string? Description { get; set; }
        public string? Image { get; set; }
        public bool IsLock { get; set; }
        public ICollection<RecipeChoice> RecipeChoice { get; set; } = [];
        public ICollection<RecipeAmount> RecipeAmount { get; set; } = [];
    }

    // A choice the customer makes (e.g. size) among its options.
    public class RecipeChoice : BaseClientEntity
    {
        public int RecipeChoiceId { get; set; }
        public int RecipeId { get; set; }
        public string Name { get; set; } = "";
        public ICollection<RecipeChoiceOption> RecipeChoiceOption { get; set; } = [];
    }

    public class RecipeChoiceOption : BaseClientEntity
    {
        public int RecipeChoiceOptionId { get; set; }
        public int RecipeChoiceId { get; set; }
        public string Name { get; set; } = "";
    }

    // A product amount of the recipe; with RecipeChoiceOptionId, the amount that option adds.
    public class RecipeAmount : BaseClientEntity
    {
        public int RecipeAmountId { get; set; }
        public int RecipeId { get; set; }
        /// <summary>
        /// Null marks an amount that doesn't depend on any option.
        /// </summary>
        public int? RecipeChoiceOptionId { get; set; }
        public RecipeChoiceOption? RecipeChoiceOption { get; set; }
        public int ProductId { get; set; }
        /// <summary>
        /// ProductId and ProductUnitId have no navigations, so the product and its unit must be
        /// loaded separately.
        /// </summary>
        public int ProductUnitId { get; set; }
        public float Amount { get; set; }
    }

    public class RecipeCategoryConfiguration : IEntityTypeConfiguration<RecipeCategory>
    {
        public void Configure(EntityTypeBuilder<RecipeCategory> builder)
        {
            // Ties Children to ParentId. Because ParentId is nullable, the relationship is
            // optional and EF's default delete behavior is ClientSetNull: children that are loaded
            // get ParentId cleared instead of being deleted.
            builder.HasMany(s => s.Children).WithOne().HasForeignKey(s => s.ParentId);
        }
    }
}
