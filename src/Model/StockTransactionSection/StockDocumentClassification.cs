/*
 * A client's named categories for stock documents.
 */
namespace Model.StockTransactionSection
{
    public class StockDocumentClassification : BaseClientEntity
    {
        public int StockDocumentClassificationId { get; set; }
        public string Name { get; set; } = "";
    }
}
