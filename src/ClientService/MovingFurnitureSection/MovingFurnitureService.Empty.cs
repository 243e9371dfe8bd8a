using AutoMapper;
using ClientModel.MovingFurnitureSection;
using Core;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Mongo;
using MongoDB.Driver;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using Post;
using System.Linq.Expressions;

namespace ClientService.MovingFurnitureSection
{
    public partial class MovingFurnitureService : BaseBusinessService<Model.MovingFurnitureSection.MovingFurniture, MovingFurnitureViewModel>, IMovingFurnitureService
    {
       
    }
}
