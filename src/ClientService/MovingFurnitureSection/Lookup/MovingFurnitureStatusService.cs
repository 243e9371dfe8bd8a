/*
 * Serves moving-furniture statuses through BaseSystemLookupService rather than
 * BaseBusinessService, mapping MovingFurnitureStatus entities to their view model. The class adds
 * no members; its behaviour comes from that base.
 */
using AutoMapper;
using ClientModel.MovingFurnitureSection.Lookup;
using Core;
using Mongo;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace ClientService.MovingFurnitureSection.Lookup
{
    public class MovingFurnitureStatusService : BaseSystemLookupService<Model.MovingFurnitureSection.Lookup.MovingFurnitureStatus, MovingFurnitureStatusViewModel>, IMovingFurnitureStatusService
    {
        public MovingFurnitureStatusService(Model.SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient)
            : base(db, mapper, mongoDBSettings, mongoClient)
        {

        }
    }
}
