using System;
using System.IO;
using System.Linq;
using System.Reflection;
using EllaTro.Classes;
using EllaTro.Core.Classes;
using Xunit;

namespace EllaTro.Tests
{
    /// <summary>
    /// What Program.Main does before the main window: config, legacy migration, default designs.
    /// </summary>
    public class StartupTests
    {
        private readonly PrintDesignRepository repository = new PrintDesignRepository(null);

        public StartupTests()
        {
            TestEnvironment.Reset();
        }

        [Fact]
        public void A_printer_mapping_saved_by_ConfigManager_is_read_back()
        {
            ConfigManager.Config.PrinterMappings.Add(new PrinterMapping { BelgeTipi = "ETIKET", DesignName = "Urun", Target = "depo", PrinterName = "Zebra" });
            ConfigManager.Config.PrintIntervalSeconds = 9;
            // Round trip through the saved config file.
            ConfigManager.SaveConfig();

            ConfigManager.LoadConfig();

            var mapping = ConfigManager.Config.PrinterMappings.Single();
            Assert.Equal(new[] { "ETIKET", "Urun", "depo", "Zebra" }, new[] { mapping.BelgeTipi, mapping.DesignName, mapping.Target, mapping.PrinterName });
            Assert.Equal(9, ConfigManager.Config.PrintIntervalSeconds);
            // The connection set by Reset survives the save and load too.
            Assert.True(ConfigManager.Config.DatabaseConnection.IsConfigured());
        }

        [Fact]
        public void Legacy_designs_move_from_the_database_once()
        {
            // With no legacy table, the migration writes no store file.
            TestEnvironment.Sql("DROP TABLE IF EXISTS PrintDesigns");
            LocalDesignMigration.ImportLegacyDesignsOnce();
            Assert.False(File.Exists(PrintDesignRepository.StoreFilePath));

            // A5 is the legacy default. A4 carries a creation time; the others have NULL dates.
            TestEnvironment.Sql("CREATE TABLE PrintDesigns (BelgeTipi TEXT, DesignName TEXT, IsDefault BIT, SqlText TEXT, LayoutBase64 TEXT, CreatedOn DATETIME, UpdatedOn DATETIME);" +
                "INSERT INTO PrintDesigns VALUES ('FATURA', 'A4', 0, 'SELECT 1', 'eA==', '2020-01-02 03:04:05', NULL), ('FATURA', 'A5', 1, 'SELECT 2', 'eQ==', NULL, NULL);");
            LocalDesignMigration.ImportLegacyDesignsOnce();

            var moved = repository.GetDesigns("FATURA");
            // A5 is listed ahead of A4.
            Assert.Equal(new[] { "A5", "A4" }, moved.Select(d => d.DesignName));
            Assert.True(moved[0].IsDefault);
            Assert.Equal("SELECT 1", moved[1].SqlText);
            // The legacy DATETIME text is read as a DateTime.
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), moved[1].CreatedOn);

            TestEnvironment.Sql("INSERT INTO PrintDesigns VALUES ('FATURA', 'A6', 0, 'SELECT 3', 'eg==', NULL, NULL)");
            // A6, added after the first migration, is not moved: the migration runs only once.
            LocalDesignMigration.ImportLegacyDesignsOnce();
            Assert.Equal(2, repository.GetDesigns("FATURA").Count);
        }

        [Fact]
        public void Default_designs_import_packages_then_layouts_that_borrow_sql_by_base_name()
        {
            var folder = TestEnvironment.NewFolder();
            var package = Path.Combine(folder, "ETIKET_Paket.json");
            new ImportExportService(null).ExportToFile(new[]
            {
                TestEnvironment.Design("ETIKET", "Genel", "SELECT 'genel'"),
                TestEnvironment.Design("ETIKET", "Urun", "SELECT Code FROM Urun")
            }, package);
            var layout = Path.Combine(folder, "ETIKET_Urun3lu.repx");
            File.WriteAllBytes(layout, Convert.FromBase64String(TestEnvironment.Layout(3)));
            // A private static method reached by reflection. It returns how many designs it added.
            var import = typeof(ConfigManager).Assembly.GetType("EllaTro.Program").GetMethod("ImportMissingDesigns", BindingFlags.NonPublic | BindingFlags.Static);

            // The package adds both of its designs.
            Assert.Equal(2, import.Invoke(null, new object[] { repository, package }));
            // The .repx file name gives the type ETIKET and the name Urun3lu. Its SQL is borrowed
            // from the existing design Urun.
            Assert.Equal(1, import.Invoke(null, new object[] { repository, layout }));
            // An existing design is not imported again.
            Assert.Equal(0, import.Invoke(null, new object[] { repository, layout }));

            var urun3lu = repository.GetDesigns("ETIKET").Single(d => d.DesignName == "Urun3lu");
            Assert.Equal("SELECT Code FROM Urun", urun3lu.SqlText);
            Assert.Equal(TestEnvironment.Layout(3), urun3lu.LayoutBase64);
            // Genel, the first design imported for the type, stays the default.
            Assert.Equal("Genel", repository.GetDefault("ETIKET").DesignName);
        }

        [Fact]
        public void The_pairing_qr_code_carries_the_agent_address()
        {
            ConfigManager.Config.Agent.Port = 5123;
            var payload = new PairingService().GetConnectionPayload();
            // The payload carries an IPv4 host and the configured agent port.
            Assert.Matches(@"^ellatro://connect\?host=[0-9.]+&port=5123$", payload);

            using (var image = (System.Drawing.Bitmap)PairingQrCode.Create(payload))
            {
                // The image is 320 pixels wide, with a white corner and a black pixel at (50, 50).
                Assert.Equal(320, image.Width);
                Assert.Equal(System.Drawing.Color.White.ToArgb(), image.GetPixel(2, 2).ToArgb());
                Assert.Equal(System.Drawing.Color.Black.ToArgb(), image.GetPixel(50, 50).ToArgb());
            }
        }
    }
}
