using AutoMapper;
using ClientData.DbContext;
using ClientData.Repository;
using ClientData.Repository.MovingFurnitureSection;
using ClientModel.MovingFurnitureSection;
using ClientModel.SupplyGroupsSection;
using Core.Model;
using Core.Service;
using Data.Repository;
using Microsoft.EntityFrameworkCore;

namespace ClientService.MovingFurnitureSection
{
    public partial class MovingFurnitureService : BaseBusinessService<Model.MovingFurnitureSection.MovingFurniture, MovingFurnitureViewModel>, IMovingFurnitureService
    {
    }
}
