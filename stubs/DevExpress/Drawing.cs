// Stand-in for the reporting engine (DevExpress XtraReports), which no registry serves here.
// Own code written from EllaTro's calls: only the members EllaTro uses.
using System.ComponentModel;
using System.Drawing.Printing;

namespace DevExpress.Drawing
{
    public enum DXImageFormat
    {
        Png
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DXMargins
    {
        public float Left { get; set; }
        public float Right { get; set; }
        public float Top { get; set; }
        public float Bottom { get; set; }

        public static explicit operator DXMargins(Margins margins)
        {
            return new DXMargins { Left = margins.Left, Right = margins.Right, Top = margins.Top, Bottom = margins.Bottom };
        }
    }
}

namespace DevExpress.XtraPrinting.BarCode
{
    public enum QRCodeCompactionMode
    {
        AlphaNumeric,
        Numeric,
        Byte
    }

    /// <summary>
    /// QR code symbology of an XRBarCode.
    /// </summary>
    public class QRCodeGenerator
    {
        public QRCodeCompactionMode CompactionMode { get; set; }
    }
}

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public System.Type Type { get; set; } = typeof(string);
        public object Value { get; set; }
        public bool Visible { get; set; } = true;
    }
}
