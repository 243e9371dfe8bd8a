using AutoMapper;
using ClientModel.PlanningSection;
using ClientModel.ProductsInvoiceSection;
using ClientModel.PurchaseInvoiceSection;
using ClientModel.ReceiverSection;
using ClientModel.SellInvoiceSection;
using ClientModel.Shared;
using ClientModel.StoreSection;
using ClientService.Shared.FileSection;
using ClientService.Shared.SystemSection.SetLastAccessTimeToUserTableService;
using Core.Exceptions;
using Microsoft.EntityFrameworkCore;
using Mongo;
using Model;
using Model.AccountSection;
using Model.FileSection;
using Model.PlanningSection;
using Model.PlanningSection.PlanningSupplierStoreApprovalSection;
using Model.PlanningSection.PlanningVisitorStoreApprovalSection;
using Model.ProductSection;
using MongoDB.Bson;
using MongoDB.Driver;

namespace ClientService.SellerSection.Helper;

public class SellerHelper(
    SqlContext db,
    IMapper mapper,
    IMongoDatabaseSettings mongoDBSettings,
    IMongoClient mongoClient) : BaseService(db, mapper, mongoDBSettings, mongoClient), ISellerHelper
{
    public async Task<decimal> GetSellingCommission(int productPriceTypeId, int productUnitId)
    {
        var productPrice = await db.ProductPrices.Where(s => s.ProductPriceTypeId == productPriceTypeId && s.ProductUnitId == productUnitId)
            .FirstOrDefaultAsync();
        if (productPrice == null)
            return 0;
        return productPrice.SellingCommission;
    }
}
