// Stand-in for the ERP's SQL Server, which can't be had here. It speaks the part of TDS 7.4 that
// System.Data.SqlClient uses (PRELOGIN without encryption, LOGIN7 for any user, SQL batches and
// sp_executesql RPCs with typed parameters) and runs every statement on a SQLite file, so every
// result comes from SQLite. Design SQL run through it must be SQL that SQLite understands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class TdsServer : IDisposable
    {
        private const int PacketSize = 4096;
        private const byte TokenDone = 0xFD, TokenDoneProc = 0xFE, TokenDoneInProc = 0xFF;
        private const ushort DoneMore = 0x0001, DoneError = 0x0002, DoneCount = 0x0010, DoneAttention = 0x0020;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpListener listener;
        private volatile bool running;

        public TdsServer(string databasePath, int port)
        {
            DatabasePath = Path.GetFullPath(databasePath);
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public string DatabasePath { get; }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            // Opening once creates a missing file and shows a bad path at start.
            OpenDatabase().Dispose();
            listener.Start();
            running = true;
            new Thread(AcceptLoop) { IsBackground = true, Name = "TDS accept" }.Start();
        }

        public void Dispose()
        {
            running = false;
            listener.Stop();
        }

        private SqliteConnection OpenDatabase()
        {
            var connection = new SqliteConnection("Data Source=" + DatabasePath + ";Version=3;Default Timeout=30");
            connection.Open();
            return connection;
        }

        private void AcceptLoop()
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "TDS session" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            SqliteConnection database = null;
            try
            {
                using (client)
                using (var stream = client.GetStream())
                {
                    byte type;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type)) != null)
                    {
                        switch (type)
                        {
                            case 0x12: // PRELOGIN
                                Send(stream, PreLoginResponse());
                                break;
                            case 0x10: // LOGIN7
                                // Any login is accepted, and every database name the client asks
                                // for opens the same SQLite file, unlike SQL Server, which checks
                                // both.
                                database = database ?? OpenDatabase();
                                Send(stream, LoginResponse(message));
                                break;
                            case 0x01: // SQL batch
                                Send(stream, Execute(database, BatchText(message), new Dictionary<string, object>(), false));
                                break;
                            case 0x03: // RPC
                                Send(stream, ExecuteRpc(database, message));
                                break;
                            case 0x06: // attention
                                // Messages are handled one at a time, so an attention finds
                                // nothing running and is only acknowledged, whereas SQL Server
                                // cancels the running batch.
                                Send(stream, Done(TokenDone, DoneAttention, 0, 0));
                                break;
                            default:
                                // Other message types, transaction manager requests among them,
                                // get an error here; SQL Server handles them.
                                Send(stream, Error("Desteklenmeyen TDS paketi: 0x" + type.ToString("X2"), TokenDone));
                                break;
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (SocketException)
            {
            }
            finally
            {
                database?.Dispose();
            }
        }

        // ---------------------------------------------------------------- packets

        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            type = 0;
            var message = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                if (!ReadExactly(stream, header, 8))
                    return null;
                type = header[0];
                var length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                if (!ReadExactly(stream, body, body.Length))
                    return null;
                message.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            var offset = 0;
            while (offset < count)
            {
                var read = stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                    return false;
                offset += read;
            }
            return true;
        }

        private static void Send(Stream stream, byte[] payload)
        {
            byte packetId = 1;
            var offset = 0;
            do
            {
                var size = Math.Min(PacketSize - 8, payload.Length - offset);
                var last = offset + size == payload.Length;
                var packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[6] = packetId++;
                Buffer.BlockCopy(payload, offset, packet, 8, size);
                stream.Write(packet, 0, packet.Length);
                offset += size;
            }
            while (offset < payload.Length);
            stream.Flush();
        }

        // ---------------------------------------------------------------- login

        private static byte[] PreLoginResponse()
        {
            // Options: VERSION, ENCRYPTION (not supported), INSTOPT (ok), MARS (off); then data.
            byte[] data = { 0x0D, 0x00, 0x0F, 0xA0, 0x00, 0x00, 0x02, 0x00, 0x00 };
            var response = new MemoryStream();
            byte headerLength = 4 * 5 + 1;
            byte[][] options = { new byte[] { 0x00, 0, 6 }, new byte[] { 0x01, 6, 1 }, new byte[] { 0x02, 7, 1 }, new byte[] { 0x04, 8, 1 } };
            foreach (var option in options)
                response.Write(new byte[] { option[0], 0, (byte)(headerLength + option[1]), 0, option[2] }, 0, 5);
            response.WriteByte(0xFF);
            response.Write(data, 0, data.Length);
            return response.ToArray();
        }

        private static byte[] LoginResponse(byte[] login)
        {
            var databaseName = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            WriteEnvChange(writer, 1, BVarChar(databaseName), BVarChar("master"));
            WriteEnvChange(writer, 7, BVarByte(Collation), BVarByte(new byte[0]));
            var ack = new MemoryStream();
            ack.WriteByte(0x01);
            ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }, 0, 4);
            var name = BVarChar("SqlServerStandIn");
            ack.Write(name, 0, name.Length);
            ack.Write(new byte[] { 13, 0, 0x0F, 0xA0 }, 0, 4);
            writer.Write((byte)0xAD);
            writer.Write((ushort)ack.Length);
            writer.Write(ack.ToArray());
            // The packet size is always reported as 4096, whatever the login asked for, where SQL
            // Server grants the size the client requests within its limits.
            WriteEnvChange(writer, 4, BVarChar(PacketSize.ToString(CultureInfo.InvariantCulture)), BVarChar(PacketSize.ToString(CultureInfo.InvariantCulture)));
            writer.Write(Done(TokenDone, 0, 0, 0));
            return output.ToArray();
        }

        private static void WriteEnvChange(BinaryWriter writer, byte type, byte[] newValue, byte[] oldValue)
        {
            writer.Write((byte)0xE3);
            writer.Write((ushort)(1 + newValue.Length + oldValue.Length));
            writer.Write(type);
            writer.Write(newValue);
            writer.Write(oldValue);
        }

        private static byte[] BVarChar(string value)
        {
            var bytes = Encoding.Unicode.GetBytes(value);
            var result = new byte[bytes.Length + 1];
            result[0] = (byte)value.Length;
            Buffer.BlockCopy(bytes, 0, result, 1, bytes.Length);
            return result;
        }

        private static byte[] BVarByte(byte[] value)
        {
            var result = new byte[value.Length + 1];
            result[0] = (byte)value.Length;
            Buffer.BlockCopy(value, 0, result, 1, value.Length);
            return result;
        }

        // ---------------------------------------------------------------- requests

        private static int SkipHeaders(byte[] message)
        {
            // ALL_HEADERS starts with its own total length.
            return BitConverter.ToInt32(message, 0);
        }

        private static string BatchText(byte[] message)
        {
            var start = SkipHeaders(message);
            return Encoding.Unicode.GetString(message, start, message.Length - start);
        }

        private byte[] ExecuteRpc(SqliteConnection database, byte[] message)
        {
            var position = SkipHeaders(message);
            var nameLength = BitConverter.ToUInt16(message, position);
            position += 2;
            string procedure;
            if (nameLength == 0xFFFF)
            {
                procedure = BitConverter.ToUInt16(message, position) == 10 ? "sp_executesql" : "#" + BitConverter.ToUInt16(message, position);
                position += 2;
            }
            else
            {
                procedure = Encoding.Unicode.GetString(message, position, nameLength * 2);
                position += nameLength * 2;
            }
            position += 2; // option flags
            // Only sp_executesql, by name or by its procedure number 10, is run. Any other
            // procedure gets an error, unlike SQL Server, which runs it.
            if (!string.Equals(procedure, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                return Error("Desteklenmeyen RPC: " + procedure, TokenDoneProc);

            var values = new List<KeyValuePair<string, object>>();
            try
            {
                while (position < message.Length)
                {
                    var parameterName = Encoding.Unicode.GetString(message, position + 1, message[position] * 2);
                    position += 1 + message[position] * 2 + 1; // name, status flags
                    values.Add(new KeyValuePair<string, object>(parameterName, ReadValue(message, ref position)));
                }
            }
            catch (NotSupportedException ex)
            {
                return Error(ex.Message, TokenDoneProc);
            }
            // The first two are the statement and its parameter declarations.
            var parameters = new Dictionary<string, object>();
            for (var i = 2; i < values.Count; i++)
                parameters[values[i].Key] = values[i].Value;
            return Execute(database, Convert.ToString(values[0].Value), parameters, true);
        }

        private static object ReadValue(byte[] data, ref int position)
        {
            var type = data[position++];
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                case 0x6F: // DATETIMN
                case 0x24: // GUIDN
                    {
                        position++; // max length
                        var length = data[position++];
                        var start = position;
                        position += length;
                        if (length == 0)
                            return DBNull.Value;
                        if (type == 0x68)
                            return data[start] != 0;
                        if (type == 0x24)
                            return new Guid(Slice(data, start, 16));
                        if (type == 0x6D)
                            return length == 4 ? BitConverter.ToSingle(data, start) : BitConverter.ToDouble(data, start);
                        if (type == 0x6F)
                            return length == 4
                                ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(data, start)).AddMinutes(BitConverter.ToUInt16(data, start + 2))
                                : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(data, start)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(data, start + 4) * 10 / 3.0));
                        return length == 1 ? data[start] : length == 2 ? BitConverter.ToInt16(data, start) : length == 4 ? BitConverter.ToInt32(data, start) : BitConverter.ToInt64(data, start);
                    }
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                    {
                        var scale = data[position + 2];
                        position += 3; // max length, precision, scale
                        var length = data[position++];
                        var start = position;
                        position += length;
                        if (length == 0)
                            return DBNull.Value;
                        var magnitude = new byte[16];
                        Buffer.BlockCopy(data, start + 1, magnitude, 0, Math.Min(16, length - 1));
                        return new decimal(BitConverter.ToInt32(magnitude, 0), BitConverter.ToInt32(magnitude, 4), BitConverter.ToInt32(magnitude, 8), data[start] == 0, scale);
                    }
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                case 0xA5: // BIGVARBINARY
                    {
                        var maxLength = BitConverter.ToUInt16(data, position);
                        position += type == 0xA5 ? 2 : 7; // max length, collation
                        byte[] bytes;
                        if (maxLength == 0xFFFF)
                        {
                            bytes = ReadPlp(data, ref position);
                        }
                        else
                        {
                            var length = BitConverter.ToUInt16(data, position);
                            position += 2;
                            bytes = length == 0xFFFF ? null : Slice(data, position, length);
                            position += bytes == null ? 0 : length;
                        }
                        if (bytes == null)
                            return DBNull.Value;
                        return type == 0xA5 ? (object)bytes : Encoding.Unicode.GetString(bytes);
                    }
                case 0x63: // NTEXT
                    {
                        position += 4 + 5; // max length, collation
                        var length = BitConverter.ToInt32(data, position);
                        position += 4;
                        if (length < 0)
                            return DBNull.Value;
                        position += length;
                        return Encoding.Unicode.GetString(data, position - length, length);
                    }
                default:
                    // Parameter types outside this list end the request with an error, whereas SQL
                    // Server accepts every TDS type.
                    throw new NotSupportedException("Desteklenmeyen parametre tipi: 0x" + type.ToString("X2"));
            }
        }

        private static byte[] ReadPlp(byte[] data, ref int position)
        {
            var total = BitConverter.ToUInt64(data, position);
            position += 8;
            if (total == ulong.MaxValue)
                return null;
            var bytes = new MemoryStream();
            while (true)
            {
                var chunk = BitConverter.ToInt32(data, position);
                position += 4;
                if (chunk == 0)
                    return bytes.ToArray();
                bytes.Write(data, position, chunk);
                position += chunk;
            }
        }

        private static byte[] Slice(byte[] data, int start, int length)
        {
            var result = new byte[length];
            Buffer.BlockCopy(data, start, result, 0, length);
            return result;
        }

        // ---------------------------------------------------------------- execution

        private static byte[] Execute(SqliteConnection database, string sql, Dictionary<string, object> parameters, bool rpc)
        {
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            try
            {
                using (var command = database.CreateCommand())
                {
                    command.CommandText = sql;
                    foreach (var parameter in parameters)
                    {
                        // SQLite binds @name itself; only the names the statement uses are bound.
                        if (sql.IndexOf(parameter.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                            command.Parameters.AddWithValue(parameter.Key, ToSqlite(parameter.Value));
                    }
                    using (var reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount > 0)
                                WriteResultSet(writer, reader, rpc);
                        }
                        while (reader.NextResult());
                        var affected = reader.RecordsAffected;
                        if (rpc)
                        {
                            writer.Write((byte)0x79); // RETURNSTATUS
                            writer.Write(0);
                            writer.Write(Done(TokenDoneProc, affected >= 0 ? DoneCount : (ushort)0, 0xE0, Math.Max(0, affected)));
                        }
                        else
                        {
                            writer.Write(Done(TokenDone, affected >= 0 ? DoneCount : (ushort)0, 0, Math.Max(0, affected)));
                        }
                    }
                }
                return output.ToArray();
            }
            catch (Exception ex)
            {
                return Error(ex.Message, rpc ? TokenDoneProc : TokenDone);
            }
        }

        private static object ToSqlite(object value)
        {
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is bool)
                return (bool)value ? 1L : 0L;
            if (value is decimal || value is float)
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (value is byte || value is short || value is int)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (value is Guid)
                return value.ToString();
            return value;
        }

        private enum ColumnKind
        {
            None,
            Integer,
            Real,
            Text,
            Blob
        }

        private static void WriteResultSet(BinaryWriter writer, SqliteDataReader reader, bool rpc)
        {
            var count = reader.FieldCount;
            var rows = new List<object[]>();
            var kinds = new ColumnKind[count];
            while (reader.Read())
            {
                var row = new object[count];
                for (var i = 0; i < count; i++)
                {
                    var value = reader.GetValue(i);
                    // A column declared REAL comes as float; SQLite holds the full double.
                    row[i] = Normalize(value is float ? reader.GetDouble(i) : value);
                    kinds[i] = Merge(kinds[i], row[i]);
                }
                rows.Add(row);
            }

            // Column types come from the values read, not from the declared types. A reader sees
            // bigint, float, nvarchar(max) or varbinary(max), and a column with only nulls is sent
            // as nvarchar(max).
            writer.Write((byte)0x81); // COLMETADATA
            writer.Write((ushort)count);
            for (var i = 0; i < count; i++)
            {
                writer.Write(0); // user type
                writer.Write((ushort)0x0001); // nullable
                switch (kinds[i])
                {
                    case ColumnKind.Integer:
                        writer.Write(new byte[] { 0x26, 8 });
                        break;
                    case ColumnKind.Real:
                        writer.Write(new byte[] { 0x6D, 8 });
                        break;
                    case ColumnKind.Blob:
                        writer.Write((byte)0xA5);
                        writer.Write((ushort)0xFFFF);
                        break;
                    default:
                        writer.Write((byte)0xE7);
                        writer.Write((ushort)0xFFFF);
                        writer.Write(Collation);
                        break;
                }
                writer.Write(BVarChar(reader.GetName(i)));
            }

            foreach (var row in rows)
            {
                writer.Write((byte)0xD1); // ROW
                for (var i = 0; i < count; i++)
                {
                    var value = row[i];
                    switch (kinds[i])
                    {
                        case ColumnKind.Integer:
                            writer.Write((byte)(value == null ? 0 : 8));
                            if (value != null)
                                writer.Write((long)value);
                            break;
                        case ColumnKind.Real:
                            writer.Write((byte)(value == null ? 0 : 8));
                            if (value != null)
                                writer.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                            break;
                        default:
                            var bytes = value == null ? null
                                : kinds[i] == ColumnKind.Blob ? (byte[])value
                                : Encoding.Unicode.GetBytes(value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture));
                            if (bytes == null)
                            {
                                writer.Write(ulong.MaxValue);
                                break;
                            }
                            writer.Write((ulong)bytes.Length);
                            if (bytes.Length > 0)
                            {
                                writer.Write(bytes.Length);
                                writer.Write(bytes);
                            }
                            writer.Write(0);
                            break;
                    }
                }
            }
            writer.Write(Done(rpc ? TokenDoneInProc : TokenDone, (ushort)(DoneMore | DoneCount), 0xC1, rows.Count));
        }

        /// <summary>
        /// The provider may turn a value into a .NET type from the column's declared type; this
        /// takes it back to SQLite's storage classes: long, double, string, byte[] or null.
        /// </summary>
        private static object Normalize(object value)
        {
            if (value == null || value is DBNull)
                return null;
            if (value is string || value is byte[] || value is long || value is double)
                return value;
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is bool)
                return (bool)value ? 1L : 0L;
            if (value is int || value is short || value is byte || value is sbyte || value is ushort || value is uint)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (value is decimal)
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static ColumnKind Merge(ColumnKind kind, object value)
        {
            var valueKind = value == null ? ColumnKind.None
                : value is long ? ColumnKind.Integer
                : value is double ? ColumnKind.Real
                : value is byte[] ? ColumnKind.Blob
                : ColumnKind.Text;
            if (kind == ColumnKind.None || kind == valueKind)
                return valueKind == ColumnKind.None ? kind : valueKind;
            if (valueKind == ColumnKind.None)
                return kind;
            // Integers and reals mixed in one column become reals; anything else becomes text.
            if ((kind == ColumnKind.Integer || kind == ColumnKind.Real) && (valueKind == ColumnKind.Integer || valueKind == ColumnKind.Real))
                return ColumnKind.Real;
            return ColumnKind.Text;
        }

        private static byte[] Done(byte token, ushort status, ushort command, long rowCount)
        {
            var done = new byte[13];
            done[0] = token;
            BitConverter.GetBytes(status).CopyTo(done, 1);
            BitConverter.GetBytes(command).CopyTo(done, 3);
            BitConverter.GetBytes(rowCount).CopyTo(done, 5);
            return done;
        }

        private static byte[] Error(string text, byte doneToken)
        {
            var body = new MemoryStream();
            var writer = new BinaryWriter(body);
            writer.Write(50000); // number
            writer.Write((byte)1); // state
            writer.Write((byte)16); // class
            writer.Write((ushort)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
            writer.Write(BVarChar("SqlServerStandIn"));
            writer.Write((byte)0); // procedure name
            writer.Write(1); // line
            var output = new MemoryStream();
            output.WriteByte(0xAA);
            output.Write(BitConverter.GetBytes((ushort)body.Length), 0, 2);
            body.WriteTo(output);
            var done = Done(doneToken, DoneError, 0, 0);
            output.Write(done, 0, done.Length);
            return output.ToArray();
        }
    }
}
