/*
 * Binds the generic business service base to Unit and its view model, declaring nothing beyond a
 * constructor.
 */
using AutoMapper;
using ClientModel.ProductSection;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.ProductSection;
using Mongo;
using MongoDB.Driver;

namespace ClientService.ProductSection
{
  public class UnitService : BaseBusinessService<Unit, UnitViewModel>, IUnitService
  {
    /// <summary>
    /// Hands every dependency unchanged to the base.
    /// </summary>
    public UnitService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
    {
    }
  }
}
