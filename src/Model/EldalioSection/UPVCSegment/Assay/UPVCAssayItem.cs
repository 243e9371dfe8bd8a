namespace Model.EldalioSection.UPVCSegment.Assay
{
    public class UPVCAssayItem : BaseClientEntity
    {
        public int UPVCAssayItemId { get; set; }
        public string? ImagePath { get; set; }
        public string? AzurePath { get; set; }
    }
}
