/*
 * Prints a document type with its default design. BuildReport looks the design up in the
 * repository, runs its query through ReportRunner and builds the report from the result, and Print
 * builds, prints and disposes it.
 */
using System;
using System.Data.SqlClient;
using DevExpress.XtraReports.UI;

namespace EllaTro.Core.Classes
{
    public class PrintService
    {
        private readonly SqlConnection connection;
        private readonly PrintDesignRepository repository;
        private readonly ReportRunner runner;

        public PrintService(SqlConnection connection)
        {
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
            repository = new PrintDesignRepository(connection);
            // Queries and designs share one connection here, while EllaTroMain runs queries on
            // ErpConn.
            runner = new ReportRunner(connection);
        }

        public XtraReport BuildReport(string belgeTipi, PrintParameters parameters)
        {
            if (string.IsNullOrWhiteSpace(belgeTipi))
                throw new ArgumentException("Belge tipi boş olamaz", nameof(belgeTipi));

            // GetDefault may promote the first design by name and write that to the store; a type
            // without any design throws here instead of returning null.
            var design = repository.GetDefault(belgeTipi);
            if (design == null)
                throw new InvalidOperationException("Seçili belge tipinde tanımlı tasarım bulunamadı.");

            var dataSet = runner.ExecuteQuery(design.SqlText, parameters);
            return runner.BuildReport(design, dataSet, parameters);
        }

        public void Print(string belgeTipi, PrintParameters parameters)
        {
            // A caller of BuildReport owns the returned report; Print disposes it after printing.
            using (var report = BuildReport(belgeTipi, parameters))
            {
                report.Print();
            }
        }
    }
}
