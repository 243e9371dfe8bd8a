using AutoMapper;
using ClientService.Domain;
using ClientService.Framework;
using ClientService.Helpers;
using ClientModel.ShipmentSection;
using Core.ExceptionSection;
using DevExpress.Data.Filtering;
using Model;
using Model.Authentication;
using Model.MongoModels;
using Model.ShipmentSection;
using MongoDB.Driver;
using Mongo;

namespace ClientService.AdditionalCostSection
{
    public class AdditionalCostService : BaseBusinessService<AdditionalCost, AdditionalCostViewModel>, IAdditionalCostService
    {
        public AdditionalCostService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }
    }
}
