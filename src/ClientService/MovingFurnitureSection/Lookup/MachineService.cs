/*
 * Serves machine lookups through BaseBusinessService, mapping Machine entities to
 * MachineViewModel. The constructor only forwards its dependencies to the base.
 */
using AutoMapper;
using ClientModel.MovingFurnitureSection.Lookup;
using Mongo;
using MongoDB.Driver;

namespace ClientService.MovingFurnitureSection.Lookup
{
    public class MachineService : BaseBusinessService<Model.MovingFurnitureSection.Lookup.Machine, MachineViewModel>, IMachineService
    {
        public MachineService(Model.SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient)
            : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }
    }
}
