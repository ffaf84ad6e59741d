/*
 * Carries the values a report query can use and copies them onto a SqlCommand as ten named
 * parameters.
 */
using System;
using System.Data.SqlClient;

namespace EllaTro.Core.Classes
{
    public class PrintParameters
    {
        public DateTime? Date1 { get; set; }
        public DateTime? Date2 { get; set; }
        public object Id { get; set; }
        public object Code { get; set; }
        public object Param1 { get; set; }
        public object Param2 { get; set; }
        public object Param3 { get; set; }
        public object Param4 { get; set; }
        public object Param5 { get; set; }
        public object DepoNo { get; set; }

        public void AddToCommand(SqlCommand command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            command.Parameters.AddWithValue("@date1", (object)Date1 ?? DBNull.Value);
            command.Parameters.AddWithValue("@date2", (object)Date2 ?? DBNull.Value);
            command.Parameters.AddWithValue("@ID", Id ?? DBNull.Value);
            command.Parameters.AddWithValue("@Code", Code ?? DBNull.Value);
            command.Parameters.AddWithValue("@param1", Param1 ?? DBNull.Value);
            command.Parameters.AddWithValue("@param2", Param2 ?? DBNull.Value);
            command.Parameters.AddWithValue("@param3", Param3 ?? DBNull.Value);
            command.Parameters.AddWithValue("@param4", Param4 ?? DBNull.Value);
            command.Parameters.AddWithValue("@param5", Param5 ?? DBNull.Value);
            command.Parameters.AddWithValue("@DepoNo", DepoNo ?? DBNull.Value);
        }
    }
}
