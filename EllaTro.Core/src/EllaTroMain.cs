/*
 * Static entry points a host application calls to print or manage designs, after setting Conn and
 * ErpConn. Each entry point defaults date2 to now, reports a missing connection in a message box
 * and returns, then turns its string arguments into PrintParameters. Print opens the design
 * manager form with those values. PrintDirect and PrintSelectPrinter pick a design from the
 * repository, run its query on ErpConn and print, the first without a dialog and the second
 * through the print dialog. Errors inside their try blocks are shown to the user, not thrown.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using EllaTro.Core.Forms;
using EllaTro.Core.Classes;

namespace EllaTro.Core
{
    /// <summary>
    /// Print modülü ana giriş noktası
    /// </summary>
    public static class EllaTroMain
    {
        /// <summary>
        /// Ana veritabanı bağlantısı
        /// </summary>
        public static SqlConnection Conn { get; set; }
        
        /// <summary>
        /// ERP veritabanı bağlantısı (rapor sorguları burada çalışır)
        /// </summary>
        public static SqlConnection ErpConn { get; set; }

        /// <summary>
        /// Print Design yönetim formunu açar (belge tipine göre filtreli)
        /// </summary>
        /// <param name="belgeTipi">Belge tipi (OZET, SATIS, ALIS, vb.) - opsiyonel</param>
        /// <param name="date1">Başlangıç tarihi (opsiyonel)</param>
        /// <param name="date2">Bitiş tarihi (opsiyonel)</param>
        /// <param name="id">ID parametresi</param>
        /// <param name="code">Code parametresi</param>
        /// <param name="param1">Param1 parametresi</param>
        /// <param name="param2">Param2 parametresi</param>
        /// <param name="param3">Param3 parametresi</param>
        /// <param name="param4">Param4 parametresi</param>
        /// <param name="param5">Param5 parametresi</param>
        /// <param name="depoNo">Depo no parametresi</param>
        public static void Print(
            string belgeTipi = null,
            DateTime? date1 = null,
            DateTime? date2 = null,
            string id = null,
            string code = null,
            string param1 = "",
            string param2 = "",
            string param3 = "",
            string param4 = "",
            string param5 = "",
            string depoNo = "",
            Form baseForm = null)
        {
            // Only date2 is filled here; a null date1 is replaced later in BuildParameters.
            if (date2 == null)
                date2 = DateTime.Now;

            // A missing connection is reported by message box and the method returns normally, so
            // the caller gets no sign that nothing happened.
            if (Conn == null)
            {
                MessageBox.Show(
                    "EllaTroMain.Conn set edilmedi. Lütfen SqlConnection atayın.",
                    "Bağlantı Hatası",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            // ErpConn is required here too, though this method only opens the form and passes it
            // no connection.
            if (ErpConn == null)
            {
                MessageBox.Show(
                    "EllaTroMain.ErpConn set edilmedi. Lütfen ERP SqlConnection atayın.",
                    "Bağlantı Hatası",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            EnsureDesignTableExists();

            // These values become the form's initial parameters, with null strings already turned
            // into empty ones.
            var parameters = BuildParameters(
                date1,
                date2,
                id,
                code,
                param1,
                param2,
                param3,
                param4,
                param5,
                depoNo);

            // With no document type the manager opens unfiltered; otherwise it opens filtered
            // to that type.
            using (var form = new FrmPrintDesignManager())
            {
                form.SetBelgeTipi(belgeTipi);
                form.SetInitialParameters(parameters);
                // The dialog copies TopMost from a top-most owner so it is not hidden behind it; a
                // null baseForm shows the dialog without an owner.
                if (baseForm != null)
                {
                    if (baseForm.TopMost) form.TopMost = true;
                    // CenterParent yerine ShowDialog parametresi kullanılıyor
                }
                // Blocks until the form closes; the using block then disposes it.
                form.ShowDialog(baseForm);
            }
        }

        /// <summary>
        /// Belge tipine göre direkt yazdırma (tasarım seçimi yapmadan direkt yazdırır)
        /// </summary>
        /// <param name="belgeTipi">Belge tipi (gerekli)</param>
        /// <param name="date1">Başlangıç tarihi (opsiyonel)</param>
        /// <param name="date2">Bitiş tarihi (opsiyonel)</param>
        /// <param name="id">ID parametresi</param>
        /// <param name="code">Code parametresi</param>
        /// <param name="param1">Param1 parametresi</param>
        /// <param name="param2">Param2 parametresi</param>
        /// <param name="param3">Param3 parametresi</param>
        /// <param name="param4">Param4 parametresi</param>
        /// <param name="param5">Param5 parametresi</param>
        /// <param name="depoNo">Depo no parametresi</param>
        /// <param name="designName">Tasarım adı (null ise default tasarım kullanılır)</param>
        public static void PrintDirect(
            string belgeTipi,
            DateTime? date1 = null,
            DateTime? date2 = null,
            string id = null,
            string code = null,
            string param1 = "",
            string param2 = "",
            string param3 = "",
            string param4 = "",
            string param5 = "",
            string depoNo = "",
            string designName = null,
            string printerName = null)
        {
            // Unlike Print, a type is required here, and this check runs before the connection
            // checks.
            if (string.IsNullOrWhiteSpace(belgeTipi))
            {
                MessageBox.Show(
                    "Belge tipi belirtilmelidir.",
                    "Uyarı",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            if (date2 == null)
                date2 = DateTime.Now;

            if (Conn == null)
            {
                MessageBox.Show(
                    "EllaTroMain.Conn set edilmedi. Lütfen SqlConnection atayın.",
                    "Bağlantı Hatası",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            if (ErpConn == null)
            {
                MessageBox.Show(
                    "EllaTroMain.ErpConn set edilmedi. Lütfen ERP SqlConnection atayın.",
                    "Bağlantı Hatası",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            EnsureDesignTableExists();

            var parameters = BuildParameters(
                date1,
                date2,
                id,
                code,
                param1,
                param2,
                param3,
                param4,
                param5,
                depoNo);

            // Designs come from the repository's JSON store, sorted default first and then by
            // name; an unreadable store throws here, outside the try block, so that exception
            // reaches the caller.
            var repository = new PrintDesignRepository(Conn);
            var designs = repository.GetDesigns(belgeTipi);
            
            // Tasarım seçimi: designName belirtilmişse onu, yoksa default'u, yoksa ilk tasarımı kullan
            PrintDesign design = null;
            // The name match ignores case. An unknown name is not an error: with designName "X"
            // and no such design, the default is used instead.
            if (!string.IsNullOrWhiteSpace(designName))
            {
                design = designs.FirstOrDefault(d => d.DesignName.Equals(designName, StringComparison.OrdinalIgnoreCase));
            }
            
            if (design == null)
            {
                // Because GetDesigns puts the default first, this yields the default if one
                // exists, otherwise the first by name. Unlike PrintService.BuildReport, no default
                // is written back to the store.
                design = designs.FirstOrDefault(d => d.IsDefault) ?? designs.FirstOrDefault();
            }
            
            if (design == null)
            {
                MessageBox.Show(
                    "Belirtilen belge tipinde tasarım bulunamadı.",
                    "Uyarı",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }
            
            // A blank layout stops here, before any query runs on ErpConn.
            if (string.IsNullOrWhiteSpace(design.LayoutBase64))
            {
                MessageBox.Show(
                    "Varsayılan tasarımda yazdırma düzeni tanımlı değil.",
                    "Uyarı",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }
            
            // Query, build and print errors are caught and shown as a message with the exception
            // text.
            try
            {
                // Report queries go to ErpConn; Conn is only handed to the repository.
                var runner = new ReportRunner(ErpConn);
                var dataSet = runner.ExecuteQuery(design.SqlText, parameters);
                
                // The report is built from the chosen design, the query result and the parameters,
                // and disposed when printing ends.
                using (var report = runner.BuildReport(design, dataSet, parameters))
                {
                    // Eğer yazıcı seçildiyse, raporu o yazıcıya yönlendir
                    if (!string.IsNullOrEmpty(printerName))
                    {
                        report.PrinterName = printerName;
                    }
                    // Prints without showing a dialog.
                    report.Print();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Yazdırma hatası: {ex.Message}",
                    "Hata",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Follows PrintDirect's checks and selection, but always uses the default or first design
        /// and lets the user choose the printer in a dialog.
        /// </summary>
        public static void PrintSelectPrinter(
            string belgeTipi,
            DateTime? date1 = null,
            DateTime? date2 = null,
            string id = null,
            string code = null,
            string param1 = "",
            string param2 = "",
            string param3 = "",
            string param4 = "",
            string param5 = "",
            string depoNo = "")
        {
            if (string.IsNullOrWhiteSpace(belgeTipi))
            {
                MessageBox.Show(
                    "Belge tipi belirtilmelidir.",
                    "Uyarı",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            if (date2 == null)
                date2 = DateTime.Now;

            if (Conn == null)
            {
                MessageBox.Show(
                    "EllaTroMain.Conn set edilmedi. Lütfen SqlConnection atayın.",
                    "Bağlantı Hatası",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            if (ErpConn == null)
            {
                MessageBox.Show(
                    "EllaTroMain.ErpConn set edilmedi. Lütfen ERP SqlConnection atayın.",
                    "Bağlantı Hatası",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            EnsureDesignTableExists();

            var parameters = BuildParameters(
                date1,
                date2,
                id,
                code,
                param1,
                param2,
                param3,
                param4,
                param5,
                depoNo);

            var repository = new PrintDesignRepository(Conn);
            var designs = repository.GetDesigns(belgeTipi);
            // Same rule as PrintDirect without a name: the default if any, else the first by name,
            // with nothing written to the store.
            PrintDesign design = designs.FirstOrDefault(d => d.IsDefault) ?? designs.FirstOrDefault();
            
            if (design == null)
            {
                MessageBox.Show(
                    "Belirtilen belge tipinde tasarım bulunamadı.",
                    "Uyarı",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }
            
            if (string.IsNullOrWhiteSpace(design.LayoutBase64))
            {
                MessageBox.Show(
                    "Varsayılan tasarımda yazdırma düzeni tanımlı değil.",
                    "Uyarı",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }
            
            try
            {
                // As in PrintDirect, the query runs on ErpConn inside the try, so its errors
                // become a message box.
                var runner = new ReportRunner(ErpConn);
                var dataSet = runner.ExecuteQuery(design.SqlText, parameters);
                
                using (var report = runner.BuildReport(design, dataSet, parameters))
                {
                    // Builds the document pages before the dialog opens so there is something to
                    // print.
                    report.CreateDocument();
                    using (var printTool = new DevExpress.XtraReports.UI.ReportPrintTool(report, false))
                    {
                        // The dialog's result is not checked; cancelling ends the method with
                        // nothing printed.
                        printTool.PrintDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Yazdırma hatası: {ex.Message}",
                    "Hata",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        public static void EnsureDesignTableExists()
        {
        }

        private static PrintParameters BuildParameters(
            DateTime? date1,
            DateTime? date2,
            string id,
            string code,
            string param1,
            string param2,
            string param3,
            string param4,
            string param5,
            string depoNo)
        {
            return new PrintParameters
            {
                Date1 = date1 ?? new DateTime(1899, 12, 30),
                Date2 = date2 ?? DateTime.Now,
                Id = id ?? string.Empty,
                Code = code ?? string.Empty,
                Param1 = param1 ?? string.Empty,
                Param2 = param2 ?? string.Empty,
                Param3 = param3 ?? string.Empty,
                Param4 = param4 ?? string.Empty,
                Param5 = param5 ?? string.Empty,
                DepoNo = depoNo ?? string.Empty
            };
        }
    }
}
