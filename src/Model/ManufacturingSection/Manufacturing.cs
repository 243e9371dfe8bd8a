/*
 * A named manufacturing with two line sets of the same shape, inputs and outputs. Each line is a
 * product with a product unit, a fractional count and notes.
 */
namespace Model.ManufacturingSection
{
    // A manufacturing: the products it takes in and the products it gives out.
    public class Manufacturing : BaseClientEntity
    {
        public int ManufacturingId { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// Collection expressions start both sets empty, so a new manufacturing can take lines
        /// before it is saved.
        /// </summary>
        public ICollection<ManufacturingInput> ManufacturingInput { get; set; } = [];
        public ICollection<ManufacturingOutput> ManufacturingOutput { get; set; } = [];
    }

    public class ManufacturingInput : BaseClientEntity
    {
        public int ManufacturingInputId { get; set; }
        public int ManufacturingId { get; set; }
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        /// <summary>
        /// A float, so a line can hold part of a unit, such as 0.5.
        /// </summary>
        public float Count { get; set; }
        public string? Notes { get; set; }
    }

    public class ManufacturingOutput : BaseClientEntity
    {
        public int ManufacturingOutputId { get; set; }
        public int ManufacturingId { get; set; }
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        public float Count { get; set; }
        public string? Notes { get; set; }
    }
}
