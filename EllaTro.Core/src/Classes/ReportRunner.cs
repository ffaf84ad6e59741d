/*
 * Runs a SQL text against one shared SqlConnection to fill a DataSet, then loads a stored report
 * layout and binds that DataSet to it. Callers run ExecuteQuery first and pass its result, usually
 * with the same PrintParameters, to BuildReport. BuildReport binds the first table as the report's
 * data member and copies parameter values into report parameters of matching names, hiding them so
 * the report does not prompt for them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DevExpress.XtraReports.UI;

namespace EllaTro.Core.Classes
{
    /// <summary>
    /// Layout + SQL üzerinden rapor oluşturmak için basit motor.
    /// </summary>
    public class ReportRunner
    {
        /// <summary>
        /// Supplied and owned by the caller; this class opens and closes it only inside
        /// ExecuteQuery and never disposes it.
        /// </summary>
        private readonly SqlConnection connection;

        public ReportRunner(SqlConnection connection)
        {
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public DataSet ExecuteQuery(string sqlText, PrintParameters parameters)
        {
            if (string.IsNullOrWhiteSpace(sqlText))
                throw new ArgumentException("SQL metni boş olamaz", nameof(sqlText));

            var data = new DataSet();

            using (var command = new SqlCommand(sqlText, connection))
            {
                command.CommandType = CommandType.Text;
                command.CommandTimeout = 30;

                // A null argument is swapped for an empty PrintParameters so AddToCommand can
                // always be called.
                parameters = parameters ?? new PrintParameters();
                parameters.AddToCommand(command);

                // Only a connection this method opened is closed again, also when Fill throws, so a
                // caller's already open connection stays open.
                var shouldClose = connection.State == ConnectionState.Closed;
                if (shouldClose)
                    connection.Open();

                try
                {
                    using (var adapter = new SqlDataAdapter(command))
                    {
                        // Fill adds one table per result set: two SELECTs yield tables named
                        // "Table" and "Table1".
                        adapter.Fill(data);
                    }
                }
                finally
                {
                    if (shouldClose)
                        connection.Close();
                }
            }

            return data;
        }

        public XtraReport BuildReport(PrintDesign design, DataSet data, PrintParameters parameters = null)
        {
            if (design == null)
                throw new ArgumentNullException(nameof(design));

            // An empty DataSet is rejected here because the data member below reads Tables[0].
            if (data == null || data.Tables.Count == 0)
                throw new ArgumentException("Rapor için veri bulunamadı", nameof(data));

            var report = LayoutSerializer.FromBase64(design.LayoutBase64);
            report.DataSource = data;
            // Only the first table is bound, so with "Table" and "Table1" the report reads
            // "Table".
            report.DataMember = data.Tables[0].TableName;

            ApplyParameters(report, parameters);
            return report;
        }

        private void ApplyParameters(XtraReport report, PrintParameters parameters)
        {
            if (report == null)
                return;

            // Set before the null check, so even a call without parameters shows no parameter
            // prompt.
            report.RequestParameters = false;

            if (parameters == null)
                return;

            SetParameterValue(report, "date1", parameters.Date1);
            SetParameterValue(report, "date2", parameters.Date2);
            SetParameterValue(report, "ID", parameters.Id);
            SetParameterValue(report, "Code", parameters.Code);
            SetParameterValue(report, "param1", parameters.Param1);
            SetParameterValue(report, "param2", parameters.Param2);
            SetParameterValue(report, "param3", parameters.Param3);
            SetParameterValue(report, "param4", parameters.Param4);
            SetParameterValue(report, "param5", parameters.Param5);
            SetParameterValue(report, "DepoNo", parameters.DepoNo);
        }

        /// <summary>
        /// A name the layout does not define is skipped without error; a null value is stored as
        /// DBNull.Value.
        /// </summary>
        private void SetParameterValue(XtraReport report, string name, object value)
        {
            var parameter = report.Parameters[name];
            if (parameter == null)
                return;

            parameter.Value = value ?? DBNull.Value;
            parameter.Visible = false;
        }
    }
}
