/*
 * Settings classes read from the Json of ClientConfiguration rows: assay profit ratios, messaging
 * providers and message texts, the return period for products and supplier code editing.
 */
using Core.Enum.Table;

namespace Core.Model.ClientSection.ClientConfiguration
{
    // The Json of the client's ClientConfiguration rows, one class a ClientConfigurationTypeEnum.
    public class MoneyConfig
    {
        public int UPVCAssayProfitRatio { get; set; }
        public int SecuritAssayProfitRatio { get; set; }
        public int RSAssayProfitRatio { get; set; }
        public int HandlerAssayProfitRatio { get; set; }
    }

    public class PostConfig
    {
        /// <summary>
        /// Null when no provider is set; AllSys and SMMControl each have their own credential
        /// fields below.
        /// </summary>
        public PostTypeEnum? ConfirmMessageBy { get; set; }
        public string? AllSysApiKey { get; set; }
        public string? SMMControlInstanceId { get; set; }
        public string? SMMControlAccessToken { get; set; }
        /// <summary>
        /// The message texts default to empty strings, so if a Json document omits them they stay
        /// empty rather than null.
        /// </summary>
        public string MovingFurnitureClientMessage { get; set; } = "";
        public string MovingFurnitureWorkerMessage { get; set; } = "";
        public string MovingFurnitureFeedBackClientMessage { get; set; } = "";
        public string? VisionApiKey { get; set; }
        public string? VisionApiUrl { get; set; }
        public string? VisionModel { get; set; }
    }

    public class ProductConfig
    {
        public int DaysAllowedReturns { get; set; }
    }

    public class SupplierConfig
    {
        public bool EnableCodeEdit { get; set; }
    }

    public class EldalioConfig
    {
    }
}
