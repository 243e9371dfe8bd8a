/*
 * Reads the selling commission stored on a product price row, found by price type and product
 * unit.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Mongo;
using Model;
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
        // Both ids must match; with several matching rows, whichever the database returns first
        // wins.
        var productPrice = await db.ProductPrices.Where(s => s.ProductPriceTypeId == productPriceTypeId && s.ProductUnitId == productUnitId)
            .FirstOrDefaultAsync();
        // No matching price yields commission 0 rather than an error.
        if (productPrice == null)
            return 0;
        return productPrice.SellingCommission;
    }
}
