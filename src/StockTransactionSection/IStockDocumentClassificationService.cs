/*
 * Stock document classifications served through IBaseBusinessService, with no extra members.
 */
using ClientModel.StockTransactionSection;
using Model.StockTransactionSection;

namespace ClientService.StockTransactionSection;

public interface IStockDocumentClassificationService : IBaseBusinessService<StockDocumentClassification, StockDocumentClassificationViewModel>
{
}
