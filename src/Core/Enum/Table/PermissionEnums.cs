namespace Core.Enum.Table
{
    // The parts of the program a user is given rights on.
    public enum PartTypeEnum
    {
        Sales = 1,
        SalesInvoices = 2,
        HandlerAssay = 3,
        RSAssay = 4,
        SecurityProfitPercent = 5,
        UpvcProfitPercent = 6,
        MovingFurniture = 7,
        BarkodPlanlama = 8
    }

    // The rights a user holds on a part.
    public enum PermissionTypeEnum
    {
        View = 1,
        Show = 2,
        AllowBoth = 3,
        Discount = 4,
        ChangeBillPricing = 5,
        ChangeStockTransactionDate = 6,
        EditAssayProfitRatio = 7,
        ItemPriceDiscountChange = 8
    }

    // How a client's messages are sent.
    public enum PostTypeEnum
    {
        AllSys = 1,
        SMMControl = 2
    }
}
