/*
 * Exposes ClientCurrency records as ClientCurrencyViewModel through the shared generic base
 * service and adds no behaviour of its own.
 */
using AutoMapper;
using ClientModel.ClientSection;
using Model;
using Model.ClientSection;
using MongoDB.Driver;

namespace ClientService.ClientSection
{
    public class ClientCurrencyService : BaseBusinessService<ClientCurrency, ClientCurrencyViewModel>, IClientCurrencyService
    {
        /// <summary>
        /// Hands the SQL context, mapper and Mongo settings and client straight to the base.
        /// </summary>
        public ClientCurrencyService(SqlContext db, IMapper mapper, Mongo.IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient)
            : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }
    }
}
