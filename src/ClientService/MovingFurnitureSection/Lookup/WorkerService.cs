/*
 * Serves worker lookups through BaseBusinessService, mapping Worker entities to WorkerViewModel.
 * The constructor only forwards the SQL context, mapper and Mongo settings.
 */
using AutoMapper;
using Core;
using ClientModel.MovingFurnitureSection.Lookup;
using Mongo;
using MongoDB.Driver;

namespace ClientService.MovingFurnitureSection.Lookup
{
    public class WorkerService : BaseBusinessService<Model.MovingFurnitureSection.Lookup.Worker, WorkerViewModel>, IWorkerService
    {
        public WorkerService(Model.SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient)
            : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }
    }
}
