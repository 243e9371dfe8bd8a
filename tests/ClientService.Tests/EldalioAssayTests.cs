using ClientService.EldalioSection;
using ClientService.EldalioSection.UPVCSegment.Cutting;
using Model.ClientSection;
using Model.CustomerSection;
using Model.EldalioSection.HandlerSegment.Assay;
using Model.EldalioSection.HandlerSegment.PriceList;
using Model.EldalioSection.RSSegment.Assay;
using Model.EldalioSection.SecuritSegment.Assay;
using Model.EldalioSection.SecuritSegment.PriceList;

namespace ClientService.Tests
{
    public class EldalioAssayTests
    {
        const string Money = "{\"RSAssayProfitRatio\":10,\"SecuritAssayProfitRatio\":10,\"HandlerAssayProfitRatio\":10,\"UPVCAssayProfitRatio\":10}";

        // Client 1's customer 1 and, when money is given, its money configuration (type 1) and finance configuration (type 2).
        static void Seed(TestHost host, string? money = Money)
        {
            host.Db.Customers.Add(new Customer { CustomerId = 1, ClientId = 1, Code = 7, Name = "Ahmed Ali", Mobile = "01000000000" });
            if (money != null)
                host.Db.ClientConfigurations.AddRange(new ClientConfiguration { ClientId = 1, ClientConfigurationTypeId = 1, Json = money },
                    new ClientConfiguration { ClientId = 1, ClientConfigurationTypeId = 2, Json = money });
            host.Db.SaveChanges();
        }

        static string Text(string path) => File.ReadAllText(path);

        [Fact]
        public async Task Reports_ExportEachSegmentsAssayAndNullForAnUnknownOne()
        {
            using var host = new TestHost();
            Seed(host);
            host.Db.RSAssaies.Add(new RSAssay { RSAssayId = 1, ClientId = 1, Code = 3, CustomerId = 1, ReleaseDate = new DateTime(2026, 1, 5), TotalProductCost = 1000, ProfitRatio = 10,
                RSAssayItem = [new RSAssayItem { ClientId = 1, Code = 1, Width = 200, Height = 150, Amount = 2, UnitCost = 1000, PriceBreakdown = "tier" }] });
            host.Db.HandlerPriceLists.Add(new HandlerPriceList { HandlerPriceListId = 1, ClientId = 1, Code = 1, Notes = "handrail list" });
            host.Db.HandlerAssaies.Add(new HandlerAssay { HandlerAssayId = 1, ClientId = 1, Code = 4, CustomerId = 1, HandlerPriceListId = 1, TotalProductCost = 500, ProfitRatio = 4,
                HandlerAssayItem = [new HandlerAssayItem { ClientId = 1, Code = 1, Width = 0, Height = 300, Amount = 2, UnitCost = 500 }] });
            host.Db.SecuritPriceLists.Add(new SecuritPriceList { SecuritPriceListId = 1, ClientId = 1, Code = 1 });
            host.Db.SecuritAssaies.Add(new SecuritAssay { SecuritAssayId = 1, ClientId = 1, Code = 5, CustomerId = 1, SecuritPriceListId = 1, TotalProductCost = 200, ProfitRatio = 10,
                SecuritAssayItem = [new SecuritAssayItem { ClientId = 1, Code = 1, Width = 100, Height = 100, Amount = 1, UnitCost = 200 }] });
            host.Db.SaveChanges();
            var reports = new EldalioAssayReportHelper(host.Db);

            var rs = Text(await reports.ExportRSReport(1, 1, "u1"));
            Assert.Contains("AssayCode: 3", rs);
            Assert.Contains("Total: 1100", rs);
            Assert.Contains("MeterTotal: 6", rs);
            Assert.Contains("Ahmed Ali", rs);
            // default ratio 10 above the assay's 4: the 6 points' profit leaves the subtotal
            var handler = Text(await reports.ExportHandlerReport(1, 1, "u1"));
            Assert.Contains("Subtotal: 520", handler);
            Assert.Contains("MeterTotal: 6", handler);
            Assert.Contains("handrail list", handler);
            Assert.Contains("Total: 220", Text(await reports.ExportSecuritReport(1, 1, "u1")));

            Assert.Null(await reports.ExportRSReport(99, 1, "u1"));
            Assert.Null(await reports.ExportHandlerReport(1, 2, "u1"));
            Assert.Null(await reports.ExportSecuritReport(99, 1, "u1"));
        }

        [Fact]
        public void CuttingEngine_BuildsPremierHingedWindowAndAggregates()
        {
            var unit = UpvcCuttingFormulaEngine.Build(8, 13, 100, 120, 2, 1, false, "شباك", 1, priceListNotes: "Premier");

            Assert.Equal("مفصلي 70 — 1 ضلفة شباك", unit.SystemLabel);
            Assert.Null(unit.Warning);
            Assert.Equal([(111m, 4), (131m, 4), (93.2m, 4), (113.2m, 4), (81m, 4), (101m, 4), (100m, 2)], unit.Lines.Select(l => (l.LengthCm, l.Qty)));
            Assert.Equal(80m, unit.Lines.Last().WidthCm);

            var summary = UpvcCuttingFormulaEngine.AggregateSummary([unit, unit]);
            Assert.Equal(7, summary.Count);
            Assert.Equal(8, summary.First(l => l.LengthCm == 111m).Qty);
        }

        [Fact]
        public void CuttingEngine_MarksUnsupportedUnitAndTreatsAmountZeroAsOne()
        {
            var unit = UpvcCuttingFormulaEngine.Build(99, 12, 100, 100, 0, null, false, "?", 1);

            Assert.Equal(1, unit.Amount);
            Assert.Equal("غير مدعوم بالكامل", unit.SystemLabel);
            Assert.NotNull(unit.Warning);
            Assert.Equal([(111m, 2), (111m, 2)], unit.Lines.Select(l => (l.LengthCm, l.Qty)));

            var foxy = UpvcCuttingFormulaEngine.Build(99, 12, 100, 100, 0, null, false, "?", 1, priceListNotes: "فوكسي");
            Assert.Equal("فوكسي — غير مدعوم بالكامل", foxy.SystemLabel);
            Assert.Equal([100.6m, 100.6m], foxy.Lines.Select(l => l.LengthCm));
        }

        [Fact]
        public void CuttingEngine_PriceListChecks()
        {
            Assert.True(UpvcCuttingFormulaEngine.SupportsCutting(" بريمير 70 "));
            Assert.True(UpvcCuttingFormulaEngine.SupportsCutting("FOXY"));
            Assert.False(UpvcCuttingFormulaEngine.SupportsCutting(null));
            Assert.False(UpvcCuttingFormulaEngine.SupportsCutting("ألومنيوم"));
            Assert.True(UpvcCuttingFormulaEngine.IsFoxyLargePriceList("فوكسي"));
            Assert.False(UpvcCuttingFormulaEngine.IsFoxyLargePriceList("فوكسي اقتصادي"));
            Assert.Equal(UpvcCuttingFormulaEngine.PremierSectorLabel, UpvcCuttingFormulaEngine.SectorLabel(null));
            Assert.Equal(UpvcCuttingFormulaEngine.FoxySectorLabel, UpvcCuttingFormulaEngine.SectorLabel("foxy"));
            Assert.Equal(UpvcCuttingFormulaEngine.FoxyEcoSectorLabel, UpvcCuttingFormulaEngine.SectorLabel("فوكسي اقتصادي"));
        }
    }
}
