using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Model;
using Mongo;
using MongoDB.Driver;

namespace ClientService.ProductSection.Helper
{
    public class ProductHelper : BaseService, IProductHelper
    {
        public ProductHelper(SqlContext db, IMapper mapper, IMongoDatabaseSettings mongoDBSettings, IMongoClient mongoClient) : base(db, mapper, mongoDBSettings, mongoClient)
        {
        }

        // How many of the product's smallest unit (or of productUnitFinishId's unit) one productUnitId holds:
        // a unit holds the product of the conversion factors of itself and of every unit ordered after it.
        public async Task<double> ConvertToSmallUnit(int clientId, int productId, int productUnitId, int? productUnitFinishId = null)
        {
            var units = await db.ProductUnits.AsNoTracking().Where(s => s.ClientId == clientId && s.ProductId == productId).ToListAsync();

            double SmallUnits(int id)
            {
                // An id that is not among this product's units throws rather than counting as one.
                var unit = units.FirstOrDefault(s => s.ProductUnitId == id) ?? throw new Exception("Product Unit " + id + " Not Found");
                double factor = 1;
                foreach (var u in units)
                {
                    // Null or zero factors count as 1, so a result is never zero and the division
                    // below never divides by zero.
                    if (u.ConversionFactor != null && u.ConversionFactor != 0 && u.Order >= unit.Order)
                        factor *= u.ConversionFactor.Value;
                }
                return factor;
            }

            // Example: box (Order 1, factor 10), pack (Order 2, factor 6), piece (Order 3, no
            // factor): box holds 60, pack 6, so box to pack is 60 / 6 = 10.
            return productUnitFinishId.HasValue ? SmallUnits(productUnitId) / SmallUnits(productUnitFinishId.Value) : SmallUnits(productUnitId);
        }
    }
}
