/*
 * Builds PDF reports of a single sales bill. Each public export loads the bill header with its
 * customer, price type and seller, and loads the bill's items with product and unit. It passes
 * both to ExportSalesBillPdf, which computes the summary totals and the amount in words and hands
 * them to ReportPdfExporter. The three exports differ only in the method name written to the error
 * log, and all use the SalesBillReport folder. A missing bill or any other exception is logged and
 * yields null.
 */
using ClientModel.StockTransactionSection.Sales;
using ClientPdfReports;
using ClientPdfReports.StockTransactionSection.Sales;
using Core.Helper;
using Microsoft.EntityFrameworkCore;

namespace ClientService.StockTransactionSection
{
    public partial class SalesBillService
    {
        /// <summary>
        /// Returns the string from ReportPdfExporter.ExportSalesBill, or null after logging when
        /// the bill is not found or the export fails.
        /// </summary>
        public async Task<string?> ExportReceiptReport(int id, int clientId, string clientUserId)
        {
            try
            {
                var data = await ReportHeaderData(id, clientId);
                var list = await ReportDetailsData(id, clientId);
                return ExportSalesBillPdf(data, list, clientId, clientUserId, "SalesBillReport");
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/ExportReceiptReport", clientId, clientUserId, id);
                return null;
            }
        }

        /// <summary>
        /// Takes the same steps and uses the same report folder as ExportReceiptReport; only the
        /// logged method name differs.
        /// </summary>
        public async Task<string?> ExportA5Report(int id, int clientId, string clientUserId)
        {
            try
            {
                var data = await ReportHeaderData(id, clientId);
                var list = await ReportDetailsData(id, clientId);
                return ExportSalesBillPdf(data, list, clientId, clientUserId, "SalesBillReport");
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/ExportA5Report", clientId, clientUserId, id);
                return null;
            }
        }

        public async Task<string?> ExportReport(int id, int clientId, string clientUserId)
        {
            try
            {
                var data = await ReportHeaderData(id, clientId);
                var list = await ReportDetailsData(id, clientId);
                return ExportSalesBillPdf(data, list, clientId, clientUserId, "SalesBillReport");
            }
            catch (Exception ex)
            {
                await LogError(ex, GetType().Name + "/ExportReport", clientId, clientUserId, id);
                return null;
            }
        }

        /// <summary>
        /// Throws when no bill with this id belongs to clientId, and the export methods catch this
        /// and return null.
        /// </summary>
        private async Task<Model.StockTransactionSection.Sales.SalesBill> ReportHeaderData(int id, int clientId)
        {
            return await db.SalesBills
                .Include(s => s.Customer)
                .Include(s => s.ProductPriceType)
                .Include(s => s.Seller)
                .Where(s => s.SalesBillId == id && s.ClientId == clientId)
                .FirstOrDefaultAsync()
                ?? throw new Exception("Sales bill Not Found");
        }

        /// <summary>
        /// Rows are loaded untracked and then projected in memory, so the null-conditional
        /// fallbacks give 0 or empty text when product or unit data is missing.
        /// </summary>
        private async Task<List<SalesBillDetailsReportModel>> ReportDetailsData(int id, int clientId)
        {
            // The row Total is Count * (ItemPrice - ItemDiscount) without VAT: Count 3, ItemPrice
            // 50 and ItemDiscount 5 give 135.
            return (await db.SalesBillItems.AsNoTracking()
                .Include(s => s.Product)
                .Include(s => s.ProductUnit)
                .ThenInclude(s => s.Unit)
                .Where(s => s.SalesBillId == id && s.ClientId == clientId)
                .ToListAsync())
                .Select(s => new SalesBillDetailsReportModel()
                {
                    ProductCode = s.Product?.Code ?? 0,
                    ProductName = s.Product?.Name ?? string.Empty,
                    ProductUnit = s.ProductUnit?.Unit?.Name ?? string.Empty,
                    BarCode = s.Product?.BarCode,
                    Count = s.Count,
                    ItemPrice = s.ItemPrice,
                    ItemDiscount = s.ItemDiscount,
                    Total = s.Count * (s.ItemPrice - s.ItemDiscount),
                    Color = s.Color,
                })
                .ToList();
        }

        private static string? ExportSalesBillPdf(Model.StockTransactionSection.Sales.SalesBill data, List<SalesBillDetailsReportModel> list, int clientId, string clientUserId, string reportFolderName)
        {
            // Adds shipment and additional expenses to the stored total less the bill discount:
            // Total 1000, Discount 50, ShipmentPrice 30 and AdditionalExpenses 20 give 1000.
            var grandTotal = data.Total - data.Discount + data.ShipmentPrice + (float)data.AdditionalExpenses;
            string moneyWord;
            // If converting the amount to Arabic words in EGP throws, the words are left empty and
            // the PDF is still produced.
            try
            {
                var tw = new ToWord((decimal)grandTotal, new CurrencyInfo(CurrencyInfo.Currencies.EGP));
                moneyWord = tw.ConvertToArabic();
            }
            catch
            {
                moneyWord = string.Empty;
            }

            // Sums Count * ItemPrice over the rows, before item discounts and VAT, while the
            // stored bill Total is shown as the after-discount figure.
            float totalBeforeDiscount = list.Sum(s => s.Count * s.ItemPrice);

            // GrandTotal and Total are both given the same grand total.
            var header = new SalesBillReportHeader()
            {
                SalesBillCode = data.Code.ToString(),
                CustomerName = data.Customer?.Name ?? string.Empty,
                CustomerCode = data.Customer?.Code.ToString() ?? string.Empty,
                CustomerPhone = data.Customer?.Mobile,
                SellerName = data.Seller?.Name ?? string.Empty,
                ReleaseDate = data.ReleaseDate,
                // Summary
                ItemsCount = list.Sum(s => s.Count),
                TotalBeforeDiscount = totalBeforeDiscount,
                TotalAfterDiscount = data.Total,
                ShipmentPrice = data.ShipmentPrice,
                AdditionalExpenses = (float)data.AdditionalExpenses,
                GrandTotal = grandTotal,
                Total = grandTotal,
                MoneyWord = moneyWord,
            };

            return ReportPdfExporter.ExportSalesBill(header, list, clientId, clientUserId, reportFolderName);
        }
    }
}
