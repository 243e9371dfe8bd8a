/*
 * Recipe sets on SqlContext: recipes, the category tree, choices with their options, and the
 * product amounts.
 */
using Microsoft.EntityFrameworkCore;
using Model.RecipeSection;

namespace Model
{
    public partial class SqlContext
    {
        public DbSet<Recipe> Recipes { get; set; }
        public DbSet<RecipeCategory> RecipeCategories { get; set; }
        public DbSet<RecipeChoice> RecipeChoices { get; set; }
        public DbSet<RecipeChoiceOption> RecipeChoiceOptions { get; set; }
        public DbSet<RecipeAmount> RecipeAmounts { get; set; }
    }
}
