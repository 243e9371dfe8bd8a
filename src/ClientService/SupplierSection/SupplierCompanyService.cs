/*
 * Exposes supplier companies as a business service, taking all of its behaviour from the generic
 * base service typed on the SupplierCompany entity and its view model.
 */
using AutoMapper;
using ClientModel.SupplierSection;
using Microsoft.EntityFrameworkCore;
using Model.SupplierSection;
using Mongo;
using MongoDB.Driver;



namespace ClientService.SupplierSection
{

    public class SupplierCompanyService : BaseBusinessService<SupplierCompany, SupplierCompanyViewModel>, ISupplierCompanyService
    {
        /// <summary>
        /// Hands the SQL context, mapper and MongoDB settings and client straight to the base
        /// class, keeping no state of its own.
        /// </summary>
        public SupplierCompanyService(
      Model.SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings,
      MongoDB.Driver.IMongoClient mongoClient) : base(db, mapper, mongoDBSettings,
        mongoClient)
        {
        }

 

   

    }
}
