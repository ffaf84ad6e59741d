using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using DevExpress.XtraReports.UI;
using EllaTro.Classes;
using EllaTro.Core.Classes;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EllaTro.Tests
{
    /// <summary>
    /// One SQL Server stand-in for the run, on a temporary SQLite file; every test gets its own
    /// design store and its own ERP tables.
    /// </summary>
    internal static class TestEnvironment
    {
        /// <summary>
        /// Static state shared by every test; this is why parallel runs are disabled. The server is
        /// started on the first Reset and kept for the whole run.
        /// </summary>
        private static TdsServer server;

        public static string NewFolder()
        {
            // A unique folder under the temp path keeps tests from sharing files.
            var folder = Path.Combine(Path.GetTempPath(), "ellatro-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Points the program's config and the library at the stand-in, with an empty design store.
        /// </summary>
        public static void Reset()
        {
            if (server == null)
            {
                // Port 0 lets a free port be chosen; it is read back from server.Port.
                server = new TdsServer(Path.Combine(NewFolder(), "erp.sqlite"), 0);
                server.Start();
            }
            // Reloads config, then overwrites the connection and clears mappings, so settings
            // saved or added by an earlier test do not carry over.
            ConfigManager.LoadConfig();
            // "host,port" is how a SQL Server connection names a port.
            ConfigManager.Config.DatabaseConnection = new DatabaseConnectionSettings { Server = "127.0.0.1," + server.Port, Database = "ERP", UserName = "sa", Password = "test" };
            ConfigManager.Config.PrinterMappings.Clear();
            PrintDesignRepository.StoreFilePath = Path.Combine(NewFolder(), "Designs", "PrintDesigns.json");
            // Fails here if the connection cannot be opened, before any test code runs.
            Assert.True(SqlHelper.InitializeConnection());
            EllaTro.Core.EllaTroMain.Conn = SqlHelper.GetConnection();
            EllaTro.Core.EllaTroMain.ErpConn = SqlHelper.GetConnection();
            // Rebuilt for every test. The tests rely on these three Ids, codes and names.
            Sql("DROP TABLE IF EXISTS Urun; CREATE TABLE Urun (Id INTEGER, Code TEXT, Ad TEXT);" +
                "INSERT INTO Urun VALUES (1, 'A1', 'Elma'), (2, 'B2', 'Armut'), (3, 'C3', 'Kiraz');");
        }

        public static void Sql(string sql)
        {
            // Each statement runs on its own new connection, not on the shared Conn.
            using (var connection = SqlHelper.CreateNewConnection())
            using (var command = new SqlCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        public static string Layout(int columnCount = 1)
        {
            using (var report = new XtraReport())
            {
                var band = new DetailBand();
                // A column count of 1 leaves the default single-column band.
                if (columnCount > 1)
                {
                    band.MultiColumn.Mode = MultiColumnMode.UseColumnCount;
                    band.MultiColumn.ColumnCount = columnCount;
                }
                report.Bands.Add(band);
                return LayoutSerializer.ToBase64(report);
            }
        }

        public static PrintDesign Design(string belgeTipi, string name, string sql, int columnCount = 1)
        {
            return new PrintDesign { BelgeTipi = belgeTipi, DesignName = name, SqlText = sql, LayoutBase64 = Layout(columnCount) };
        }

        public static string PrinterFolder(string printer)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Printed", printer);
        }

        /// <summary>
        /// The lines of every output the printer stand-in wrote for this printer.
        /// </summary>
        public static string[][] Printed(string printer)
        {
            var folder = PrinterFolder(printer);
            if (!Directory.Exists(folder))
                return new string[0][];
            // Sorted by file name so repeated reads give the same order. A missing folder yields
            // an empty array.
            return Directory.GetFiles(folder).OrderBy(f => f).Select(f => File.ReadAllLines(f)).ToArray();
        }

        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            // Polls every 100 ms until the deadline. The condition is checked once more after the
            // loop, so a timeout fails with "timed out".
            var deadline = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < deadline)
                Thread.Sleep(100);
            Assert.True(condition(), "timed out");
        }
    }
}
