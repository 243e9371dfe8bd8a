using ClientService.EldalioSection.UPVCSegment.Cutting;

namespace ClientService.Tests
{
    public class EldalioAssayTests
    {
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
