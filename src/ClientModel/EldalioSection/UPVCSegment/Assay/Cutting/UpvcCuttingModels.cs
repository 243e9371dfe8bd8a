using System.Collections.Generic;

namespace ClientModel.EldalioSection.UPVCSegment.Assay.Cutting
{
  /// <summary>One cut of a UPVC unit: a bar (length) or a panel (length × width), with its count.</summary>
  public class UpvcCuttingLine
  {
    public string Group { get; set; } = "";
    public string PartName { get; set; } = "";
    public string Orientation { get; set; } = "";
    public decimal LengthCm { get; set; }
    public decimal? WidthCm { get; set; }
    public int Qty { get; set; }
    public string? Notes { get; set; }
  }

  /// <summary>The cutting list of one assay unit, as UpvcCuttingFormulaEngine.Build gives it.</summary>
  public class UpvcCuttingUnitResult
  {
    public int Code { get; set; }
    public string UnitName { get; set; } = "";
    public string? Color { get; set; }
    public string? Glass { get; set; }
    public string? GlassType { get; set; }
    public string? SilkType { get; set; }
    public string? Notes { get; set; }
    public float OpeningWidth { get; set; }
    public float OpeningHeight { get; set; }
    public int Amount { get; set; }
    public string SystemLabel { get; set; } = "";
    public string? Warning { get; set; }
    public List<UpvcCuttingLine> Lines { get; set; } = new();
  }
}
