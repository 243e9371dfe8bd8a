using AutoMapper;
using Core;
using Core.Model;
using ClientModel.RecipeSection;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Security;
using Model;
using Model.RecipeSection;
using System.Linq.Expressions;
using Mongo;
using MongoDB.Driver;
using static System.Runtime.InteropServices.JavaScript.JSType;
using ClientService.ProductSection;
using ClientModel.ProductSection;

namespace ClientService.RecipeSection
{
    public class RecipeService : BaseBusinessService<Recipe, RecipeViewModel>, IRecipeService
    {
        public RecipeService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
            // RecipeAmount and RecipeChoice are built by hand in GetById and Insert, so they are
            // listed in skipedProperty.
            skipedProperty.Add("IsLock");
            skipedProperty.AddRange([nameof(RecipeViewModel.RecipeAmount), nameof(RecipeViewModel.RecipeChoice)]);
        }

        /// <summary>
        /// Builds the nested view in this order: recipe-level amounts, then each choice with its
        /// options, then each option's own amounts. One query runs per choice and one per option.
        /// Returns null on any failure, including a missing recipe.
        /// </summary>
        public async override Task<RecipeViewModel> GetById(int id, int clientId, string clientUserId)
        {
            try
            {
                var recipe = await db.Recipes.FirstOrDefaultAsync(s => s.ClientId == clientId && s.RecipeId == id) ?? throw new Exception($"Recipe with id= {id} Not Found");
                var model = Mapper.Map<RecipeViewModel>(recipe);
                // Option amounts are stored in the same table and carry the recipe id too.
                // Requiring a null RecipeChoiceOptionId keeps only the recipe-level amounts here.
                var recipeAmounts = await db.RecipeAmounts.Where(s => s.RecipeId == recipe.RecipeId && s.ClientId == clientId && s.RecipeChoiceOptionId == null).AsNoTracking().ToListAsync();
                model.RecipeAmount = Mapper.Map<List<RecipeAmountViewModel>>(recipeAmounts);
                model.RecipeChoice = new List<RecipeChoiceViewModel>();
                var recipeChoices = await db.RecipeChoices.Where(s => s.RecipeId == recipe.RecipeId && s.ClientId == clientId).AsNoTracking().ToListAsync();

                foreach(var choice in recipeChoices)
                {
                    var itemRecipeChoice = Mapper.Map<RecipeChoiceViewModel>(choice);
                    var recipeChoiceOptions = await db.RecipeChoiceOptions.Where(s => s.ClientId == clientId && s.RecipeChoiceId == choice.RecipeChoiceId).AsNoTracking().ToListAsync();
                    itemRecipeChoice.RecipeChoiceOption = new List<RecipeChoiceOptionViewModel>();
                    foreach(var option in recipeChoiceOptions)
                    {
                        var itemRecipeOption = Mapper.Map<RecipeChoiceOptionViewModel>(option);
                        // Filtered by option id only; the recipe id is not checked here.
                        var recipeChoiceOptionAmounts = await db.RecipeAmounts.Where(s => s.ClientId == clientId && s.RecipeChoiceOptionId == option.RecipeChoiceOptionId).AsNoTracking().ToListAsync();
                        itemRecipeOption.RecipeAmount = Mapper.Map<List<RecipeAmountViewModel>>(recipeChoiceOptionAmounts);
                        itemRecipeChoice.RecipeChoiceOption.Add(itemRecipeOption);
                    }
                    model.RecipeChoice.Add(itemRecipeChoice);
                }
                return model;
            }
            catch (Exception ex)
            {
                await LogError(ex, this.GetType().Name + "/GetById", clientId, clientUserId, id);
                return null;
            }
        }


        /// <summary>
        /// The recipe, its choices, options and all amounts are written in one SaveChangesAsync
        /// inside one transaction. Any failure rolls everything back and returns null.
        /// </summary>
        public async override Task<RecipeViewModel> Insert(RecipeViewModel model, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                var entity = Mapper.Map<Recipe>(model);
                entity = await Set4C(entity, clientId, clientUserId);
                entity.RecipeChoice = new List<RecipeChoice>();
                entity.RecipeAmount = new List<RecipeAmount>();
                // Each table gets codes that start at its NextCode value and rise by one per row
                // added in this call. Option amounts are numbered before recipe-level ones. If
                // NextCode<RecipeAmount> is 10, two option amounts take 10 and 11 and one recipe
                // amount takes 12.
                var nxt = await NextCode<RecipeChoice>(clientId);
                var nxtAmount = await NextCode<RecipeAmount>(clientId);
                var nxtRecipeOption = await NextCode<RecipeChoiceOption>(clientId);
                if (model.RecipeChoice != null && model.RecipeChoice.Count > 0)
                {
                    foreach (var choice in model.RecipeChoice)
                    {
                        var itemRecipeChoice = Mapper.Map<RecipeChoice>(choice);
                        itemRecipeChoice.ClientId = clientId;
                        // The choice is also added to entity.RecipeChoice. EF Core therefore sets
                        // its recipe key on save, even if entity.RecipeId is not assigned yet.
                        itemRecipeChoice.RecipeId = entity.RecipeId;
                        itemRecipeChoice.CreatedDate = DateTime.UtcNow;
                        itemRecipeChoice.CreatedId = clientUserId;
                        itemRecipeChoice.Code = nxt;
                        itemRecipeChoice.RecipeChoiceOption = new List<RecipeChoiceOption>();
                        if (choice.RecipeChoiceOption != null && choice.RecipeChoiceOption.Count > 0)
                        {
                            foreach (var option in choice.RecipeChoiceOption)
                            {
                                var itemOption = Mapper.Map<RecipeChoiceOption>(option);
                                itemOption.ClientId = clientId;
                                // The option key is likewise filled in on save through the
                                // RecipeChoiceOption collection.
                                itemOption.RecipeChoiceId = itemRecipeChoice.RecipeChoiceId;
                                itemOption.CreatedDate = DateTime.UtcNow;
                                itemOption.CreatedId = clientUserId;
                                itemOption.Code = nxtRecipeOption;
                                itemRecipeChoice.RecipeChoiceOption.Add(itemOption);
                                nxtRecipeOption = nxtRecipeOption + 1;
                                if(option.RecipeAmount != null && option.RecipeAmount.Count > 0)
                                {
                                    foreach(var optionAmount in option.RecipeAmount)
                                    {
                                        var itemOptionAmount = Mapper.Map<RecipeAmount>(optionAmount);
                                        itemOptionAmount.ClientId = clientId;
                                        itemOptionAmount.RecipeId = entity.RecipeId;
                                        itemOptionAmount.CreatedDate = DateTime.UtcNow;
                                        itemOptionAmount.CreatedId = clientUserId;
                                        itemOptionAmount.Code = nxtAmount;
                                        // Linked by navigation, so the new option's key is set on
                                        // save. These amounts also join the recipe's own
                                        // RecipeAmount collection, which is why GetById filters
                                        // recipe-level amounts by a null option id.
                                        itemOptionAmount.RecipeChoiceOption = itemOption;
                                        entity.RecipeAmount.Add(itemOptionAmount);
                                        nxtAmount = nxtAmount + 1;
                                    }
                                }
                            }
                        }
                        entity.RecipeChoice.Add(itemRecipeChoice);
                        nxt = nxt + 1;
                    }
                }

                if (model.RecipeAmount != null && model.RecipeAmount.Count > 0)
                {
                    foreach (var amount in model.RecipeAmount)
                    {
                        var itemAmount = Mapper.Map<RecipeAmount>(amount);
                        itemAmount.ClientId = clientId;
                        itemAmount.RecipeId = entity.RecipeId;
                        itemAmount.CreatedDate = DateTime.UtcNow;
                        itemAmount.CreatedId = clientUserId;
                        itemAmount.Code = nxtAmount;
                        entity.RecipeAmount.Add(itemAmount);
                        nxtAmount = nxtAmount + 1;
                    }
                }
                db.Recipes.Add(entity);
                await db.SaveChangesAsync();
                await transaction.CommitAsync();
                // Called after commit, so the caller gets the same nested shape as GetById, with
                // generated ids.
                return await GetById(entity.RecipeId, clientId, clientUserId);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await LogError(ex, this.GetType().Name + "/Insert", clientId, clientUserId, model);
                return null;
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Clears IsLock on the record from the two-argument GetById and saves it. Returns false
        /// when it is not found or on any error.
        /// </summary>
        public async Task<bool> RemoveLock(int id, int clientId, string clientUserId)
        {
            try
            {
                var recipe = await GetById(id, clientId);
                if (recipe == null)
                {
                    return false;
                }
                recipe.IsLock = false;
                await db.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                await LogError(ex, this.GetType().Name + "/RemoveLock", clientId, clientUserId, id);
                return false;
            }
        }

        /// <summary>
        /// Loads the recipe with its amounts, choices and options. Because option amounts also
        /// carry this RecipeId, they are removed with entity.RecipeAmount. All rows go in one save
        /// inside one transaction.
        /// </summary>
        public async override Task<bool> Delete(int id, int clientId, string clientUserId)
        {
            var transaction = db.Database.BeginTransaction();
            try
            {
                var entity = await db.Recipes
                    .Include(s => s.RecipeAmount)
                    .Include(s => s.RecipeChoice).ThenInclude(s => s.RecipeChoiceOption)
                    .FirstOrDefaultAsync(s => s.ClientId == clientId && s.RecipeId == id) ?? throw new Exception($"Recipe with Id = {id} Not Found");

                foreach(var choice in entity.RecipeChoice)
                {
                    db.RecipeChoiceOptions.RemoveRange(choice.RecipeChoiceOption);
                }

                db.RecipeChoices.RemoveRange(entity.RecipeChoice);
                db.RecipeAmounts.RemoveRange(entity.RecipeAmount);
                db.Recipes.Remove(entity);
                await db.SaveChangesAsync();

                await transaction.CommitAsync();
                return true;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                await LogError(ex, this.GetType().Name + "/Delete", clientId, clientUserId, id);
                return false;
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
        }


        /// <summary>
        /// Total counts every match before paging. Skip and Take then apply to the list sorted by
        /// name, descending.
        /// </summary>
        public async Task<SearchResponseViewModel> Search(RecipeSearchModel model, int clientId, string clientUserId)
        {
            try
            {
                var query = db.Recipes
                    .Include(s => s.RecipeCategory)
                    .Where(s => s.ClientId == clientId
                    && (string.IsNullOrEmpty(model.RecipeName) || s.Name.Contains(model.RecipeName))
                    && (model.Code == null || s.Code == model.Code)
                    && (model.RecipeCategoryId == null || s.RecipeCategoryId == model.RecipeCategoryId))
                    .AsNoTracking()
                    .Select(s => new
                    {
                        s.RecipeId,
                        s.Name,
                        s.RecipeCategoryId,
                        s.Code,
                        s.CookingMinutes,
                        s.BasePrice,
                        s.Description,
                        s.Image,
                        s.IsLock,
                        RecipeCategory = s.RecipeCategory == null ? null : new
                        {
                            s.RecipeCategory.Code,
                            s.RecipeCategory.Name
                        }
                    }).OrderByDescending(s => s.Name);

                var result = new SearchResponseViewModel();
                result.Total = await query.CountAsync();
                result.Data = await query.Skip(model.Skip).Take(model.Take).ToListAsync();
                return result;
            }
            catch (Exception ex)
            {
                await LogError(ex, this.GetType().Name + "/Search", clientId, clientUserId, model);
                return null;
            }
        }

        /// <summary>
        /// includeIds is a comma list of recipe ids that are always returned alongside the term
        /// matches. int.Parse throws on an empty or non-numeric entry such as "1,,2". That lands in
        /// the catch and the method returns null.
        /// </summary>
        public async Task<dynamic?> SearchByTrem(string term, int? recipeCategoryId, string includeIds, int clientId, string clientUserId)
        {
            try
            {
                int[] ids = null;
                if (!string.IsNullOrEmpty(includeIds))
                {
                    ids = includeIds.Split(',').Select(int.Parse).ToArray();
                }

                // At most 20 term matches, sorted by name. Codes are matched as text, so term "12"
                // also finds code 312.
                var data = db.Recipes.Where(s => s.ClientId == clientId
                        && (recipeCategoryId == null || s.RecipeCategoryId == recipeCategoryId)
                        && (string.IsNullOrEmpty(term) || Model.CustomDBFunction.ReplaceAndLower(s.Name).Contains(Model.CustomDBFunction.ReplaceAndLower(term))
                            || s.Code.ToString().Contains(term)))
                    .AsNoTracking()
                    .OrderBy(s => s.Name)
                    .Take(20);
                if (ids != null)
                {
                    var idData = db.Recipes.AsNoTracking().Where(s => s.ClientId == clientId && ids.Contains(s.RecipeId));
                    // Included ids are appended after the 20-row cap, so they appear even when
                    // they are not among the top matches.
                    data = data.Concat(idData);
                }

                return await data.Select(s => new
                    {
                        s.RecipeId,
                        s.Code,
                        s.Name,
                        s.RecipeCategoryId,
                        s.CookingMinutes,
                        s.BasePrice,
                        s.Image,
                        s.IsLock,
                    })
                    .Distinct()
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                await LogError(ex, this.GetType().Name + "/SearchByTrem", clientId, clientUserId, term);
                return null;
            }
        }

    }
}
