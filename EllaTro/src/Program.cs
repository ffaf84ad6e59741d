/*
 * Starts the single-instance WinForms application. It holds a named mutex, loads configuration and
 * makes sure a database connection works, offering the connection dialog once before giving up. It
 * then seeds label designs and runs the main form until it closes. The import helpers scan a
 * "Taslaklar" folder beside the executable for ETIKET_*.json packages and ETIKET_*.repx layouts.
 * Each design that its document type does not already have by name is saved as a non-default
 * design. The finally block stops the agent runtime and releases the mutex on every path that
 * reaches the try.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows.Forms;
using EllaTro.Classes;
using EllaTro.Core;
using EllaTro.Core.Classes;
using EllaTro.Forms;

namespace EllaTro
{
    static class Program
    {
        /// <summary>
        /// Kept static so the mutex stays referenced for the whole process lifetime until the
        /// finally block releases it.
        /// </summary>
        private static Mutex mutex = null;

        [STAThread]
        static void Main()
        {
            // Check for previous instance
            bool createdNew;
            // createdNew is false when another process already created a mutex with this name;
            // without a Global\ prefix the name is scoped to the current Windows session.
            mutex = new Mutex(true, "EllaTroApplication_SingleInstance_Mutex", out createdNew);
            
            if (!createdNew)
            {
                MessageBox.Show("EllaTro zaten çalışıyor.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Returning here skips the try/finally, which is correct because this process
                // never owned the mutex.
                return;
            }

            // Both calls must happen before any window is created;
            // SetCompatibleTextRenderingDefault throws otherwise.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            try
            {
                // Load Configuration
                ConfigManager.LoadConfig();
                
                // Initialize DB
                if (!SqlHelper.InitializeConnection())
                {
                    using (FrmDbConnection frm = new FrmDbConnection())
                    {
                        if (frm.ShowDialog() != DialogResult.OK)
                        {
                            MessageBox.Show("Veritabanı bağlantısı yapılamadığı için uygulama kapatılıyor.", "Uyarı", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                    }
                    
                    // The connection is retried after the dialog closes with OK; a second failure
                    // ends startup.
                    if(!SqlHelper.InitializeConnection())
                    {
                        MessageBox.Show("Veritabanı bağlantısı kurulamadı. Uygulama kapatılıyor.", "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }

                EllaTroMain.Conn = SqlHelper.GetConnection();
                EllaTroMain.ErpConn = SqlHelper.GetConnection();
                // Legacy migration runs before the default import, so the name-based existence
                // checks already see migrated designs.
                LocalDesignMigration.ImportLegacyDesignsOnce();
                ImportDefaultDesignsIfNeeded();
                // Stop is in the finally block, so it also runs after the early returns above or
                // an exception thrown during startup.
                AgentRuntime.Start();
                
                Application.Run(new FrmMain());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Uygulama başlatılırken hata oluştu: " + ex.Message, "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                AgentRuntime.Stop();
                if (mutex != null)
                {
                    // ReleaseMutex must run on the thread that acquired the mutex, which is this
                    // Main thread.
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                }
            }
        }

        /// <summary>
        /// Errors are swallowed so a missing, locked or malformed design file never blocks startup.
        /// </summary>
        private static void ImportDefaultDesignsIfNeeded()
        {
            try
            {
                SqlConnection conn = SqlHelper.GetConnection();
                PrintDesignRepository repository = new PrintDesignRepository(conn);

                string designsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Taslaklar");
                if (!Directory.Exists(designsPath))
                {
                    return;
                }

                // JSON files come first in the list, so designs they save are already in the
                // repository when the .repx imports look for SQL to borrow.
                List<string> jsonFiles = Directory.GetFiles(designsPath, "ETIKET_*.json").ToList();
                List<string> repxFiles = Directory.GetFiles(designsPath, "ETIKET_*.repx").ToList();
                List<string> designFiles = jsonFiles.Concat(repxFiles).ToList();
                if (designFiles.Count == 0)
                {
                    return;
                }

                int importedCount = 0;
                foreach (string designFile in designFiles)
                {
                    // A failing file is skipped so the remaining files still import; anything it
                    // saved before failing is not counted.
                    try
                    {
                        importedCount += ImportMissingDesigns(repository, designFile);
                    }
                    catch
                    {
                    }
                }

                if (importedCount > 0)
                {
                    MessageBox.Show(string.Format("{0} adet varsayılan tasarım yüklendi.", importedCount), "Bilgi", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch
            {
            }
        }

        private static int ImportMissingDesigns(PrintDesignRepository repository, string filePath)
        {
            if (repository == null || string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) return 0;

            if (string.Equals(Path.GetExtension(filePath), ".repx", StringComparison.OrdinalIgnoreCase))
                return ImportMissingRepxDesign(repository, filePath);

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(PrintDesignExportPackage));
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // The as cast yields null for an unexpected root object, which the next check
                // treats like an empty package.
                PrintDesignExportPackage package = serializer.ReadObject(stream) as PrintDesignExportPackage;
                if (package?.Designs == null || package.Designs.Count == 0) return 0;

                int importedCount = 0;
                foreach (PrintDesign design in package.Designs)
                {
                    if (design == null || string.IsNullOrWhiteSpace(design.BelgeTipi) || string.IsNullOrWhiteSpace(design.DesignName)) continue;
                    // Matching is by document type and case-insensitive name; if GetDesigns reads
                    // current data, a repeated name later in the same package is skipped too.
                    bool exists = repository.GetDesigns(design.BelgeTipi).Any(existing => string.Equals(existing.DesignName, design.DesignName, StringComparison.OrdinalIgnoreCase));
                    if (exists) continue;
                    repository.Save(design, false);
                    importedCount++;
                }

                return importedCount;
            }
        }

        private static int ImportMissingRepxDesign(PrintDesignRepository repository, string filePath)
        {
            // Example: ETIKET_Urun3lu.repx gives the separator at index 6, document type "ETIKET"
            // and design name "Urun3lu"; the folder pattern makes the type always "ETIKET" here.
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            int separatorIndex = fileName.IndexOf('_');
            // Rejects names with no underscore, a leading underscore, or nothing after it.
            if (separatorIndex <= 0 || separatorIndex == fileName.Length - 1) return 0;

            string belgeTipi = fileName.Substring(0, separatorIndex);
            string designName = fileName.Substring(separatorIndex + 1);
            IList<PrintDesign> existingDesigns = repository.GetDesigns(belgeTipi);
            bool exists = existingDesigns.Any(existing => string.Equals(existing.DesignName, designName, StringComparison.OrdinalIgnoreCase));
            if (exists) return 0;

            // A .repx file holds only the layout, so its SQL is borrowed from an existing design
            // of the same type; with none available the file is skipped.
            string sqlText = ResolveSqlText(existingDesigns, designName);
            if (string.IsNullOrWhiteSpace(sqlText)) return 0;

            PrintDesign design = new PrintDesign
            {
                BelgeTipi = belgeTipi,
                DesignName = designName,
                IsDefault = false,
                SqlText = sqlText,
                LayoutBase64 = Convert.ToBase64String(File.ReadAllBytes(filePath)),
                CreatedOn = DateTime.Now,
                UpdatedOn = DateTime.Now
            };
            repository.Save(design, false);
            return 1;
        }

        private static string ResolveSqlText(IList<PrintDesign> existingDesigns, string designName)
        {
            if (existingDesigns == null || existingDesigns.Count == 0) return string.Empty;
            string baseName = RemoveMultiLabelSuffix(designName);
            // Preference order: a design named like the multi-label base name, then the default
            // design, then any design with SQL.
            PrintDesign match = existingDesigns.FirstOrDefault(existing => string.Equals(existing.DesignName, baseName, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(existing.SqlText));
            if (match != null) return match.SqlText;
            match = existingDesigns.FirstOrDefault(existing => existing.IsDefault && !string.IsNullOrWhiteSpace(existing.SqlText));
            if (match != null) return match.SqlText;
            match = existingDesigns.FirstOrDefault(existing => !string.IsNullOrWhiteSpace(existing.SqlText));
            return match?.SqlText ?? string.Empty;
        }

        private static string RemoveMultiLabelSuffix(string designName)
        {
            // Example: "Etiket3lu" ends in "lu", digitStart goes from 6 ('3') to 5 ('t'), and the
            // result is "Etiket"; "Etiket12lu" also gives "Etiket". "Etiketlu" has no digits
            // before "lu" and is returned unchanged. "12lu" gives an empty string.
            if (string.IsNullOrWhiteSpace(designName) || designName.Length < 4) return designName;
            string lower = designName.ToLowerInvariant();
            if (!lower.EndsWith("lu")) return designName;
            int digitStart = designName.Length - 3;
            while (digitStart >= 0 && char.IsDigit(designName[digitStart])) digitStart--;
            return digitStart < designName.Length - 3 ? designName.Substring(0, digitStart + 1) : designName;
        }
    }
}
