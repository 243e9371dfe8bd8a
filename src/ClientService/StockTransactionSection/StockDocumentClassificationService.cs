/*
 * Binds the stock document classification entity to its view model through the generic base
 * business service, adding no members beyond a constructor.
 */
using AutoMapper;
using ClientModel.StockTransactionSection;
using Model;
using Model.StockTransactionSection;
using Mongo;
using MongoDB.Driver;

namespace ClientService.StockTransactionSection
{
    public class StockDocumentClassificationService : BaseBusinessService<Model.StockTransactionSection.StockDocumentClassification, ClientModel.StockTransactionSection.StockDocumentClassificationViewModel>, IStockDocumentClassificationService
    {
        #region Constructor

        /// <summary>
        /// Hands the SQL context, mapper and MongoDB settings and client unchanged to the base
        /// constructor.
        /// </summary>
        public StockDocumentClassificationService(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }

        #endregion
    }
}
