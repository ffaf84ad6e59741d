/*
 * Converts a DevExpress report layout to and from a base64 string: ToBase64 saves the layout as
 * XML into memory and encodes those bytes, and FromBase64 decodes the string and loads a report
 * from them.
 */
using System;
using System.IO;
using DevExpress.XtraReports.UI;

namespace EllaTro.Core.Classes
{
    public static class LayoutSerializer
    {
        public static string ToBase64(XtraReport report)
        {
            if (report == null)
            {
                throw new ArgumentNullException(nameof(report));
            }

            using (var stream = new MemoryStream())
            {
                report.SaveLayoutToXml(stream);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public static XtraReport FromBase64(string layoutBase64)
        {
            if (string.IsNullOrWhiteSpace(layoutBase64))
            {
                throw new ArgumentException("LayoutBase64 is empty", nameof(layoutBase64));
            }

            // A string that is not valid base64 throws FormatException here.
            var bytes = Convert.FromBase64String(layoutBase64);
            using (var stream = new MemoryStream(bytes))
            {
                return XtraReport.FromStream(stream, true);
            }
        }
    }
}
