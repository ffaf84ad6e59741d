// Stand-in for the reporting engine's print tool and designer (DevExpress XtraReports).
// Own code written from EllaTro's calls: plain Windows Forms windows over the stand-in report.
using System;
using System.Drawing.Printing;
using System.Windows.Forms;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraReports.UI
{
    public class ReportPrintTool : IDisposable
    {
        private readonly XtraReport report;

        public ReportPrintTool(XtraReport report, bool createDocument)
        {
            this.report = report;
        }

        /// <summary>
        /// Asks for one of the installed printers and prints the report there on OK.
        /// </summary>
        public void PrintDialog()
        {
            using (var dialog = new System.Windows.Forms.PrintDialog { PrinterSettings = new PrinterSettings() })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                report.PrinterName = dialog.PrinterSettings.PrinterName;
                report.Print();
            }
        }

        /// <summary>
        /// Shows the report's data rows in a grid.
        /// </summary>
        public void ShowRibbonPreviewDialog()
        {
            using (var form = new Form { Text = "Baskı Önizleme", Width = 900, Height = 600, StartPosition = FormStartPosition.CenterScreen })
            {
                form.Controls.Add(new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, DataSource = report.GetBoundTable() });
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Nothing to release: each window above is disposed when it closes.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace DevExpress.XtraReports.UserDesigner
{
    /// <summary>
    /// The designer: property grids on the report (page size, margins) and its detail band
    /// (height, multi-column settings).
    /// </summary>
    public class XRDesignFormEx : Form
    {
        private readonly PropertyGrid reportGrid = new PropertyGrid { Dock = DockStyle.Fill };
        private readonly PropertyGrid bandGrid = new PropertyGrid { Dock = DockStyle.Fill };

        public XRDesignFormEx()
        {
            Text = "Rapor Tasarımcısı";
            Width = 800;
            Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            var split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(reportGrid);
            split.Panel2.Controls.Add(bandGrid);
            Controls.Add(split);
            split.SplitterDistance = ClientSize.Width / 2;
        }

        public void OpenReport(XtraReport report)
        {
            if (report.Bands[BandKind.Detail] == null)
                report.Bands.Add(new DetailBand());
            reportGrid.SelectedObject = report;
            bandGrid.SelectedObject = report.Bands[BandKind.Detail];
        }
    }
}
