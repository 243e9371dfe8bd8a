/*
 * Declares the price list contract: the base business operations for MovingFurniturePriceList
 * entities, plus Search returning a SearchResponseViewModel and SearchByTrem, which takes a term
 * and an includeIds string and returns an untyped object. Both take the client id and client user
 * id.
 */
using Core;
using Core.Model;
using ClientModel.MovingFurnitureSection;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using ClientModel.MovingFurnitureSection.Lookup;
using Post;
using Mongo;
using AutoMapper;
using ClientModel.ClientSection;

namespace ClientService.MovingFurnitureSection
{
    public interface IMovingFurniturePriceListService : IBaseBusinessService<Model.MovingFurnitureSection.MovingFurniturePriceList, MovingFurniturePriceListViewModel>, IBaseService
    {
        Task<SearchResponseViewModel> Search(MovingFurniturePriceListSearchModel model, int clientId, string clientUserId);
        Task<object> SearchByTrem(string term, string includeIds, int clientId, string clientUserId);
    }
}
