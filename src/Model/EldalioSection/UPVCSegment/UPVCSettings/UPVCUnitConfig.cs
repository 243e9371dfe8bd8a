namespace Model.EldalioSection.UPVCSegment.UPVCSettings
{
    // UPVCUnit.Config: the products a unit takes per square meter of its opening.
    public class UPVCUnitConfig
    {
        public List<UPVCUnitConfigProduct> Products { get; set; } = new();
    }

    public class UPVCUnitConfigProduct
    {
        public int ProductId { get; set; }
        public int? ProductUnitId { get; set; }
        public float PerSquareMeter { get; set; }
    }
}
