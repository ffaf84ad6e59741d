using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using EllaTro.Core;
using EllaTro.Core.Classes;
using Xunit;

namespace EllaTro.Tests
{
    /// <summary>
    /// The library's print paths, with report data read from the SQL Server stand-in.
    /// </summary>
    public class PrintTests
    {
        private readonly PrintDesignRepository repository = new PrintDesignRepository(null);

        public PrintTests()
        {
            TestEnvironment.Reset();
        }

        [Fact]
        public void ExecuteQuery_binds_the_print_parameters()
        {
            // ExecuteQuery reads from the ERP connection that Reset points at the test database.
            var runner = new ReportRunner(EllaTroMain.ErpConn);

            var rows = runner.ExecuteQuery("SELECT Ad FROM Urun WHERE Code = @Code", new PrintParameters { Code = "B2" }).Tables[0];
            Assert.Equal(new object[] { "Armut" }, rows.Rows.Cast<System.Data.DataRow>().Select(r => r[0]));

            // PrintParameters left unset are still bound, as NULL. IS NULL comes back as a 64-bit
            // integer, hence 1L.
            var nulls = runner.ExecuteQuery("SELECT @ID IS NULL AS IdNull, @date1 IS NULL AS DateNull", new PrintParameters()).Tables[0];
            Assert.Equal(1L, nulls.Rows[0]["IdNull"]);
            Assert.Equal(1L, nulls.Rows[0]["DateNull"]);
        }

        [Fact]
        public void ExecuteQuery_raises_SqlException_for_invalid_sql()
        {
            var runner = new ReportRunner(EllaTroMain.ErpConn);
            // A misspelled keyword must reach the caller as SqlException.
            Assert.Throws<SqlException>(() => runner.ExecuteQuery("SELEC Ad FROM Urun", null));
        }

        [Fact]
        public void PrintService_prints_the_default_design_rows()
        {
            // Removes earlier outputs so Single sees only this run's file.
            Directory.CreateDirectory(TestEnvironment.PrinterFolder("Varsayilan"));
            foreach (var file in Directory.GetFiles(TestEnvironment.PrinterFolder("Varsayilan")))
                File.Delete(file);
            repository.Save(TestEnvironment.Design("ETIKET", "Tum", "SELECT Code, Ad FROM Urun ORDER BY Id"));
            repository.Save(TestEnvironment.Design("ETIKET", "Tek", "SELECT Code, Ad FROM Urun WHERE Id = @ID"));

            // Print uses the type's default, "Tum", which was saved first. Id = 2 does not filter
            // it, so all three rows are printed.
            new PrintService(EllaTroMain.Conn).Print("ETIKET", new PrintParameters { Id = 2 });

            var output = TestEnvironment.Printed("Varsayilan").Single();
            Assert.Equal(new[] { "Code\tAd", "A1\tElma", "B2\tArmut", "C3\tKiraz" }, output);
        }

        [Fact]
        public void PrintDirect_prints_the_named_design_to_the_given_printer_and_falls_back_to_the_default()
        {
            var printer = "Direct-" + Guid.NewGuid().ToString("N");
            repository.Save(TestEnvironment.Design("ETIKET", "Hepsi", "SELECT Ad FROM Urun ORDER BY Id"));
            repository.Save(TestEnvironment.Design("ETIKET", "Secili", "SELECT Ad FROM Urun WHERE Code = @Code"));

            // "secili" matches "Secili" regardless of case. The unknown "Yok" falls back to the
            // default "Hepsi" on the same printer.
            EllaTroMain.PrintDirect("ETIKET", code: "C3", designName: "secili", printerName: printer);
            EllaTroMain.PrintDirect("ETIKET", code: "C3", designName: "Yok", printerName: printer);

            var outputs = TestEnvironment.Printed(printer);
            // Contains is used because output order follows file names, not call order.
            Assert.Equal(2, outputs.Length);
            Assert.Contains(new[] { "Ad", "Kiraz" }, outputs);
            Assert.Contains(new[] { "Ad", "Elma", "Armut", "Kiraz" }, outputs);
        }
    }
}
