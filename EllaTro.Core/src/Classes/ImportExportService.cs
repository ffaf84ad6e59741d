/*
 * Moves print designs between JSON files and the repository's store. ExportToFile wraps the given
 * designs in a PrintDesignExportPackage and writes it. ImportFromFile reads the same shape back
 * and passes each design to PrintDesignRepository.Save in file order. Import can show Yes/No
 * message boxes, so it must run where a WinForms dialog can appear. Each Save reloads and rewrites
 * the store, so a design saved earlier in the loop counts in later HasAny checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;

namespace EllaTro.Core.Classes
{
    public class ImportExportService
    {
        private readonly PrintDesignRepository repository;

        public ImportExportService(SqlConnection connection)
        {
            repository = new PrintDesignRepository(connection);
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file, and ToList enumerates the designs once
        /// before anything is written.
        /// </summary>
        public void ExportToFile(IEnumerable<PrintDesign> designs, string filePath)
        {
            if (designs == null)
            {
                throw new ArgumentNullException(nameof(designs));
            }

            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("Geçersiz dosya yolu", nameof(filePath));
            }

            var package = new PrintDesignExportPackage
            {
                Designs = designs.ToList()
            };

            var serializer = new DataContractJsonSerializer(typeof(PrintDesignExportPackage));
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                serializer.WriteObject(stream, package);
            }
        }

        /// <summary>
        /// When belgeTipi is given, each design of another type asks first whether to take it;
        /// the default question is then asked for the type the design is saved under.
        /// </summary>
        public IList<PrintDesign> ImportFromFile(string filePath, string belgeTipi = null)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("Geçersiz dosya yolu", nameof(filePath));
            }

            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("Dosya bulunamadı", filePath);
            }

            var serializer = new DataContractJsonSerializer(typeof(PrintDesignExportPackage));
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // A file that reads as null or has no designs returns an empty list and saves
                // nothing; malformed JSON throws from ReadObject.
                var package = (PrintDesignExportPackage)serializer.ReadObject(stream);
                if (package?.Designs == null || package.Designs.Count == 0)
                {
                    return new List<PrintDesign>();
                }

                // Keeps the Yes/No answer per document type, ignoring case, so the default
                // question is asked at most once per type in one import.
                var defaultConflictMap = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

                foreach (var design in package.Designs)
                {
                    if (!string.IsNullOrWhiteSpace(belgeTipi) &&
                        !string.Equals(design.BelgeTipi, belgeTipi, StringComparison.OrdinalIgnoreCase))
                    {
                        var typeResult = MessageBox.Show($"Dosya {design.BelgeTipi} belge tipinde. Bu tasarımı {belgeTipi} olarak kaydetmek ister misiniz?",
                            "Belge Tipi Farklı", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (typeResult == DialogResult.Yes)
                        {
                            design.BelgeTipi = belgeTipi;
                        }
                    }
                    // HasAny runs after any type change, so it checks the type the design will be
                    // saved under. Example: two SATIS designs and an empty store; the first is
                    // forced to default, and for the second HasAny is already true.
                    var hasAny = repository.HasAny(design.BelgeTipi);
                    var forceDefault = !hasAny;

                    // Save ignores design.IsDefault, so the file's flag reaches the store only
                    // through forceDefault here; a No still leaves an already stored default as
                    // default.
                    if (hasAny && design.IsDefault)
                    {
                        if (!defaultConflictMap.ContainsKey(design.BelgeTipi))
                        {
                            var result = MessageBox.Show(
                                $"{design.BelgeTipi} için mevcut bir varsayılan tasarım var. Yeni tasarımı varsayılan yapmak ister misiniz?",
                                "Varsayılan Değişikliği",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question);
                            defaultConflictMap[design.BelgeTipi] = result == DialogResult.Yes;
                        }
                        forceDefault = defaultConflictMap[design.BelgeTipi];
                    }

                    // Save throws on a blank type or name, which ends the loop with earlier
                    // designs already written.
                    repository.Save(design, forceDefault);
                }

                // Returns the deserialized objects with any type change applied; their IsDefault
                // is the file's value, not what the store ended up with.
                return package.Designs;
            }
        }
    }

    [DataContract]
    public class PrintDesignExportPackage
    {
        [DataMember(Name = "designs")]
        public List<PrintDesign> Designs { get; set; }
    }
}
