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

        public override async Task<RecipeCategoryViewModel> Edit(RecipeCategoryViewModel model,int clinicId,string clinicUserId)
        {
            try
            {

                var found = await FoundValidation(model,clinicId);
                if (found == null)
                    return null;
                if (model.ParentId != null)
                {
                    List<int> children = await GetAllChildren(found.RecipeCategoryId);
                    if (model.ParentId == found.RecipeCategoryId || children.Contains(model.ParentId.Value))
                        throw new Exception("A father cannot be one of the children.");
                }
                return await base.Edit(model,clinicId, clinicUserId);
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/Edit",clinicId, clinicUserId, model);
                return null;
            }
        }
        private async Task<List<int>> GetAllChildren(int id)
        {
            List<int> childerns = new List<int>();

            RecipeCategory? category = await db.RecipeCategories.Include(s => s.Children).FirstOrDefaultAsync(dc => dc.RecipeCategoryId == id) ?? throw new Exception("object not found");

            childerns.AddRange(category.Children.Select(s => s.RecipeCategoryId).ToList());

            foreach (int child in childerns.ToList())
            {
                childerns.AddRange(await GetAllChildren(child));
            }

            return childerns;
        }
    }
}
