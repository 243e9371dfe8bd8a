/*
 * Registers client money transaction categories as a business service over BaseBusinessService,
 * mapping the ClientMoneyTransactionCategory entity to its view model. The class adds no members
 * of its own.
 */
using AutoMapper;
using ClientModel.ClientSection;
using Mongo;
using MongoDB.Driver;

namespace ClientService.ClientSection
{

    public class ClientMoneyTransactionCategoryService : BaseBusinessService<Model.ClientSection.ClientMoneyTransactionCategory, ClientMoneyTransactionCategoryViewModel>, IClientMoneyTransactionCategoryService
    {
        public ClientMoneyTransactionCategoryService(Model.SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient)
            : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }


    }
}
