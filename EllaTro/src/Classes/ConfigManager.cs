using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using Newtonsoft.Json;

namespace EllaTro.Classes
{
    /// <summary>
    /// Program ayarları: uygulama klasöründeki EllaTroConfig.json
    /// </summary>
    public static class ConfigManager
    {
        public static EllaTroConfig Config { get; private set; } = new EllaTroConfig();

        public static string ConfigFilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EllaTroConfig.json");

        /// <summary>
        /// Dosya yoksa varsayılan ayarlar kullanılır; hiçbir alt ayar null kalmaz.
        /// </summary>
        public static void LoadConfig()
        {
            EllaTroConfig config = File.Exists(ConfigFilePath)
                ? JsonConvert.DeserializeObject<EllaTroConfig>(File.ReadAllText(ConfigFilePath))
                : null;
            // A missing file gives null, and so does a file holding only the JSON literal null.
            config = config ?? new EllaTroConfig();
            // A section written as null in the file overrides the property initializer, so each
            // one is restored here; code such as Config.Agent.Port relies on none being null.
            config.DatabaseConnection = config.DatabaseConnection ?? new DatabaseConnectionSettings();
            config.Agent = config.Agent ?? new AgentSettings();
            config.Application = config.Application ?? new ApplicationSettings();
            config.PrinterMappings = config.PrinterMappings ?? new List<PrinterMapping>();
            // Config is replaced only after every default is filled in; malformed JSON throws
            // before this and leaves the previous Config in place.
            Config = config;
        }

        public static void SaveConfig()
        {
            // Writes the whole in-memory Config over the file; JSON members unknown to
            // EllaTroConfig are ignored on load and therefore dropped here.
            File.WriteAllText(ConfigFilePath, JsonConvert.SerializeObject(Config, Formatting.Indented));
        }
    }

    public class EllaTroConfig
    {
        public DatabaseConnectionSettings DatabaseConnection { get; set; } = new DatabaseConnectionSettings();
        public AgentSettings Agent { get; set; } = new AgentSettings();
        public ApplicationSettings Application { get; set; } = new ApplicationSettings();
        public List<PrinterMapping> PrinterMappings { get; set; } = new List<PrinterMapping>();
        /// <summary>
        /// A value type, so LoadConfig does not restore it; when the key is missing from the file,
        /// the initializer keeps 5.
        /// </summary>
        public int PrintIntervalSeconds { get; set; } = 5;
    }

    /// <summary>
    /// ERP SQL Server bağlantısı
    /// </summary>
    public class DatabaseConnectionSettings
    {
        public string Server { get; set; }
        public string Database { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public bool IsConfigured()
        {
            // Credentials are not required, since a blank user name means Windows authentication.
            return !string.IsNullOrWhiteSpace(Server) && !string.IsNullOrWhiteSpace(Database);
        }

        /// <summary>
        /// Kullanıcı adı boşsa Windows kimlik doğrulaması kullanılır.
        /// </summary>
        public string GetConnectionString()
        {
            // The builder quotes values that contain ';' or '=', so a server or database name
            // cannot add extra keywords.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = Server ?? string.Empty,
                InitialCatalog = Database ?? string.Empty
            };
            if (string.IsNullOrWhiteSpace(UserName))
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = UserName;
                // A user name with no password logs in with an empty password.
                builder.Password = Password ?? string.Empty;
            }
            return builder.ConnectionString;
        }
    }

    /// <summary>
    /// Yerel HTTP ajanı
    /// </summary>
    public class AgentSettings
    {
        public bool Enabled { get; set; } = true;
        public int Port { get; set; } = 5050;
        public string BranchCode { get; set; }
        public int JobRetentionDays { get; set; } = 7;
    }

    public class ApplicationSettings
    {
        public string DepoNo { get; set; } = "1";
    }

    /// <summary>
    /// Bir tasarımın yazdırılacağı yazıcı; Target, işlerin isteyebileceği mantıksal hedef adıdır.
    /// </summary>
    public class PrinterMapping
    {
        public string BelgeTipi { get; set; }
        public string DesignName { get; set; }
        public string Target { get; set; }
        public string PrinterName { get; set; }
    }
}
