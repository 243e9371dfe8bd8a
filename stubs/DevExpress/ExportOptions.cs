// Stand-in for DevExpress.XtraPrinting export options (DevExpress reporting is commercial and not served).
namespace DevExpress.Utils
{
    public enum DefaultBoolean { Default, True, False }
}

namespace DevExpress.XtraPrinting
{
    public enum PdfJpegImageQuality { Lowest, Low, Medium, High, Highest }
    public enum XlsxExportMode { SingleFile, SingleFilePageByPage, DifferentFiles }
    public enum TextExportMode { Value, Text }

    public class PdfDocumentOptions
    {
        public string? Author { get; set; }
        public string? Producer { get; set; }
    }

    public class PdfExportOptions
    {
        public bool Compressed { get; set; }
        public PdfJpegImageQuality ImageQuality { get; set; } = PdfJpegImageQuality.Highest;
        public bool ConvertImagesToJpeg { get; set; }
        public PdfDocumentOptions DocumentOptions { get; } = new();
    }

    public class XlsxExportOptions
    {
        public XlsxExportMode ExportMode { get; set; }
        public string SheetName { get; set; } = "Sheet";
        public TextExportMode TextExportMode { get; set; }
        /// <summary>
        /// This starts false in this stub, whereas DevExpress's XLSX export options default it to
        /// true.
        /// </summary>
        public bool ExportHyperlinks { get; set; }
        public bool FitToPrintedPageHeight { get; set; }
        public bool FitToPrintedPageWidth { get; set; }
        public bool ShowGridLines { get; set; }
        public DevExpress.Utils.DefaultBoolean RightToLeftDocument { get; set; }
    }

    public class ExportOptions
    {
        public PdfExportOptions Pdf { get; } = new();
        public XlsxExportOptions Xlsx { get; } = new();
    }
}
