/*
 * AutoMapper maps for recipes, all both ways: category, recipe, choice, choice option and amount,
 * which together cover every level of the nested recipe view model.
 */
using AutoMapper;
using ClientModel.RecipeSection;
using Model.RecipeSection;

namespace ClientModel.Profiles
{
    public class RecipeProfile : Profile
    {
        public RecipeProfile()
        {
            CreateMap<RecipeCategory, RecipeCategoryViewModel>().ReverseMap();
            CreateMap<Recipe, RecipeViewModel>().ReverseMap();
            CreateMap<RecipeChoice, RecipeChoiceViewModel>().ReverseMap();
            CreateMap<RecipeChoiceOption, RecipeChoiceOptionViewModel>().ReverseMap();
            CreateMap<RecipeAmount, RecipeAmountViewModel>().ReverseMap();
        }
    }
}
