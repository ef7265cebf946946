// SQL Server stand-in: TDS token writing and reading, and the T-SQL that the repositories send
// turned into SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
    /// <summary>
    /// Answers client queries the way SQL Server does, on top of SQLite. TSql rewrites the incoming
    /// T-SQL into SQLite by regex. TdsReader decodes RPC parameters into values SQLite can bind.
    /// TdsWriter builds the reply tokens: done, error, column metadata and rows. Column.For picks
    /// each result column's wire type from its declared type, or from that column's values when
    /// none is declared. Row encodes values by those same kinds, so the metadata and the rows must
    /// share one column list.
    /// </summary>
    public enum Kind { Int, BigInt, Bit, Float, DateTime, Time, NVarChar }

    public class Column
    {
        public string Name;
        public Kind Kind;

        public static Column For(string name, string declared, List<object[]> rows, int i)
        {
            var values = rows.Select(r => r[i]).Where(v => v != null && v != DBNull.Value).ToList();
            Kind kind;
            switch (Regex.Replace(declared ?? "", @"\(.*", "").Trim())
            {
                case "INT": case "SMALLINT": case "TINYINT": kind = Kind.Int; break;
                case "BIGINT": kind = Kind.BigInt; break;
                case "BIT": kind = Kind.Bit; break;
                // DECIMAL, NUMERIC and MONEY columns are sent here as 8-byte floats, so the client
                // reads a double. SQL Server sends them with their own decimal or money types.
                case "DECIMAL": case "NUMERIC": case "MONEY": case "FLOAT": case "DOUBLE": kind = Kind.Float; break;
                // A DATE column is sent as a datetime with the time at midnight. SQL Server sends
                // it with its own date type.
                case "DATETIME": case "DATETIME2": case "DATE": case "SMALLDATETIME": kind = Kind.DateTime; break;
                case "TIME": kind = Kind.Time; break;
                case "": kind = values.Count == 0 ? Kind.NVarChar
                        : values.Any(v => v is double) ? Kind.Float
                        : values.All(v => v is long) ? (values.All(v => (long)v == (int)(long)v) ? Kind.Int : Kind.BigInt)
                        : values.All(v => v is string s && Regex.IsMatch(s, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d")) ? Kind.DateTime
                        : Kind.NVarChar; break;
                default: kind = Kind.NVarChar; break;
            }
            return new Column { Name = name, Kind = kind };
        }
    }

    public class TdsWriter
    {
        private readonly MemoryStream stream = new MemoryStream();

        public byte[] ToArray() => stream.ToArray();
        public TdsWriter Byte(byte b) { stream.WriteByte(b); return this; }
        public TdsWriter Bytes(byte[] b) { stream.Write(b); return this; }
        public TdsWriter UInt16(int v) => Bytes(BitConverter.GetBytes((ushort)v));
        public TdsWriter BigEndian16(int v) => Byte((byte)(v >> 8)).Byte((byte)v);
        public TdsWriter Int32(int v) => Bytes(BitConverter.GetBytes(v));
        public TdsWriter BVarChar(string s) => Byte((byte)s.Length).Bytes(Encoding.Unicode.GetBytes(s));

        public TdsWriter Done(byte token, int status, int command, long count)
        {
            return Byte(token).UInt16(status).UInt16(command).Bytes(BitConverter.GetBytes(count));
        }

        public void Error(string message)
        {
            var text = Encoding.Unicode.GetBytes(message);
            var server = "stand-in";
            Byte(0xAA).UInt16(4 + 1 + 1 + 2 + text.Length + 1 + server.Length * 2 + 1 + 4)
                .Int32(50000).Byte(1).Byte(16).UInt16(message.Length).Bytes(text).BVarChar(server).BVarChar("").Int32(1);
        }

        public void ColumnMetadata(List<Column> columns, byte[] collation)
        {
            Byte(0x81).UInt16(columns.Count);
            foreach (var column in columns)
            {
                Int32(0).UInt16(0x09);
                switch (column.Kind)
                {
                    case Kind.Int: Byte(0x26).Byte(4); break;
                    case Kind.BigInt: Byte(0x26).Byte(8); break;
                    case Kind.Bit: Byte(0x68).Byte(1); break;
                    case Kind.Float: Byte(0x6D).Byte(8); break;
                    case Kind.DateTime: Byte(0x6F).Byte(8); break;
                    case Kind.Time: Byte(0x29).Byte(7); break;
                    // Every text column is announced with a maximum of 8000 bytes, whatever length
                    // the column declares. SQL Server sends the declared length.
                    default: Byte(0xE7).UInt16(8000).Bytes(collation); break;
                }
                BVarChar(column.Name.Length > 128 ? "" : column.Name);
            }
        }

        public void Row(List<Column> columns, object[] row)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Count; i++)
            {
                var value = row[i];
                if (value == null || value == DBNull.Value)
                {
                    if (columns[i].Kind == Kind.NVarChar) UInt16(0xFFFF); else Byte(0);
                    continue;
                }
                switch (columns[i].Kind)
                {
                    case Kind.Int: Byte(4).Int32(Convert.ToInt32(value, CultureInfo.InvariantCulture)); break;
                    case Kind.BigInt: Byte(8).Bytes(BitConverter.GetBytes(Convert.ToInt64(value, CultureInfo.InvariantCulture))); break;
                    case Kind.Bit: Byte(1).Byte((byte)(Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0 ? 1 : 0)); break;
                    case Kind.Float: Byte(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture))); break;
                    case Kind.DateTime:
                        var date = TSql.ParseDate(Convert.ToString(value, CultureInfo.InvariantCulture));
                        Byte(8).Int32((date.Date - new DateTime(1900, 1, 1)).Days).Int32((int)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3));
                        break;
                    case Kind.Time:
                        var ticks = TimeSpan.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture).Ticks;
                        Byte(5).Bytes(BitConverter.GetBytes(ticks).Take(5).ToArray());
                        break;
                    default:
                        var text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                        UInt16(text.Length).Bytes(text);
                        break;
                }
            }
        }
    }

    public class TdsReader
    {
        private readonly byte[] data;
        private int position;

        public TdsReader(byte[] data, int position) { this.data = data; this.position = position; }

        public bool End => position >= data.Length;
        public byte Byte() => data[position++];
        public int UInt16() { position += 2; return BitConverter.ToUInt16(data, position - 2); }
        public int Int32() { position += 4; return BitConverter.ToInt32(data, position - 4); }
        private byte[] Take(int n) { position += n; return data.Skip(position - n).Take(n).ToArray(); }

        /// <summary>One RPC parameter: its name and its value as SQLite binds it.</summary>
        public (string, object) Parameter()
        {
            var name = Encoding.Unicode.GetString(Take(Byte() * 2));
            Byte();
            switch (Byte())
            {
                case 0xE7:
                    int max = UInt16();
                    Take(5);
                    if (max != 0xFFFF)
                    {
                        int length = UInt16();
                        return (name, length == 0xFFFF ? null : Encoding.Unicode.GetString(Take(length)));
                    }
                    if (BitConverter.ToUInt64(Take(8), 0) == ulong.MaxValue) return (name, null);
                    var chunks = new MemoryStream();
                    for (int chunk; (chunk = Int32()) != 0;) chunks.Write(Take(chunk));
                    return (name, Encoding.Unicode.GetString(chunks.ToArray()));
                case 0x63:
                    Int32();
                    Take(5);
                    int textLength = Int32();
                    return (name, textLength == -1 ? null : Encoding.Unicode.GetString(Take(textLength)));
                case 0x26:
                    Byte();
                    var integer = Take(Byte());
                    return (name, integer.Length switch { 0 => null, 1 => integer[0], 2 => BitConverter.ToInt16(integer, 0), 4 => BitConverter.ToInt32(integer, 0), _ => (object)BitConverter.ToInt64(integer, 0) });
                case 0x68:
                    Byte();
                    var bit = Take(Byte());
                    return (name, bit.Length == 0 ? null : (object)(long)bit[0]);
                case 0x6D:
                    Byte();
                    var real = Take(Byte());
                    return (name, real.Length == 0 ? null : real.Length == 4 ? BitConverter.ToSingle(real, 0) : (object)BitConverter.ToDouble(real, 0));
                case 0x6F:
                    Byte();
                    var datetime = Take(Byte());
                    if (datetime.Length == 0) return (name, null);
                    var date = new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(datetime, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(datetime, 4) / 0.3));
                    return (name, date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
                case 0x29:
                    int scale = Byte();
                    var time = Take(Byte());
                    if (time.Length == 0) return (name, null);
                    long units = 0;
                    for (int i = time.Length - 1; i >= 0; i--) units = units * 256 + time[i];
                    return (name, TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale)).ToString("c", CultureInfo.InvariantCulture));
                case 0x6A: case 0x6C:
                    Byte();
                    Byte();
                    int decimalScale = Byte();
                    var number = Take(Byte());
                    if (number.Length == 0) return (name, null);
                    var magnitude = new System.Numerics.BigInteger(number.Skip(1).Concat(new byte[] { 0 }).ToArray());
                    return (name, (number[0] == 1 ? 1 : -1) * (double)magnitude / Math.Pow(10, decimalScale));
                default:
                    throw new NotSupportedException("parameter type 0x" + data[position - 1].ToString("X2"));
            }
        }
    }

    public static class TSql
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        public static DateTime ParseDate(string text)
        {
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) return date;
            return DateTime.Parse(Regex.Replace(text, @"\s*[AP]M$", ""), CultureInfo.InvariantCulture);
        }

        /// <summary>Turns the T-SQL that the repositories and the schema use into SQLite.</summary>
        public static string Translate(string sql, bool schema)
        {
            sql = Regex.Replace(sql, @"(?:(?:\[\w+\]|\b\w+)\.)?(?:\[dbo\]|\bdbo)\.", "", Options);
            if (schema)
            {
                sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+PRIMARY\s+KEY)?", "INTEGER PRIMARY KEY AUTOINCREMENT", Options);
                // A text longer than its column is refused, as SQL Server refuses to truncate it.
                return Regex.Replace(sql, @"(\[\w+\])\s+NVARCHAR\s*\(\s*(\d+)\s*\)", "$1 NVARCHAR($2) COLLATE NOCASE CHECK (length($1) <= $2)", Options);
            }
            sql = Regex.Replace(sql, @"STUFF\(\s*\(\s*SELECT\s+','\s*\+\s*([\w\.\[\]]+)(.*?)FOR\s+XML\s+PATH\s*\(\s*''\s*\)\s*\)\s*,\s*1\s*,\s*1\s*,\s*''\s*\)", "(SELECT group_concat($1, ',')$2)", Options);
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", Options);
            sql = Regex.Replace(sql, @"\bAVG\s*\(([^()]*)\)", "(SUM($1) / COUNT($1))", Options);
            sql = Regex.Replace(sql, @"CONVERT\s*\(\s*VARCHAR\s*\(\s*10\s*\)\s*,\s*([^,()]+?)\s*,\s*103\s*\)", "strftime('%d/%m/%Y', $1)", Options);
            sql = Regex.Replace(sql, @"DATEDIFF\s*\(\s*day\s*,\s*([^,()]+?)\s*,\s*([^,()]+?)\s*\)", "CAST(julianday(date($2)) - julianday(date($1)) AS INTEGER)", Options);
            sql = Regex.Replace(sql, @"\bAS\s+decimal\s*(\(\s*\d+\s*(,\s*\d+\s*)?\))?\s*\)", "AS REAL)", Options);
            sql = Regex.Replace(sql, @"\b(MONTH|YEAR)\s*\(([^()]*)\)\s*=\s*(@\w+)", "$1($2) = CAST($3 AS INTEGER)", Options);
            sql = Regex.Replace(sql, @"@(\w+)", m => "@" + m.Groups[1].Value.ToLowerInvariant());
            for (Match top; (top = Regex.Match(sql, @"\bTOP\s*\(\s*(\d+)\s*\)", Options)).Success;)
            {
                int end = top.Index + top.Length, depth = 0;
                for (bool quoted = false; end < sql.Length; end++)
                {
                    char c = sql[end];
                    if (c == '\'') quoted = !quoted;
                    if (quoted) continue;
                    if (c == '(') depth++;
                    else if (c == ')' && depth-- == 0) break;
                    else if (c == ';' && depth == 0) break;
                }
                sql = sql.Substring(0, top.Index) + sql.Substring(top.Index + top.Length, end - top.Index - top.Length) + " LIMIT " + top.Groups[1].Value + sql.Substring(end);
            }
            return sql;
        }
    }
}
