/*
 * View models for a manufacturing record: a named entry with a list of consumed inputs and a list
 * of produced outputs, plus a search model for paging by name. Each input or output line names a
 * product, a product unit and a float count. ManufacturingProfile maps these to and from the
 * Model.ManufacturingSection entities.
 */
using Core.Interface;

namespace ClientModel.ManufacturingSection
{
    public class ManufacturingViewModel : ICodeInterface
    {
        public int? ManufacturingId { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; } = "";
        public List<ManufacturingInputViewModel>? ManufacturingInput { get; set; }
        public List<int>? ManufacturingInput_Delete { get; set; }
        public List<ManufacturingOutputViewModel>? ManufacturingOutput { get; set; }
        public List<int>? ManufacturingOutput_Delete { get; set; }
    }

    public class ManufacturingInputViewModel
    {
        public int ManufacturingInputId { get; set; }
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        public float Count { get; set; }
        public string? Notes { get; set; }
    }

    public class ManufacturingOutputViewModel
    {
        public int ManufacturingOutputId { get; set; }
        public int ProductId { get; set; }
        public int ProductUnitId { get; set; }
        public float Count { get; set; }
        public string? Notes { get; set; }
    }

    public class ManufacturingSearchModel
    {
        public string? Name { get; set; }
        public int Skip { get; set; }
        /// <summary>
        /// Take defaults to 20 and Skip to 0, so a search built without paging values asks for the
        /// first 20 rows.
        /// </summary>
        public int Take { get; set; } = 20;
    }
}
