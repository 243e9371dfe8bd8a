/*
 * Drives the seller service on a TestHost: inserting, editing, filtering, looking sellers up by
 * term and deleting them, then the selling-commission log, per-seller totals, the spreadsheet
 * export and commission recalculation over one day of sales seeded through the product tests'
 * helpers.
 */
using System.IO.Compression;
using ClientModel.SellerSection;
using ClientService.SellerSection;
using ClientService.SellerSection.Helper;
using Model.ProductSection;
using Newtonsoft.Json.Linq;

namespace ClientService.Tests
{
    public class SellerTests
    {
        /// <summary>
        /// The seller service is built with a seller helper taken from the same host.
        /// </summary>
        static SellerService Service(TestHost host) => host.Service<SellerService>(host.Service<SellerHelper>());

        [Fact]
        public async Task Sellers_CrudSearchAndSearchByTerm()
        {
            using var host = new TestHost();
            var service = Service(host);
            var sami = await service.Insert(new SellerViewModel { Name = "Sami Ahmed", Mobile = "0100", Email = "Sami@Mail.com" }, 1, "u1");
            var omar = await service.Insert(new SellerViewModel { Name = "Omar", Mobile = "0111" }, 1, "u1");
            await service.Insert(new SellerViewModel { Name = "Sami Other" }, 2, "u2");

            omar.GenderId = 1;
            Assert.Equal(1, (await service.Edit(omar, 1, "u1")).GenderId);
            // Name and email filters ignore case and match by part, since "SAMI" and "sami@mail"
            // find the seller stored with mixed case and a full address.
            Assert.Equal(1, (await service.Search(new SellerSearchModel { SellerName = "SAMI", Email = "sami@mail" }, 1, "u1")).Total);
            Assert.Equal("Omar", JToken.FromObject((await service.Search(new SellerSearchModel { GenderId = 1 }, 1, "u1")).Data)[0]["Name"].ToString());
            // The term "011" finds the second seller by mobile, and the id passed in adds the
            // first seller, so both come back.
            var found = JToken.FromObject(await service.SearchByTrem("011", sami.SellerId.ToString(), 1, "u1"));
            Assert.Equal(["Omar", "Sami Ahmed"], found.Select(s => s["Name"].ToString()).Order());

            Assert.True(await service.Delete(sami.SellerId, 1, "u1"));
            Assert.Null(await service.GetById(sami.SellerId, 1, "u1"));
        }

        [Fact]
        public async Task SellingCommission_LogTotalPrintAndRecalculate()
        {
            using var host = new TestHost();
            var (_, milk, bread, priceTypeId) = await ProductTests.Seed(host);
            int breadUnit = bread.ProductUnit[0].ProductUnitId;
            host.Db.ProductPrices.Add(new ProductPrice { ClientId = 1, Code = 1, ProductId = bread.ProductId.Value, ProductUnitId = breadUnit, ProductPriceTypeId = priceTypeId, Cost = 10, SellingCommission = 0.5m });
            // Each sold line is read here as product, unit, count, price and commission: bread
            // gives 4 × 0.25 = 1 in commission, the two lines give 1 + 2 × 1 = 3, and sales come
            // to 4 × 10 + 2 × 100 = 240.
            ProductTests.SalesBill(host, priceTypeId, (bread.ProductId.Value, breadUnit, 4, 10, 0.25m), (milk.ProductId.Value, milk.ProductUnit[0].ProductUnitId, 2, 100, 1m));
            var service = Service(host);
            var day = new DateTime(2026, 2, 1);
            SellingCommissionSearchModel Model() => new() { DateFrom = day, DateTo = day };

            var log = await service.SellingCommissionLog(Model(), 1, "u1");
            Assert.Equal((2, 1f), (log.Total, (float)JToken.FromObject(log.Data).Single(r => (string)r["ProductName"] == "bread")["TotalCommission"]));
            var total = JToken.FromObject(await service.SellingCommissionTotal(Model(), 1, "u1")).Single();
            Assert.Equal(("Sami", 3f, 240f), ((string)total["SellerName"], (float)total["TotalCommission"], (float)total["TotalSales"]));
            // With only a start date, set to the day after the bills, nothing is found.
            Assert.Equal(0, (await service.SellingCommissionLog(new SellingCommissionSearchModel { DateFrom = day.AddDays(1) }, 1, "u1")).Total);

            var path = await service.PrintSellingCommissionTotal(Model(), 1, "u1");
            using (var zip = ZipFile.OpenRead(path))
            {
                // The export is an xlsx workbook, which is a zip, so the first sheet's XML is read
                // to find the header text, the seller name and the sales total.
                var sheet = new StreamReader(zip.GetEntry("xl/worksheets/sheet1.xml").Open()).ReadToEnd();
                Assert.Contains("ClientName: Client One", sheet);
                Assert.Contains("<t>Sami</t>", sheet);
                Assert.Contains("<t>240</t>", sheet);
            }

            Assert.True(await service.RecalculatingSalesCommission(day, day, 1, "u1"));
            // After recalculation the total is 2, which 4 breads at the 0.5 set in the price list
            // already give.
            Assert.Equal(2f, (float)JToken.FromObject(await service.SellingCommissionTotal(Model(), 1, "u1")).Single()["TotalCommission"]);
            // Without a start date the recalculation is refused and reports false.
            Assert.False(await service.RecalculatingSalesCommission(null, day, 1, "u1"));
        }
    }
}
