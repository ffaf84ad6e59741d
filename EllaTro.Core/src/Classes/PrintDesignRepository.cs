/*
 * Keeps print designs in one JSON file on disk. Every public method takes the shared static lock
 * and reads the whole file through LoadPackage. It then works on that in-memory list and, for
 * changes, writes the whole list back through SavePackage, so nothing is cached between calls but
 * the file path. Designs are keyed by document type plus name, compared ordinally ignoring case,
 * and reads hand out copies. Save and SetDefault clear the default flag on every design of a type
 * before setting it on one, while Delete and GetDefault pick a new default when none is flagged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace EllaTro.Core.Classes
{
    public class PrintDesignRepository
    {
        /// <summary>
        /// Static, so it orders calls from every instance in this process; it does nothing for
        /// other processes using the same file.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static string storeFilePath;

        /// <summary>
        /// Shared by all instances; a null or blank value falls back on the next read to
        /// Designs\PrintDesigns.json under the application base directory.
        /// </summary>
        public static string StoreFilePath
        {
            get
            {
                if (string.IsNullOrWhiteSpace(storeFilePath))
                    storeFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Designs", "PrintDesigns.json");
                return storeFilePath;
            }
            set { storeFilePath = value; }
        }

        public PrintDesignRepository(SqlConnection connection)
        {
            // Constructor imzası DB ile uyumlu kalsın diye parametre tutuluyor, fakat DB kullanılmıyor.
        }
        /// <summary>
        /// Throws on a blank type. Order is default first, then by name, which GetDefault relies on
        /// when it takes designs[0]; example: A, B (default), C comes back as B, A, C.
        /// </summary>
        public IList<PrintDesign> GetDesigns(string belgeTipi)
        {
            if (string.IsNullOrWhiteSpace(belgeTipi))
                throw new ArgumentException("Belge tipi boş olamaz", nameof(belgeTipi));

            lock (SyncRoot)
            {
                var package = LoadPackage();
                return package.Designs
                    .Where(x => string.Equals(x.BelgeTipi, belgeTipi, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(x => x.IsDefault)
                    .ThenBy(x => x.DesignName)
                    .Select(Clone)
                    .ToList();
            }
        }

        public IList<PrintDesign> GetAll()
        {
            lock (SyncRoot)
            {
                var package = LoadPackage();
                return package.Designs
                    .OrderBy(x => x.BelgeTipi)
                    .ThenByDescending(x => x.IsDefault)
                    .ThenBy(x => x.DesignName)
                    .Select(Clone)
                    .ToList();
            }
        }

        /// <summary>
        /// When no design is flagged, the first by name is made default and written to the file, so
        /// this read can change the store; the returned copy is flagged to match. Returns null when
        /// the type has no designs.
        /// </summary>
        public PrintDesign GetDefault(string belgeTipi)
        {
            var designs = GetDesigns(belgeTipi);
            var defaultDesign = designs.FirstOrDefault(x => x.IsDefault);
            if (defaultDesign != null)
                return defaultDesign;

            if (designs.Count > 0)
            {
                SetDefault(belgeTipi, designs[0].DesignName);
                designs[0].IsDefault = true;
                return designs[0];
            }

            return null;
        }

        /// <summary>
        /// A blank type returns false instead of throwing as GetDesigns does.
        /// </summary>
        public bool HasAny(string belgeTipi)
        {
            if (string.IsNullOrWhiteSpace(belgeTipi))
                return false;

            lock (SyncRoot)
            {
                var package = LoadPackage();
                return package.Designs.Any(x => string.Equals(x.BelgeTipi, belgeTipi, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// design.IsDefault is not read: the design becomes default only through forceDefault, a
        /// type with no default yet, or the stored design already being default. The passed object
        /// itself is not changed.
        /// </summary>
        public void Save(PrintDesign design, bool forceDefault = false)
        {
            if (design == null)
                throw new ArgumentNullException(nameof(design));
            if (string.IsNullOrWhiteSpace(design.BelgeTipi))
                throw new ArgumentException("Belge tipi boş olamaz", nameof(design.BelgeTipi));
            if (string.IsNullOrWhiteSpace(design.DesignName))
                throw new ArgumentException("Tasarım adı boş olamaz", nameof(design.DesignName));

            lock (SyncRoot)
            {
                var package = LoadPackage();
                // Trimmed values are used both for matching and for new records, so " SATIS " and
                // "satis" reach the same design.
                var belgeTipi = design.BelgeTipi.Trim();
                var designName = design.DesignName.Trim();

                var existing = package.Designs.FirstOrDefault(x =>
                    string.Equals(x.BelgeTipi, belgeTipi, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(x.DesignName, designName, StringComparison.OrdinalIgnoreCase));

                var hasDefault = package.Designs.Any(x =>
                    string.Equals(x.BelgeTipi, belgeTipi, StringComparison.OrdinalIgnoreCase) && x.IsDefault);

                // Example: SATIS has default X. Saving new Y with forceDefault false leaves Y
                // non-default, while saving X again keeps X default, because Save cannot remove
                // the flag.
                bool willBeDefault = forceDefault || (!hasDefault);
                var wasDefault = (existing != null) && existing.IsDefault;
                if (wasDefault) willBeDefault = true;

                var now = DateTime.Now;

                // A new record takes the caller's CreatedOn unless it is unset
                // (DateTime.MinValue); an existing record keeps its own CreatedOn and its stored
                // spelling of type and name.
                if (existing == null)
                {
                    existing = new PrintDesign
                    {
                        BelgeTipi = belgeTipi,
                        DesignName = designName,
                        CreatedOn = design.CreatedOn == DateTime.MinValue ? now : design.CreatedOn
                    };
                    package.Designs.Add(existing);
                }

                // Null query or layout text is stored as an empty string.
                existing.SqlText = design.SqlText ?? string.Empty;
                existing.LayoutBase64 = design.LayoutBase64 ?? string.Empty;
                existing.UpdatedOn = now;

                if (willBeDefault)
                {
                    foreach (var item in package.Designs.Where(x => string.Equals(x.BelgeTipi, existing.BelgeTipi, StringComparison.OrdinalIgnoreCase)))
                    {
                        item.IsDefault = false;
                    }
                    existing.IsDefault = true;
                }

                SavePackage(package);
            }
        }

        /// <summary>
        /// Does nothing for blank arguments or an unknown design. Removing the default promotes the
        /// remaining design of that type that sorts first by name; example: deleting default B from
        /// A, B, C makes A the default.
        /// </summary>
        public void Delete(string belgeTipi, string designName)
        {
            if (string.IsNullOrWhiteSpace(belgeTipi) || string.IsNullOrWhiteSpace(designName))
                return;

            lock (SyncRoot)
            {
                var package = LoadPackage();
                var design = package.Designs.FirstOrDefault(x =>
                    string.Equals(x.BelgeTipi, belgeTipi, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(x.DesignName, designName, StringComparison.OrdinalIgnoreCase));

                if (design == null)
                    return;

                var wasDefault = design.IsDefault;
                package.Designs.Remove(design);

                if (wasDefault)
                {
                    var fallback = package.Designs
                        .Where(x => string.Equals(x.BelgeTipi, belgeTipi, StringComparison.OrdinalIgnoreCase))
                        .OrderBy(x => x.DesignName)
                        .FirstOrDefault();

                    if (fallback != null)
                        fallback.IsDefault = true;
                }

                SavePackage(package);
            }
        }

        /// <summary>
        /// Returns without a change or an error when the design is not found; only the target's
        /// UpdatedOn is touched.
        /// </summary>
        public void SetDefault(string belgeTipi, string designName)
        {
            if (string.IsNullOrWhiteSpace(belgeTipi) || string.IsNullOrWhiteSpace(designName))
                return;

            lock (SyncRoot)
            {
                var package = LoadPackage();
                var target = package.Designs.FirstOrDefault(x =>
                    string.Equals(x.BelgeTipi, belgeTipi, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(x.DesignName, designName, StringComparison.OrdinalIgnoreCase));

                if (target == null)
                    return;

                foreach (var item in package.Designs.Where(x =>
                    string.Equals(x.BelgeTipi, belgeTipi, StringComparison.OrdinalIgnoreCase)))
                {
                    item.IsDefault = false;
                }

                target.IsDefault = true;
                target.UpdatedOn = DateTime.Now;

                SavePackage(package);
            }
        }

        // ============================================================
        // JSON STORAGE IMPLEMENTATION
        // ============================================================

        private static LocalDesignPackage LoadPackage()
        {
            // A missing file reads as an empty store and nothing is written; the file first
            // appears on a write.
            if (!File.Exists(StoreFilePath))
                return new LocalDesignPackage();

            try
            {
                var serializer = new DataContractJsonSerializer(typeof(LocalDesignPackage));
                using (var stream = new FileStream(StoreFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var package = serializer.ReadObject(stream) as LocalDesignPackage;
                    if (package == null)
                        package = new LocalDesignPackage();
                    // DataContractJsonSerializer does not run constructors, so a file without a
                    // "designs" key would otherwise leave the list null.
                    if (package.Designs == null)
                        package.Designs = new List<PrintDesign>();
                    return package;
                }
            }
            catch (Exception ex)
            {
                // Any read or parse failure surfaces as InvalidOperationException, with the
                // original exception kept as the inner one.
                throw new InvalidOperationException("Yerel tasarım dosyası okunamadı: " + ex.Message, ex);
            }
        }

        private static void SavePackage(LocalDesignPackage package)
        {
            var folder = Path.GetDirectoryName(StoreFilePath);
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            // The package goes to a .tmp file beside the store and is then swapped in, so a
            // failure while writing leaves the previous store file as it was.
            var tempFile = StoreFilePath + ".tmp";
            var serializer = new DataContractJsonSerializer(typeof(LocalDesignPackage));
            using (var stream = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                serializer.WriteObject(stream, package);
                // Flush(true) pushes the written data to disk before the swap.
                stream.Flush(true);
            }

            // File.Replace needs an existing destination, so the first save moves the temp file
            // into place instead.
            if (File.Exists(StoreFilePath))
                File.Replace(tempFile, StoreFilePath, null);
            else
                File.Move(tempFile, StoreFilePath);
        }

        /// <summary>
        /// Copies each property by hand, so a property added to PrintDesign must be added here or
        /// every read drops it.
        /// </summary>
        private static PrintDesign Clone(PrintDesign source)
        {
            return new PrintDesign
            {
                BelgeTipi = source.BelgeTipi,
                DesignName = source.DesignName,
                IsDefault = source.IsDefault,
                SqlText = source.SqlText,
                LayoutBase64 = source.LayoutBase64,
                CreatedOn = source.CreatedOn,
                UpdatedOn = source.UpdatedOn
            };
        }
    }

        [DataContract]
        internal class LocalDesignPackage
        {
            /// <summary>
            /// Deserialization skips this constructor, hence the null check in LoadPackage. The
            /// "designs" key matches PrintDesignExportPackage, so store and export files share one
            /// JSON shape.
            /// </summary>
            public LocalDesignPackage()
            {
                Designs = new List<PrintDesign>();
            }

            [DataMember(Name = "designs")]
            public List<PrintDesign> Designs { get; set; }
        }
}
