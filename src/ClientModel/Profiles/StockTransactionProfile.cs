/*
 * AutoMapper maps for stock documents: incoming, outgoing and transfer records, order requests,
 * document classifications, sales bills, returned sales bills, purchase invoices and their
 * returns, each with its item lines. Most pairs use ReverseMap. Sales bills and returned sales
 * bills instead define each direction with its own CreateMap call.
 */
using AutoMapper;
using ClientModel.StockTransactionSection;
using Model.StockTransactionSection;
using ClientModel.StockTransactionSection.Invoice;
using ClientModel.StockTransactionSection.Sales;
using Model.StockTransactionSection.Invoice;
using Model.StockTransactionSection.Sales;

namespace ClientModel.Profiles
{
    public class StockTransactionProfile : Profile
    {
        public StockTransactionProfile()
        {
            // ReverseMap here also sets up the view-model-to-entity map, which by AutoMapper's
            // default can unflatten prefixed names into related objects.
            CreateMap<StockIncoming, StockIncomingViewModel>().ReverseMap();
            CreateMap<StockIncomingItem, StockIncomingItemViewModel>().ReverseMap();
            CreateMap<StockOutcoming, StockOutcomingViewModel>().ReverseMap();
            CreateMap<StockOutcomingItem, StockOutcomingItemViewModel>().ReverseMap();
            CreateMap<StockTransfer, StockTransferViewModel>().ReverseMap();
            CreateMap<StockTransferItem, StockTransferItemViewModel>().ReverseMap();
            CreateMap<OrderRequest, OrderRequestViewModel>().ReverseMap();
            CreateMap<OrderRequestItem, OrderRequestItemViewModel>().ReverseMap();
            CreateMap<StockDocumentClassification, StockDocumentClassificationViewModel>().ReverseMap();
            // Bills and invoices map each way on their own, so a view model's flattened names (CustomerName,
            // SalesBillCode) are never unflattened into new related rows.
            CreateMap<SalesBill, SalesBillViewModel>();
            CreateMap<SalesBillViewModel, SalesBill>();
            CreateMap<SalesBillItem, SalesBillItemViewModel>();
            CreateMap<SalesBillItemViewModel, SalesBillItem>();
            // Returned sales bills and their items are split into two one-way maps, the same as
            // sales bills.
            CreateMap<ReturnedSalesBill, ReturnedSalesBillViewModel>();
            CreateMap<ReturnedSalesBillViewModel, ReturnedSalesBill>();
            CreateMap<ReturnedSalesBillItem, ReturnedSalesBillItemViewModel>();
            CreateMap<ReturnedSalesBillItemViewModel, ReturnedSalesBillItem>();
            // Purchase invoices and their returns use ReverseMap like the stock documents above.
            CreateMap<PurchaseInvoice, PurchaseInvoiceViewModel>().ReverseMap();
            CreateMap<PurchaseInvoiceItem, PurchaseInvoiceItemViewModel>().ReverseMap();
            CreateMap<ReturnedPurchaseInvoice, ReturnedPurchaseInvoiceViewModel>().ReverseMap();
            CreateMap<ReturnedPurchaseInvoiceItem, ReturnedPurchaseInvoiceItemViewModel>().ReverseMap();
        }
    }
}
