/*
 * Describes four stock documents (incoming, outgoing under the name Outcoming, transfer, and order
 * request) along with a classification lookup. Each document follows the same shape: a nullable id
 * and Code through ICodeInterface, a date, notes, an item list that starts empty, and a nullable
 * _Delete id list. Item lines name a product and unit and give a float Count. The incoming,
 * outgoing and transfer items also carry an optional expiry date. Each document has a matching
 * search model with list, code and notes filters, a from/to date pair, and Skip/Take paging.
 */
using Core.Interface;

namespace ClientModel.StockTransactionSection
{
    /// <summary>
    /// An incoming document belongs to one stock through a required ClientStockId.
    /// </summary>
    public class StockIncomingViewModel : ICodeInterface
    {
        public int? StockIncomingId { get; set; }
        public int? Code { get; set; }
        public int ClientStockId { get; set; }
        public DateTime IncomingDate { get; set; }
        /// <summary>
        /// Holds the key of a StockDocumentClassificationViewModel. It is nullable, so a document
        /// may have no classification.
        /// </summary>
        public int? StockDocumentClassificationId { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// Starts as an empty list, so a document with no lines is never null.
        /// StockIncomingItem_Delete has no initializer and stays null until set.
        /// </summary>
        public List<StockIncomingItemViewModel> StockIncomingItem { get; set; } = new();
        public List<int>? StockIncomingItem_Delete { get; set; }
    }

    public class StockIncomingItemViewModel
    {
        public int? StockIncomingItemId { get; set; }
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        /// <summary>
        /// Count is a float, so fractional quantities are allowed.
        /// </summary>
        public float Count { get; set; }
        /// <summary>
        /// Nullable, for items that have no expiry date.
        /// </summary>
        public DateTime? ExpirationDate { get; set; }
        public string? Notes { get; set; }
    }

    public class StockIncomingSearchModel
    {
        public List<int>? ClientStockList { get; set; }
        /// <summary>
        /// The classification filter is a list, so one search can match several classifications.
        /// </summary>
        public List<int>? StockDocumentClassificationList { get; set; }
        public int? Code { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// The date range is two nullable bounds, so either end can be left unset.
        /// </summary>
        public DateTime? IncomingDateFrom { get; set; }
        public DateTime? IncomingDateTo { get; set; }
        /// <summary>
        /// Both Skip and Take start at 0 because nothing initializes them.
        /// </summary>
        public int Skip { get; set; }
        public int Take { get; set; }
    }

    public class StockOutcomingViewModel : ICodeInterface
    {
        public int? StockOutcomingId { get; set; }
        public int? Code { get; set; }
        /// <summary>
        /// Mirrors the incoming document field for field, except for the date name, which is
        /// OutcomingDate.
        /// </summary>
        public int ClientStockId { get; set; }
        public DateTime OutcomingDate { get; set; }
        public int? StockDocumentClassificationId { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// Starts empty, the same as StockIncomingItem.
        /// </summary>
        public List<StockOutcomingItemViewModel> StockOutcomingItem { get; set; } = new();
        public List<int>? StockOutcomingItem_Delete { get; set; }
    }

    public class StockOutcomingItemViewModel
    {
        public int? StockOutcomingItemId { get; set; }
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        public float Count { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string? Notes { get; set; }
    }

    public class StockOutcomingSearchModel
    {
        public List<int>? ClientStockList { get; set; }
        /// <summary>
        /// Filters the outgoing documents in the same way StockIncomingSearchModel filters incoming
        /// ones.
        /// </summary>
        public List<int>? StockDocumentClassificationList { get; set; }
        public int? Code { get; set; }
        public string? Notes { get; set; }
        public DateTime? OutcomingDateFrom { get; set; }
        public DateTime? OutcomingDateTo { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
    }

    public class StockTransferViewModel : ICodeInterface
    {
        public int? StockTransferId { get; set; }
        public int? Code { get; set; }
        /// <summary>
        /// A transfer names two stocks instead of one ClientStockId, and both are required ints. It
        /// has no classification field.
        /// </summary>
        public int FromClientStockId { get; set; }
        public int ToClientStockId { get; set; }
        public DateTime TransferDate { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// Starts empty, and its _Delete companion stays null until set.
        /// </summary>
        public List<StockTransferItemViewModel> StockTransferItem { get; set; } = new();
        public List<int>? StockTransferItem_Delete { get; set; }
    }

    public class StockTransferItemViewModel
    {
        public int? StockTransferItemId { get; set; }
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        public float Count { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public string? Notes { get; set; }
    }

    public class StockTransferSearchModel
    {
        /// <summary>
        /// The source side and the destination side each get their own filter list.
        /// </summary>
        public List<int>? FromClientStockList { get; set; }
        public List<int>? ToClientStockList { get; set; }
        public int? Code { get; set; }
        public string? Notes { get; set; }
        /// <summary>
        /// The bounds apply to TransferDate. Skip and Take below start at 0.
        /// </summary>
        public DateTime? TransferDateFrom { get; set; }
        public DateTime? TransferDateTo { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
    }

    /// <summary>
    /// An order request has no stock and no classification, only a date, notes and items.
    /// </summary>
    public class OrderRequestViewModel : ICodeInterface
    {
        public int? OrderRequestId { get; set; }
        public int? Code { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string? Notes { get; set; }
        public List<OrderRequestItemViewModel> OrderRequestItem { get; set; } = new();
        public List<int>? OrderRequestItem_Delete { get; set; }
    }

    /// <summary>
    /// Order request lines have no ExpirationDate, unlike the other three item types here.
    /// </summary>
    public class OrderRequestItemViewModel
    {
        public int? OrderRequestItemId { get; set; }
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        public float Count { get; set; }
        public string? Notes { get; set; }
    }

    /// <summary>
    /// There is no stock or classification filter, which matches the fields that
    /// OrderRequestViewModel has.
    /// </summary>
    public class OrderRequestSearchModel
    {
        public int? Code { get; set; }
        public string? Notes { get; set; }
        public DateTime? ReleaseDateFrom { get; set; }
        public DateTime? ReleaseDateTo { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
    }

    public class StockDocumentClassificationViewModel : ICodeInterface
    {
        public int? StockDocumentClassificationId { get; set; }
        public int? Code { get; set; }
        /// <summary>
        /// Name starts as an empty string, so a new classification never has a null name.
        /// </summary>
        public string Name { get; set; } = "";
    }
}
