/*
 * Builds a PDF receipt for one furniture-moving order of a client. It loads the order with its
 * customer and client, turns its items into report rows, sums the payments, works out the total
 * and the remaining balance, fills the report's named parameters and exports the file. All three
 * queries filter by both order id and client id, so an order under another client is treated as
 * not found.
 */
namespace ClientService.MovingFurnitureSection;

using ClientModel.MovingFurnitureSection;
using DevExpress.XtraReports.UI;
using Microsoft.EntityFrameworkCore;
using Model;
using Model.MovingFurnitureSection;
using ClientReport;
using ClientReport.MovingFurnitureSection;
using Core.Helper;
using Model.MovingFurnitureSection.Lookup;

public partial class MovingFurnitureService : BaseBusinessService<MovingFurniture, MovingFurnitureViewModel>,
    IMovingFurnitureService
{
    /// <summary>
    /// Returns the path of the exported PDF, and throws if the order is not found for this client.
    /// </summary>
    public async Task<string> Print(int clientId, int id, string clientUserId)
    {
        // Customer and Client are included because their fields are copied into report parameters
        // below.
        var movingFurniture =
            await db.MovingFurnitures.Include(s => s.Customer).Include(s => s.Client)
                .FirstOrDefaultAsync(s => s.MovingFurnitureId == id && s.ClientId == clientId) ??
            throw new Exception($"MovingFurnitures with Id {id} Not Found");
        // Each row's Total is count times the discounted unit price: 3 items at 200 with a
        // discount of 20 give 540. The moving type becomes a fixed label, with a fallback label
        // for any other value.
        var movingFurnitureItems = await db.MovingFurnitureItems.Include(s => s.FurnitureType)
            .Where(s => s.MovingFurnitureId == id && s.ClientId == clientId).Select(s => new
            {
                s.Code,
                s.FurnitureType.Name,
                MovingType = s.MovingType == MovingTypeEnum.Up ? "طالع" : s.MovingType == MovingTypeEnum.Down ? "نازل" : s.MovingType == MovingTypeEnum.UpDown ? "طالع نازل" : "غير معروف",
                s.Floor,
                s.FloorTo,
                s.Notes,
                s.Count,
                s.ItemPrice,
                s.ItemDiscount,
                Total = s.Count * (s.ItemPrice - s.ItemDiscount)
            })
            .ToListAsync();
        // With no payments the sum is zero.
        var totalPaid = await db.MovingFurniturePayments.Where(p =>p.MovingFurnitureId == id && p.ClientId == clientId).SumAsync(p => p.Paid);
        var report = new MovingFurnitureReport();
        report.DataSource = movingFurnitureItems;
        BaseService.Pdf(report);
        // For example, 1000 + 100 additional + 50 shipment - 150 discount = 1000; with 400 paid,
        // the remaining balance is 600.
        var total = movingFurniture.Total + movingFurniture.AdditionalPrice + movingFurniture.ShipmentPrice - movingFurniture.Discount;
        var fullTotal = total - totalPaid;
        // The amount in words is the remaining balance, not the order total.
        var totalBywordsService = new ToWord((decimal)fullTotal, new CurrencyInfo(CurrencyInfo.Currencies.SAR));
        report.Parameters["MovingFurnitureCode"].Value = movingFurniture.Code.ToString();
        report.Parameters["TotalByWords"].Value = totalBywordsService.ConvertToArabic();
        report.Parameters["Total"].Value = movingFurniture.Total;
        report.Parameters["TotalPaid"].Value = totalPaid;
        // FullTotal gets the order total, and RemainingTotalPaid gets the balance after payments.
        report.Parameters["FullTotal"].Value = total;
        report.Parameters["RemainingTotalPaid"].Value = fullTotal;
        report.Parameters["AdditionalPrice"].Value = movingFurniture.AdditionalPrice;
        report.Parameters["ShipmentPrice"].Value = movingFurniture.ShipmentPrice;
        report.Parameters["Discount"].Value = movingFurniture.Discount;
        report.Parameters["CustomerName"].Value = movingFurniture.Customer.Name;
        report.Parameters["CustomerCode"].Value = movingFurniture.Customer.Code.ToString();
        report.Parameters["CustomerMobile"].Value = movingFurniture.Customer.Mobile;
        report.Parameters["RequestDate"].Value = movingFurniture.RequestDate;
        report.Parameters["ClientName"].Value = movingFurniture.Client.Name;
        report.Parameters["Notes"].Value = movingFurniture.Notes;
        // The file name is built from the client, the user and this service's runtime type name.
        var fileName = BaseService.GetReportPath(clientId, clientUserId, $"{GetType().Name}Report", "pdf");
        report.ExportToPdf(fileName);
        return fileName;
    }
}
