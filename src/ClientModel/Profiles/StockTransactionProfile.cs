using AutoMapper;
using ClientModel.StockTransactionSection;
using Model.StockTransactionSection;

namespace ClientModel.Profiles
{
    public class StockTransactionProfile : Profile
    {
        public StockTransactionProfile()
        {
            CreateMap<StockIncoming, StockIncomingViewModel>().ReverseMap();
            CreateMap<StockIncomingItem, StockIncomingItemViewModel>().ReverseMap();
            CreateMap<StockOutcoming, StockOutcomingViewModel>().ReverseMap();
            CreateMap<StockOutcomingItem, StockOutcomingItemViewModel>().ReverseMap();
            CreateMap<StockTransfer, StockTransferViewModel>().ReverseMap();
            CreateMap<StockTransferItem, StockTransferItemViewModel>().ReverseMap();
            CreateMap<OrderRequest, OrderRequestViewModel>().ReverseMap();
            CreateMap<OrderRequestItem, OrderRequestItemViewModel>().ReverseMap();
            CreateMap<StockDocumentClassification, StockDocumentClassificationViewModel>().ReverseMap();
        }
    }
}
