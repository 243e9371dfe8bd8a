// Stand-in for DevExpress.XtraReports (commercial, not served): a report is a title, named
// parameters and data rows; ExportToPdf writes them as text lines of a small PDF, ExportToXlsx
// as a one-sheet workbook, so a run can be read back.
using System.Collections;
using System.IO.Compression;
using System.Security;
using System.Text;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Parameters;

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter
    {
        public string Name { get; set; } = "";
        public object? Value { get; set; }
    }

    public class ParameterCollection : List<Parameter>
    {
        public Parameter this[string name] =>
            Find(p => p.Name == name) ?? throw new KeyNotFoundException("Report parameter not found: " + name);
    }
}

namespace DevExpress.XtraReports.UI
{
    public class XtraReport
    {
        public string? Name { get; set; }
        public string? DisplayName { get; set; }
        public object? DataSource { get; set; }
        public ParameterCollection Parameters { get; } = new();
        public ExportOptions ExportOptions { get; } = new();

        // Title, then "name: value" per parameter, then one line per data row ("field: value; ...").
        public List<string> TextLines()
        {
            var lines = new List<string> { DisplayName ?? Name ?? GetType().Name };
            lines.AddRange(Parameters.Select(p => p.Name + ": " + Format(p.Value)));
            lines.AddRange(Rows().Select(r => string.Join("; ", r.Select(c => c.Key + ": " + c.Value))));
            return lines;
        }

        public IEnumerable<List<KeyValuePair<string, string>>> Rows()
        {
            if (DataSource is not IEnumerable rows || DataSource is string) yield break;
            foreach (var row in rows)
            {
                if (row == null) continue;
                yield return row.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0)
                    .Select(p => new KeyValuePair<string, string>(p.Name, Format(p.GetValue(row)))).ToList();
            }
        }

        static string Format(object? value) => value switch
        {
            null => "",
            DateTime d => d.ToString("yyyy-MM-dd HH:mm"),
            IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
            _ => value.ToString() ?? ""
        };

        public void ExportToPdf(string path)
        {
            using var stream = File.Create(path);
            ExportToPdf(stream);
        }

        /// <summary>
        /// In this stub the PDF holds only text lines: the title, one line per parameter and one
        /// per data row, 50 lines a page in Helvetica. DevExpress instead renders the report's
        /// bands and controls into the page layout.
        /// </summary>
        public void ExportToPdf(Stream stream)
        {
            var lines = TextLines();
            const int perPage = 50;
            var pages = Enumerable.Range(0, Math.Max(1, (lines.Count + perPage - 1) / perPage))
                .Select(i => lines.Skip(i * perPage).Take(perPage).ToList()).ToList();
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((_, i) => (4 + i * 2) + " 0 R")) + "] /Count " + pages.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            foreach (var page in pages)
            {
                var content = new StringBuilder("BT /F1 10 Tf 40 800 Td 14 TL\n");
                foreach (var line in page) content.Append('(').Append(Escape(line)).Append(") Tj T*\n");
                content.Append("ET");
                int contentId = objects.Count + 2;
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + contentId + " 0 R >>");
                objects.Add("<< /Length " + Encoding.UTF8.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "\nendstream");
            }
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(Encoding.UTF8.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = Encoding.UTF8.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            var bytes = Encoding.UTF8.GetBytes(pdf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        static string Escape(string text) => text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace("\r", " ").Replace("\n", " ");

        public void ExportToXlsx(string path)
        {
            using var stream = File.Create(path);
            ExportToXlsx(stream);
        }

        /// <summary>
        /// This stub writes one sheet of inline strings: the parameters on row 1, the first item's
        /// property names on row 2, then one row per item. DevExpress instead exports the rendered
        /// report layout.
        /// </summary>
        public void ExportToXlsx(Stream stream)
        {
            var rows = new List<List<string>> { Parameters.Select(p => p.Name + ": " + Format(p.Value)).ToList() };
            var data = Rows().ToList();
            if (data.Count > 0) rows.Add(data[0].Select(c => c.Key).ToList());
            rows.AddRange(data.Select(r => r.Select(c => c.Value).ToList()));
            var sheet = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
            for (int r = 0; r < rows.Count; r++)
            {
                sheet.Append("<row r=\"").Append(r + 1).Append("\">");
                foreach (var cell in rows[r]) sheet.Append("<c t=\"inlineStr\"><is><t>").Append(SecurityElement.Escape(cell)).Append("</t></is></c>");
                sheet.Append("</row>");
            }
            sheet.Append("</sheetData></worksheet>");
            using var zip = new ZipArchive(stream, ZipArchiveMode.Create, true);
            void Add(string name, string xml)
            {
                using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
                writer.Write(xml);
            }
            Add("[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
            Add("_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
            Add("xl/workbook.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"" + SecurityElement.Escape(ExportOptions.Xlsx.SheetName) + "\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
            Add("xl/_rels/workbook.xml.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
            Add("xl/worksheets/sheet1.xml", sheet.ToString());
        }
    }
}
