/*
 * Binds the inherited BaseBusinessService operations to AssayStatus entities and
 * AssayStatusViewModel, adding nothing beyond a constructor that forwards the SQL context, mapper
 * and Mongo dependencies.
 */
using AutoMapper;
using ClientModel.EldalioSection;
using Core.Interface;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.EldalioSection;
using MongoDB.Driver;
using Mongo;

namespace ClientService.EldalioSection
{
    public class AssayStatusService : BaseBusinessService<AssayStatus, AssayStatusViewModel>, IAssayStatusService
    {
        public AssayStatusService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings,IMongoClient mongoClient) : base(db, mapper, mongoDBSettings,mongoClient)
        {

        }
    }
}
