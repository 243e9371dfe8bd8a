/*
 * Declares the sales bill service on top of BaseBusinessService. It holds the helpers used by the
 * other parts of the class, along with two values that mark its stock movements: the stock log
 * type and an inOutType of -1. Insert and Edit pass inOutType to the stock statistics, and Delete
 * and Edit negate it to undo a bill. It also holds the discount and VAT calculation used for item
 * totals when the user may change pricing.
 */
using AutoMapper;
using ClientModel.StockTransactionSection.Sales;
using ClientPdfReports.StockTransactionSection.Sales;
using ClientService.ClientUserSection;
using ClientService.CustomerSection.Helper;
using ClientService.SellerSection.Helper;
using ClientService.StockTransactionSection.Helper;
using Core.Enum.Table;
using Core.Helper;
using Core.Model;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.StockTransactionSection.Sales;
using Mongo;
using Mongo.Precalculated.Customer;
using Mongo.Precalculated.StockTransaction;
using MongoDB.Driver;

namespace ClientService.StockTransactionSection
{
    public partial class SalesBillService : BaseBusinessService<SalesBill, SalesBillViewModel>, ISalesBillService
    {
        /// <summary>
        /// These helpers for customer statistics, permission checks, stock and customer logs, and
        /// seller commission are injected once and shared by every operation of this class.
        /// </summary>
        ICustomerStatisticsHelper customerStatisticsHelper;
        IClientUserService clientUserService;
        IStockTransactionLogHelper stockTransactionLogHelper;
        IStockTransactionStatisticsHelper stockTransactionStatisticsHelper;
        ICustomerTransactionLogHelper customerTransactionLogHelper;
        ISellerHelper sellerHelper;

        readonly string type;
        readonly int inOutType;
        public SalesBillService(SqlContext db, IMapper mapper, ICustomerStatisticsHelper customerStatisticsHelper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient, IClientUserService clientUserService, IStockTransactionLogHelper stockTransactionLogHelper, IStockTransactionStatisticsHelper stockTransactionStatisticsHelper, ICustomerTransactionLogHelper customerTransactionLogHelper,ISellerHelper sellerHelper) : base(db, mapper, mongoDBSettings, mongoClient)
        {
            this.customerStatisticsHelper = customerStatisticsHelper;
            this.clientUserService = clientUserService;
            this.stockTransactionLogHelper = stockTransactionLogHelper;
            this.stockTransactionStatisticsHelper = stockTransactionStatisticsHelper;
            this.customerTransactionLogHelper = customerTransactionLogHelper;
            this.sellerHelper = sellerHelper;

            this.type = StockTransactionLogTypeEnum.SalesBill;
            this.inOutType = -1;
        }

        /// <summary>
        /// Fills in whichever discount form was not given, writing it back onto the item, and
        /// returns the item's line total including VAT. Example: Count 2, ItemPrice 100 and
        /// IsPercentage with 10 give an ItemDiscount of 10 and a total of 180; with ItemVat 14 the
        /// VAT is 25.2, so 205.2 is returned.
        /// </summary>
        private static float CalculateItemTotal(SalesBillItemViewModel item)
        {
            if (item.IsPercentage)
            {
                item.ItemDiscount = item.ItemDiscountPercentage * item.ItemPrice / 100;
            }
            else
            {
                // An amount discount is turned into a percentage of the price: an ItemDiscount of
                // 25 on an ItemPrice of 200 gives 12.5.
                item.ItemDiscountPercentage = item.ItemDiscount * 100 / item.ItemPrice;
            }

            float vat = item.Count * (item.ItemPrice - item.ItemDiscount) * (item.ItemVat / 100);
            float total = item.Count * (item.ItemPrice - item.ItemDiscount);

            return vat + total;
        }
    }
}
