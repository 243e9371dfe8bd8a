/*
 * Edits a client's recipe category and blocks moving it under itself or any of its descendants.
 * Edit validates the record, gathers all descendant ids through recursive database queries, then
 * calls the base edit. Any exception is logged and returned as null.
 */
using ClientModel.RecipeSection;
using ClientService.RecipeSection;
using DevExpress.XtraReports.UI;
using Model;
using AutoMapper;
using Model.RecipeSection;
using Microsoft.EntityFrameworkCore;
using Mongo;
using MongoDB.Driver;
using System.Linq;

namespace ClientService.RecipeSection
{
    public class RecipeCategoryService : BaseBusinessService<RecipeCategory, RecipeCategoryViewModel>, IRecipeCategoryService
    {
        public RecipeCategoryService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings,IMongoClient mongoClient) : base(db, mapper, mongoDBSettings,mongoClient)
        {

        }

        public override async Task<RecipeCategoryViewModel> Edit(RecipeCategoryViewModel model,int clientId,string clientUserId)
        {
            try
            {

                var found = await FoundValidation(model,clientId);
                if (found == null)
                    return null;
                if (model.ParentId != null)
                {
                    List<int> children = await GetAllChildren(found.RecipeCategoryId);
                    // For example, if category 5 has child 8 and 8 has child 12, then setting 5's
                    // ParentId to 5, 8 or 12 throws.
                    if (model.ParentId == found.RecipeCategoryId || children.Contains(model.ParentId.Value))
                        throw new Exception("A father cannot be one of the children.");
                }
                return await base.Edit(model,clientId, clientUserId);
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Edit",clientId, clientUserId, model);
                return null;
            }
        }
        private async Task<List<int>> GetAllChildren(int id)
        {
            List<int> children = new List<int>();

            // Each call loads one category with its direct children. An unknown id throws, and
            // Edit logs it.
            RecipeCategory? category = await db.RecipeCategories.Include(s => s.Children).FirstOrDefaultAsync(dc => dc.RecipeCategoryId == id) ?? throw new Exception("object not found");

            children.AddRange(category.Children.Select(s => s.RecipeCategoryId).ToList());

            // Loops over a copy because the list grows inside the loop. Recursion goes one level
            // deeper for each tree level.
            foreach (int child in children.ToList())
            {
                children.AddRange(await GetAllChildren(child));
            }

            return children;
        }
    }
}
