/*
 * Returned-sales-bill helpers that check a return against its original sales bill and turn a
 * returned bill into stock items for the stock transaction log. RebuildLog walks every returned
 * bill of a client and rewrites its log entry from a list built by GenerateStockItemList, using
 * the original sale's stock. The two validation methods throw plain exceptions to reject a return.
 */
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using ClientService.StockTransactionSection.Helper;
using Core.Enum.Table;
using Core.Model;
using Core.Model.ClientSection.ClientConfiguration;
using ClientService.ClientSection;

namespace ClientService.StockTransactionSection
{

    public partial class ReturnedSalesBillService : BaseBusinessService<Model.StockTransactionSection.Sales.ReturnedSalesBill, ClientModel.StockTransactionSection.Sales.ReturnedSalesBillViewModel>, IReturnedSalesBillService
    {
        public async Task RebuildLog(int clientId, string clientUserId)
        {
            try
            {
                var list = await db.ReturnedSalesBills.Where(s => s.ClientId == clientId).Include(s => s.ReturnedSalesBillItem).Include(s => s.SalesBill).ToListAsync();
                foreach (var item in list)
                {
                    // The item list is re-queried per bill by id and client rather than taken from
                    // the loaded Include.
                    await _stockTransactionLogHelper.Update(type, item.ReturnedSalesBillId, item.SalesBill.ClientStockId, item.ReleaseDate, await GenerateStockItemList(item.ReturnedSalesBillId, clientId), clientId, clientUserId);
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the loop at that bill; bills already processed keep their
                // rewritten entries, and the error is logged, not rethrown.
                await LogError(ex, GetType().Name + "/RebuildLog", clientId, clientUserId);
            }
        }
        private async Task ReturnedSalesBillValidation(ClientModel.StockTransactionSection.Sales.ReturnedSalesBillViewModel model, int clientId)
        {
            var salesBill = await db.SalesBills.FirstOrDefaultAsync(s => s.SalesBillId == model.SalesBillId && s.ClientId == clientId) ?? throw new Exception("It is not possible ... sales bill not found");
            var saleConfig = await ClientConfig<ProductConfig>(clientId, ClientConfigurationTypeEnum.Product);
            // Example: a sale released on day 0 with DaysAllowedReturns of 7 accepts returns until
            // day 7.
            var allowedDate = salesBill.ReleaseDate.AddDays(saleConfig.DaysAllowedReturns);
            // Rejects a return dated before the sale, or any request made after the allowed
            // window, measured against the current UTC time.
            if (salesBill.ReleaseDate > model.ReleaseDate || DateTime.UtcNow > allowedDate)
            {
                throw new Exception("Date of Returned Cannot be Smaller Than Sales || Number of days allowed for returns is finished");
            }
       }

       private async Task ReturnedSalesBillItemValidation(float count, int salesBillItemId, int salesBillId, int returnedSalesBillId)
       {
           var salesBillItems = await db.SalesBillItems.Where(s => s.SalesBillItemId == salesBillItemId && s.SalesBillId == salesBillId).ToListAsync();
           // Excluding the bill being validated keeps an edited bill from counting its own earlier
           // quantities. Example: 10 sold, 3 returned on other bills, so at most 7 may be returned
           // here and 8 throws.
           var returned = await db.ReturnedSalesBillItems.Where(s => s.SalesBillItemId == salesBillItemId && s.ReturnedSalesBillId != returnedSalesBillId).SumAsync(s => s.Count);
           if (salesBillItems == null || salesBillItems.Count == 0 || count > salesBillItems.Sum(s => s.Count) - returned)
           {
               throw new Exception("It is not possible to return an item that is not on the sales bill");
           }
       }
       private async Task<List<StockItemModel>> GenerateStockItemList(int id, int clientId)
       {
            // Read-only query scoped to the client; product, unit and expiration come from the
            // originating sales bill item.
            var result = await db.ReturnedSalesBills.AsNoTracking().Where(s => s.ReturnedSalesBillId == id && s.ClientId == clientId).Include(s => s.ReturnedSalesBillItem).ThenInclude(s => s.SalesBillItem).FirstOrDefaultAsync();
            if (result == null)
            {
                throw new Exception("Returned Sales Bill Not Found");
            }

            var list = new List<StockItemModel>();
            foreach (var item in result.ReturnedSalesBillItem)
            {
                // Count comes from the returned line, not the sold quantity.
                var model = new StockItemModel
                {
                    Count = item.Count,
                    ProductId = item.SalesBillItem.ProductId,
                    ExpirationDate = item.SalesBillItem.ExpirationDate,
                    ProductUnitId = item.SalesBillItem.ProductUnitId,
                    Notes = item.Notes
                };
                list.Add(model);
            }

            return list;
       }
       }
}
