// SQL Server stand-in: a small server on 127.0.0.1:1433 that speaks enough TDS 7.4 for the real
// System.Data.SqlClient (Encrypt=False) and runs the T-SQL it receives on one SQLite database,
// turned into SQLite by TSql.Translate. Every database name reaches that one database. A client's
// transaction (begin, commit, rollback) holds that database until it ends.
// Usage: SqlServer <schema.sql>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public static class Program
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private const int PacketSize = 4096;
        private static SqliteConnection database;

        public static void Main(string[] args)
        {
            // The data lives only in memory and is rebuilt from the schema file on each start, so
            // nothing survives a restart, unlike SQL Server, which keeps its databases on disk.
            database = new SqliteConnection("Data Source=:memory:");
            database.Open();
            database.CreateFunction("MONTH", (string d) => d == null ? (int?)null : TSql.ParseDate(d).Month);
            database.CreateFunction("YEAR", (string d) => d == null ? (int?)null : TSql.ParseDate(d).Year);
            using (var command = database.CreateCommand())
            {
                command.CommandText = TSql.Translate(File.ReadAllText(args[0]), true);
                command.ExecuteNonQuery();
            }
            var listener = new TcpListener(IPAddress.Loopback, 1433);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client));
            }
        }

        private static void Serve(TcpClient client)
        {
            client.NoDelay = true;
            bool transaction = false;
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        var (type, message) = ReadMessage(stream);
                        if (message == null) return;
                        var response = new TdsWriter();
                        try
                        {
                            switch (type)
                            {
                                case 0x12: PreLogin(response); break;
                                // The login message is ignored, so any user name and password are
                                // accepted, unlike SQL Server, which checks the credentials and
                                // refuses a failed login.
                                case 0x10: Login(response); break;
                                case 0x01: Batch(response, message); break;
                                case 0x03: Rpc(response, message); break;
                                case 0x06: response.Done(0xFD, 0x20, 0, 0); break;
                                case 0x0E: transaction = Transaction(response, message, transaction); break;
                                default: response.Done(0xFD, 0, 0, 0); break;
                            }
                        }
                        catch (Exception e)
                        {
                            response = new TdsWriter();
                            response.Error(e.Message);
                            response.Done(0xFD, 0x02, 0, 0);
                        }
                        WriteMessage(stream, response.ToArray());
                    }
                }
                catch (IOException) { }
                finally
                {
                    if (transaction) End(false);
                }
            }
        }

        /// <summary>
        /// A transaction manager request: begin (5), commit (7) or rollback (8). A client's open
        /// transaction holds the database until it ends, so other clients wait, as under a lock.
        /// </summary>
        private static bool Transaction(TdsWriter w, byte[] message, bool open)
        {
            int request = BitConverter.ToUInt16(message, BitConverter.ToInt32(message, 0));
            var descriptor = BitConverter.GetBytes(1L);
            if (request == 5 && !open)
            {
                Monitor.Enter(database);
                Execute(new TdsWriter(), "BEGIN", new Dictionary<string, object>(), 0xFD);
                w.Byte(0xE3).UInt16(11).Byte(8).Byte(8).Bytes(descriptor).Byte(0);
            }
            else if ((request == 7 || request == 8) && open)
            {
                End(request == 7);
                w.Byte(0xE3).UInt16(11).Byte((byte)(request == 7 ? 9 : 10)).Byte(0).Byte(8).Bytes(descriptor);
            }
            else throw new NotSupportedException("transaction request " + request);
            w.Done(0xFD, 0, 0, 0);
            return request == 5;
        }

        private static void End(bool commit)
        {
            try { Execute(new TdsWriter(), commit ? "COMMIT" : "ROLLBACK", new Dictionary<string, object>(), 0xFD); }
            finally { Monitor.Exit(database); }
        }

        private static (byte, byte[]) ReadMessage(Stream stream)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                if (!ReadExactly(stream, header)) return (0, null);
                var body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(stream, body)) return (0, null);
                message.Write(body);
                if ((header[1] & 0x01) != 0) return (header[0], message.ToArray());
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0) return false;
            }
            return true;
        }

        private static void WriteMessage(Stream stream, byte[] data)
        {
            byte packetId = 1;
            for (int offset = 0; offset < data.Length || offset == 0; offset += PacketSize - 8)
            {
                int length = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + length >= data.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
                stream.Write(data, offset, length);
                if (last) break;
            }
            stream.Flush();
        }

        private static void PreLogin(TdsWriter w)
        {
            // VERSION, ENCRYPTION (2 = not supported), INSTOPT, THREADID, MARS, then the terminator.
            byte[][] options = { new byte[] { 16, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Byte((byte)i).BigEndian16(offset).BigEndian16(options[i].Length);
                offset += options[i].Length;
            }
            w.Byte(0xFF);
            foreach (var option in options) w.Bytes(option);
        }

        private static void Login(TdsWriter w)
        {
            w.Byte(0xE3).UInt16(8).Byte(7).Byte(5).Bytes(Collation).Byte(0);
            var name = Encoding.Unicode.GetBytes("SQL Server stand-in");
            w.Byte(0xAD).UInt16(1 + 4 + 1 + name.Length + 4).Byte(1).Bytes(new byte[] { 0x74, 0, 0, 4 })
                .Byte((byte)(name.Length / 2)).Bytes(name).Bytes(new byte[] { 16, 0, 0, 0 });
            w.Done(0xFD, 0, 0, 0);
        }

        private static void Batch(TdsWriter w, byte[] message)
        {
            int headers = BitConverter.ToInt32(message, 0);
            var sql = Encoding.Unicode.GetString(message, headers, message.Length - headers);
            Execute(w, sql, new Dictionary<string, object>(), 0xFD);
            w.Done(0xFD, 0, 0, 0);
        }

        private static void Rpc(TdsWriter w, byte[] message)
        {
            var r = new TdsReader(message, BitConverter.ToInt32(message, 0));
            // Only sp_executesql, called by its procedure id, is answered. SQL Server also runs
            // other system and user procedures called by RPC, which here end in an error message.
            if (r.UInt16() != 0xFFFF || r.UInt16() != 10) throw new NotSupportedException("only sp_executesql is served");
            r.UInt16();
            var values = new List<(string, object)>();
            while (!r.End) values.Add(r.Parameter());
            var parameters = new Dictionary<string, object>();
            // The parameter-definition text, the second value, is ignored and each value goes to
            // SQLite as the client sent it, whereas SQL Server converts each parameter to the type
            // that text declares.
            for (int i = 2; i < values.Count; i++) parameters[values[i].Item1.TrimStart('@').ToLowerInvariant()] = values[i].Item2;
            Execute(w, (string)values[0].Item2, parameters, 0xFF);
            w.Byte(0x79).Int32(0);
            w.Done(0xFE, 0, 0, 0);
        }

        private static void Execute(TdsWriter w, string sql, Dictionary<string, object> parameters, byte done)
        {
            lock (database)
            {
                using (var command = database.CreateCommand())
                {
                    command.CommandText = TSql.Translate(sql, false);
                    foreach (var parameter in parameters) command.Parameters.AddWithValue("@" + parameter.Key, parameter.Value ?? DBNull.Value);
                    using (var reader = command.ExecuteReader())
                    {
                        bool anyResult = false;
                        do
                        {
                            if (reader.FieldCount == 0) continue;
                            anyResult = true;
                            var rows = new List<object[]>();
                            var declared = new string[reader.FieldCount];
                            while (reader.Read())
                            {
                                var row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                rows.Add(row);
                                for (int i = 0; i < declared.Length; i++) declared[i] ??= Declared(reader, i);
                            }
                            var columns = new List<Column>();
                            for (int i = 0; i < reader.FieldCount; i++) columns.Add(Column.For(reader.GetName(i), declared[i], rows, i));
                            w.ColumnMetadata(columns, Collation);
                            foreach (var row in rows) w.Row(columns, row);
                            w.Done(done, 0x11, 0xC1, rows.Count);
                        } while (reader.NextResult());
                        if (!anyResult || reader.RecordsAffected > 0) w.Done(done, 0x11, 0xC3, Math.Max(reader.RecordsAffected, 0));
                    }
                }
            }
        }

        private static string Declared(SqliteDataReader reader, int i)
        {
            var name = reader.GetDataTypeName(i).ToUpperInvariant();
            return name == "INTEGER" || name == "REAL" || name == "TEXT" || name == "BLOB" ? null : name;
        }
    }
}
