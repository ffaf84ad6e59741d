// Stand-in for the reporting engine (DevExpress XtraReports), which no registry serves here.
// Own code written from EllaTro's calls: a report keeps what its callers set, writes its own XML
// layout, "prints" by writing the bound rows to Printed/<printer>/ and draws QR codes with QRCoder.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DevExpress.Drawing;
using DevExpress.XtraPrinting.BarCode;
using DevExpress.XtraReports.Parameters;

namespace DevExpress.XtraReports.UI
{
    public enum BandKind
    {
        Detail
    }

    public enum MultiColumnMode
    {
        None,
        UseColumnCount,
        UseColumnWidth
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MultiColumn
    {
        public MultiColumnMode Mode { get; set; }
        public int ColumnCount { get; set; } = 1;
        public float ColumnWidth { get; set; }
    }

    public class XRBarCode
    {
        public string Text { get; set; }
        public bool ShowText { get; set; } = true;
        public bool AutoModule { get; set; }
        public float Module { get; set; } = 2;
        public RectangleF BoundsF { get; set; }
        public QRCodeGenerator Symbology { get; set; }
    }

    public class DetailBand
    {
        public float HeightF { get; set; } = 100;
        public MultiColumn MultiColumn { get; set; } = new MultiColumn();
        [Browsable(false)]
        public List<XRBarCode> Controls { get; } = new List<XRBarCode>();
    }

    public class BandCollection : List<DetailBand>
    {
        public DetailBand this[BandKind kind] => Count > 0 ? base[0] : null;
    }

    public class ParameterCollection : List<Parameter>
    {
        public Parameter this[string name] => Find(p => string.Equals(p.Name, name, StringComparison.Ordinal));
    }

    public class XtraReport : IDisposable
    {
        public int PageWidth { get; set; } = 850;
        public int PageHeight { get; set; } = 1100;
        public DXMargins Margins { get; set; } = new DXMargins { Left = 100, Right = 100, Top = 100, Bottom = 100 };
        public string PrinterName { get; set; }
        [Browsable(false)]
        public object DataSource { get; set; }
        [Browsable(false)]
        public string DataMember { get; set; }
        [Browsable(false)]
        public bool RequestParameters { get; set; } = true;
        [Browsable(false)]
        public ParameterCollection Parameters { get; } = new ParameterCollection();
        [Browsable(false)]
        public BandCollection Bands { get; } = new BandCollection();

        /// <summary>
        /// CreateDocument does nothing in this stub, unlike DevExpress, which builds the report's
        /// pages. Print and ExportToImage here read the bands and data directly.
        /// </summary>
        public void CreateDocument()
        {
        }

        public void SaveLayoutToXml(Stream stream)
        {
            var root = new XElement("Report",
                new XAttribute("PageWidth", PageWidth),
                new XAttribute("PageHeight", PageHeight),
                new XAttribute("MarginLeft", Margins.Left),
                new XAttribute("MarginRight", Margins.Right),
                new XAttribute("MarginTop", Margins.Top),
                new XAttribute("MarginBottom", Margins.Bottom),
                Parameters.Select(p => new XElement("Parameter",
                    new XAttribute("Name", p.Name ?? string.Empty),
                    new XAttribute("Type", (p.Type ?? typeof(string)).FullName),
                    new XAttribute("Description", p.Description ?? string.Empty),
                    new XAttribute("Visible", p.Visible))),
                Bands.Select(b => new XElement("DetailBand",
                    new XAttribute("HeightF", b.HeightF),
                    new XAttribute("MultiColumnMode", b.MultiColumn.Mode),
                    new XAttribute("ColumnCount", b.MultiColumn.ColumnCount),
                    new XAttribute("ColumnWidth", b.MultiColumn.ColumnWidth),
                    b.Controls.Select(c => new XElement("BarCode",
                        new XAttribute("Text", c.Text ?? string.Empty),
                        new XAttribute("ShowText", c.ShowText),
                        new XAttribute("AutoModule", c.AutoModule),
                        new XAttribute("Module", c.Module),
                        new XAttribute("X", c.BoundsF.X),
                        new XAttribute("Y", c.BoundsF.Y),
                        new XAttribute("Width", c.BoundsF.Width),
                        new XAttribute("Height", c.BoundsF.Height),
                        c.Symbology == null ? null : new XAttribute("QRCode", c.Symbology.CompactionMode))))));
            new XDocument(root).Save(stream);
        }

        public static XtraReport FromStream(Stream stream, bool loadState)
        {
            var root = XDocument.Load(stream).Root;
            if (root == null || root.Name != "Report")
                throw new InvalidDataException("Not a report layout.");
            var report = new XtraReport
            {
                PageWidth = (int)root.Attribute("PageWidth"),
                PageHeight = (int)root.Attribute("PageHeight"),
                Margins = new DXMargins
                {
                    Left = (float)root.Attribute("MarginLeft"),
                    Right = (float)root.Attribute("MarginRight"),
                    Top = (float)root.Attribute("MarginTop"),
                    Bottom = (float)root.Attribute("MarginBottom")
                }
            };
            foreach (var p in root.Elements("Parameter"))
            {
                report.Parameters.Add(new Parameter
                {
                    Name = (string)p.Attribute("Name"),
                    Type = Type.GetType((string)p.Attribute("Type")) ?? typeof(string),
                    Description = (string)p.Attribute("Description"),
                    Visible = (bool)p.Attribute("Visible")
                });
            }
            foreach (var b in root.Elements("DetailBand"))
            {
                var band = new DetailBand { HeightF = (float)b.Attribute("HeightF") };
                band.MultiColumn.Mode = (MultiColumnMode)Enum.Parse(typeof(MultiColumnMode), (string)b.Attribute("MultiColumnMode"));
                band.MultiColumn.ColumnCount = (int)b.Attribute("ColumnCount");
                band.MultiColumn.ColumnWidth = (float)b.Attribute("ColumnWidth");
                foreach (var c in b.Elements("BarCode"))
                {
                    var qr = (string)c.Attribute("QRCode");
                    band.Controls.Add(new XRBarCode
                    {
                        Text = (string)c.Attribute("Text"),
                        ShowText = (bool)c.Attribute("ShowText"),
                        AutoModule = (bool)c.Attribute("AutoModule"),
                        Module = (float)c.Attribute("Module"),
                        BoundsF = new RectangleF((float)c.Attribute("X"), (float)c.Attribute("Y"), (float)c.Attribute("Width"), (float)c.Attribute("Height")),
                        Symbology = qr == null ? null : new QRCodeGenerator { CompactionMode = (QRCodeCompactionMode)Enum.Parse(typeof(QRCodeCompactionMode), qr) }
                    });
                }
                report.Bands.Add(band);
            }
            return report;
        }

        /// <summary>
        /// The printer: each call writes the bound table to one text file under
        /// Printed/&lt;PrinterName&gt;/ beside the application.
        /// </summary>
        public void Print()
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Printed",
                string.IsNullOrEmpty(PrinterName) ? "Varsayilan" : PrinterName);
            Directory.CreateDirectory(folder);
            var text = new StringBuilder();
            var table = GetBoundTable();
            if (table != null)
            {
                text.AppendLine(string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow row in table.Rows)
                    text.AppendLine(string.Join("\t", row.ItemArray.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture))));
            }
            var file = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt");
            File.WriteAllText(file, text.ToString());
        }

        internal DataTable GetBoundTable()
        {
            var dataSet = DataSource as DataSet;
            if (dataSet == null || dataSet.Tables.Count == 0)
                return DataSource as DataTable;
            return dataSet.Tables[DataMember ?? string.Empty] ?? dataSet.Tables[0];
        }

        /// <summary>
        /// The format argument is ignored: this stub always writes PNG, unlike DevExpress, which
        /// exports in the format asked for.
        /// </summary>
        public void ExportToImage(Stream stream, DXImageFormat format)
        {
            using (var bitmap = new Bitmap(PageWidth, PageHeight))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                float top = Margins.Top;
                foreach (var band in Bands)
                {
                    foreach (var barCode in band.Controls.Where(c => c.Symbology != null))
                        DrawQrCode(graphics, barCode, Margins.Left, top);
                    top += band.HeightF;
                }
                bitmap.Save(stream, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Only QR codes are drawn, always at error correction level M. Module, AutoModule,
        /// ShowText and the symbology's settings are ignored, whereas DevExpress renders a barcode
        /// from them.
        /// </summary>
        private static void DrawQrCode(Graphics graphics, XRBarCode barCode, float left, float top)
        {
            using (var generator = new QRCoder.QRCodeGenerator())
            using (var data = generator.CreateQrCode(barCode.Text ?? string.Empty, QRCoder.QRCodeGenerator.ECCLevel.M))
            {
                var matrix = data.ModuleMatrix;
                var bounds = barCode.BoundsF;
                var module = Math.Max(1, (int)(Math.Min(bounds.Width, bounds.Height) / matrix.Count));
                var x0 = left + bounds.X + (bounds.Width - module * matrix.Count) / 2;
                var y0 = top + bounds.Y + (bounds.Height - module * matrix.Count) / 2;
                for (var y = 0; y < matrix.Count; y++)
                    for (var x = 0; x < matrix.Count; x++)
                        if (matrix[y][x])
                            graphics.FillRectangle(Brushes.Black, x0 + x * module, y0 + y * module, module, module);
            }
        }

        public void Dispose()
        {
        }
    }
}
