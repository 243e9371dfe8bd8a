/*
 * A named assay status entity deriving from BaseClientEntity.
 */
namespace Model.EldalioSection
{
    public class AssayStatus : BaseClientEntity
    {
        public int AssayStatusId { get; set; }
        public string Name { get; set; } = "";
    }
}
