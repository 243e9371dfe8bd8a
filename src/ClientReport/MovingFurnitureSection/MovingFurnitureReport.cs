using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;

namespace ClientReport.MovingFurnitureSection
{
    // A moving order's invoice: its items as rows, the order, customer and totals as parameters.
    public class MovingFurnitureReport : XtraReport
    {
        public MovingFurnitureReport()
        {
            Name = "MovingFurnitureReport";
            DisplayName = "فاتورة نقل عفش";
            foreach (var name in new[] { "MovingFurnitureCode", "ClientName", "CustomerName", "CustomerCode", "CustomerMobile", "RequestDate", "Notes",
                "Total", "AdditionalPrice", "ShipmentPrice", "Discount", "FullTotal", "TotalPaid", "RemainingTotalPaid", "TotalByWords" })
                Parameters.Add(new Parameter { Name = name });
        }
    }
}
