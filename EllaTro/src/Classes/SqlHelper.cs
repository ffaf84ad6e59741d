using System;
using System.Data;
using System.Data.SqlClient;
using EllaTro.Core.Classes;

namespace EllaTro.Classes
{
    /// <summary>
    /// SQL Server veritabanı bağlantı yönetimi
    /// ERP ile aynı veritabanı ve sunucusu kullanılır
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// A single connection is shared through Conn and GetConnection; CreateNewConnection gives
        /// callers one of their own.
        /// </summary>
        private static SqlConnection connection;

        /// <summary>
        /// Veritabanı bağlantı nesnesi
        /// </summary>
        public static SqlConnection Conn => connection;

        /// <summary>
        /// Bağlantıyı başlat - ERP config'inden okur
        /// </summary>
        public static bool InitializeConnection()
        {
            try
            {
                // ERP bağlantı ayarlarını her zaman ConfigManager'dan oku
                var dbConfig = ConfigManager.Config.DatabaseConnection;
                
                if (!dbConfig.IsConfigured())
                {
                    return false;
                }

                // Replaces the shared connection, then opens and closes it only to prove the
                // settings work.
                connection = new SqlConnection(dbConfig.GetConnectionString());
                
                // Bağlantıyı test et
                connection.Open();
                connection.Close();
                
                return true;
            }
            catch
            {
                // Any failure, including an unreachable server, becomes false. The field may
                // already hold the new, unopened connection.
                return false;
            }
        }

        /// <summary>
        /// Veritabanı bağlantısını döndürür, gerekirse aç
        /// </summary>
        public static SqlConnection GetConnection()
        {
            // Null kontrolü
            if (connection == null)
            {
                // Bağlantı henüz oluşturulmamış, config'den al
                var dbConfig = ConfigManager.Config.DatabaseConnection;
                if (!dbConfig.IsConfigured())
                {
                    throw new InvalidOperationException("ERP veritabanı bağlantısı yapılandırılmamış.");
                }
                connection = new SqlConnection(dbConfig.GetConnectionString());
            }

            // A disposed SqlConnection reports an empty connection string, so if a caller disposes
            // the shared object it is rebuilt here.
            if (string.IsNullOrEmpty(connection.ConnectionString))
            {
                var dbConfig = ConfigManager.Config.DatabaseConnection;
                if (!dbConfig.IsConfigured())
                {
                    throw new InvalidOperationException("ERP veritabanı bağlantısı yapılandırılmamış.");
                }
                connection = new SqlConnection(dbConfig.GetConnectionString());
            }

            // Left open on return; CloseConnection closes it.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }

            return connection;
        }

        /// <summary>
        /// Yeni bir bağlantı nesnesi oluşturur ve açar
        /// Her zaman ConfigManager'dan güncel ayarları alır
        /// </summary>
        public static SqlConnection CreateNewConnection()
        {
            var dbConfig = ConfigManager.Config.DatabaseConnection;
            if (!dbConfig.IsConfigured())
            {
                throw new InvalidOperationException("ERP veritabanı bağlantısı yapılandırılmamış.");
            }
            // The caller owns this open connection and must dispose it.
            var conn = new SqlConnection(dbConfig.GetConnectionString());
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Bağlantıyı kapat
        /// </summary>
        public static void CloseConnection()
        {
            if (connection != null && connection.State == ConnectionState.Open)
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Belirtilen connection string ile bağlantıyı test eder.
        /// </summary>
        public static bool TestConnection(string connectionString)
        {
            // Null, empty or whitespace counts as a failed test without trying to connect.
            if (string.IsNullOrWhiteSpace(connectionString))
                return false;

            try
            {
                // The using block closes the test connection; true only if Open succeeded.
                using (var testConnection = new SqlConnection(connectionString))
                {
                    testConnection.Open();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public static DataTable GetPrintDesigns()
        {
            DataTable dt = new DataTable();
            // Rows.Add below fills these columns by position, so order and types must match.
            dt.Columns.Add("BelgeTipi", typeof(string));
            dt.Columns.Add("DesignName", typeof(string));
            dt.Columns.Add("IsDefault", typeof(bool));

            PrintDesignRepository repository = new PrintDesignRepository(null);
            var designs = repository.GetAll();

            foreach (var design in designs)
            {
                dt.Rows.Add(design.BelgeTipi, design.DesignName, design.IsDefault);
            }

            return dt;
        }
    }
}
