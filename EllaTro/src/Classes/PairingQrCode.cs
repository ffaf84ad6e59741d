/*
 * Renders a text payload as a QR code image by laying out a one-band DevExpress report holding a
 * single barcode control and exporting it to PNG in memory. The 320-unit square page with zero
 * margins holds a 300-unit barcode inset 10 units on each side, so the symbol keeps a blank
 * border.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using DevExpress.Drawing;
using DevExpress.XtraPrinting.BarCode;
using DevExpress.XtraReports.UI;

namespace EllaTro.Classes
{
    public static class PairingQrCode
    {
        public static Image Create(string payload)
        {
            using (var report = new XtraReport())
            {
                report.Margins = (DXMargins)new Margins(0, 0, 0, 0);
                report.PageWidth = 320;
                report.PageHeight = 320;

                var band = new DetailBand { HeightF = 320 };
                // Byte compaction encodes the payload as raw bytes, so any characters in the link
                // can be stored.
                var symbology = new QRCodeGenerator { CompactionMode = QRCodeCompactionMode.Byte };
                var barcode = new XRBarCode
                {
                    Text = payload,
                    ShowText = false,
                    AutoModule = true,
                    Module = 5,
                    BoundsF = new RectangleF(10, 10, 300, 300),
                    Symbology = symbology
                };

                band.Controls.Add(barcode);
                report.Bands.Add(band);

                using (var stream = new MemoryStream())
                {
                    report.ExportToImage(stream, DXImageFormat.Png);
                    stream.Position = 0;
                    using (var originalImage = Image.FromStream(stream))
                    {
                        // Image.FromStream needs its stream to stay open for the image's lifetime,
                        // so the image is copied into a new Bitmap before the stream is disposed.
                        // The caller owns and disposes the returned Bitmap.
                        return new Bitmap(originalImage);
                    }
                }
            }
        }
    }
}
