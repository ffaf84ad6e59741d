using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using EllaTro.Core.Classes;

namespace EllaTro.Classes
{
    /// <summary>
    /// Tasarımlar eskiden veritabanındaki PrintDesigns tablosunda tutuluyordu; yerel tasarım
    /// dosyası henüz yokken o tablodaki tasarımlar bir kez dosyaya taşınır.
    /// </summary>
    public static class LocalDesignMigration
    {
        public static void ImportLegacyDesignsOnce()
        {
            // The existence of the store file is the only marker that the import is done; without
            // the file the import runs again.
            if (File.Exists(PrintDesignRepository.StoreFilePath))
                return;

            DataTable table = new DataTable();
            try
            {
                using (SqlCommand command = new SqlCommand("SELECT BelgeTipi, DesignName, IsDefault, SqlText, LayoutBase64, CreatedOn, UpdatedOn FROM PrintDesigns", SqlHelper.GetConnection()))
                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    adapter.Fill(table);
                }
            }
            catch (SqlException)
            {
                // Tablo yoksa taşınacak tasarım da yoktur.
                return;
            }

            PrintDesignRepository repository = new PrintDesignRepository(null);
            foreach (DataRow row in table.Rows)
            {
                PrintDesign design = new PrintDesign
                {
                    BelgeTipi = Convert.ToString(row["BelgeTipi"]),
                    DesignName = Convert.ToString(row["DesignName"]),
                    IsDefault = row["IsDefault"] != DBNull.Value && Convert.ToBoolean(row["IsDefault"], CultureInfo.InvariantCulture),
                    SqlText = Convert.ToString(row["SqlText"]),
                    LayoutBase64 = Convert.ToString(row["LayoutBase64"]),
                    CreatedOn = row["CreatedOn"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["CreatedOn"], CultureInfo.InvariantCulture),
                    UpdatedOn = row["UpdatedOn"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["UpdatedOn"], CultureInfo.InvariantCulture)
                };
                // Convert.ToString turns DBNull into an empty string, so rows with a null type or
                // name are skipped here.
                if (string.IsNullOrWhiteSpace(design.BelgeTipi) || string.IsNullOrWhiteSpace(design.DesignName))
                    continue;
                repository.Save(design, design.IsDefault);
            }
        }
    }
}
