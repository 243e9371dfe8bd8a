/*
 * Finds a sales bill by its code within a client and branch, checks that it is still inside the
 * client's configured return window, and returns it together with the returns already recorded
 * against it. Each bill line carries a UsedCount, which lets the caller work out how much of that
 * line can still be returned. Any failure, including a missing bill or an expired window, is
 * logged and yields null instead of an exception.
 */
using ClientModel.StockTransactionSection.Sales;
using Core.Enum.Table;
using Core.Model.ClientSection.ClientConfiguration;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.StockTransactionSection.Sales;

namespace ClientService.StockTransactionSection
{
    public partial class ReturnedSalesBillService : BaseBusinessService<ReturnedSalesBill, ReturnedSalesBillViewModel>, IReturnedSalesBillService
    {
        /// <summary>
        /// The result is an anonymous object with returnedSalesBill and salesBill members, or null
        /// when anything throws.
        /// </summary>
        public async Task<object> CheckReturnedSalesBill(int salesBillCode, int clientId, int? clientBranchId)
        {
            try
            {
                var salesBill = await db.SalesBills.Include(s => s.Customer).Include(s => s.Seller).Include(s => s.SalesBillItem).ThenInclude(s => s.Product).ThenInclude(s => s.ProductUnit).ThenInclude(s => s.Unit).Include(s => s.SalesBillItem).ThenInclude(s => s.ProductUnit).ThenInclude(s => s.Unit).Include(s => s.SalesBillItem).ThenInclude(s => s.ReturnedSalesBillItem).Include(s => s.ProductPriceType).Where(s => s.Code == salesBillCode && s.ClientId == clientId && s.ClientBranchId == clientBranchId).Select(s => new
                {
                    s.SalesBillId,
                    s.Code,
                    s.ReleaseDate,
                    s.Notes,
                    s.Total,
                    s.IsPaid,
                    Customer = s.Customer.Name,
                    Seller = s.Seller.Name,
                    ProductPriceType = s.ProductPriceType.Name,
                    SalesBillItem = s.SalesBillItem.Select(m => new
                    {
                        m.SalesBillItemId,
                        m.Code,
                        m.ProductId,
                        Product = m.Product.Name,
                        Unit = m.ProductUnit.Unit.Name,
                        m.ProductUnitId,
                        m.Count,
                        UsedCount = m.ReturnedSalesBillItem.Sum(x => x.Count),
                        m.ItemPrice,
                        m.ItemDiscount,
                        m.ItemVat,
                        m.Notes,
                        m.ExpirationDate
                    })
                }).FirstOrDefaultAsync();

                if (salesBill == null)
                {
                    throw new Exception("SalesBill Not Found");
                }

                var productConfig = await ClientConfig<ProductConfig>(clientId, ClientConfigurationTypeEnum.Product);
                // With DaysAllowedReturns 14, a bill released at noon on day 1 can be returned
                // until noon on day 15; ReleaseDate is compared against UTC time.
                if (DateTime.UtcNow > salesBill.ReleaseDate.AddDays(productConfig.DaysAllowedReturns))
                    throw new Exception("Number of days allowed for returns is finished");

                // Filters by client but not by branch; the query only runs at the ToListAsync
                // call.
                var returnedSalesBills = db.ReturnedSalesBills.Include(s => s.SalesBill).Where(s => s.SalesBillId == salesBill.SalesBillId && s.ClientId == clientId).Select(s => new
                {
                    s.ReturnedSalesBillId,
                    s.Code,
                    s.SalesBillId,
                    s.ReleaseDate,
                    s.Notes,
                    s.Total
                });
                var returnedSalesBill = await returnedSalesBills.ToListAsync();
                return new { returnedSalesBill, salesBill };
            }
            catch (Exception ex)
            {
                // Swallowing the exception here means callers see the same null for every failure
                // cause.
                await LogError(ex, $"{GetType().Name}/CheckReturnedSalesBill", clientId, clientUserId: null, salesBillCode);
                return null;
            }

        }

    }
}
