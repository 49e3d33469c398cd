// Stand-in for Microsoft SQL Server: TDS 7.4 token writing and reading of typed values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    // A value of a parameter or variable; Data is null, string, long, double, decimal, Guid, DateTime, bool or byte[].
    public class Value
    {
        public object Data;
        public Value(object data) { Data = data; }
    }

    class TdsWriter
    {
        private readonly MemoryStream ms = new MemoryStream();
        public void Byte(int b) { ms.WriteByte((byte)b); }
        public void Bytes(byte[] b) { ms.Write(b, 0, b.Length); }
        public void UShort(int v) { Bytes(BitConverter.GetBytes((ushort)v)); }
        public void UShortBE(int v) { Byte(v >> 8); Byte(v); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void BVarChar(string s) { Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public byte[] ToArray() { return ms.ToArray(); }
    }

    class TdsReader
    {
        private readonly byte[] data;
        private int pos;
        private static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        public TdsReader(byte[] data, int pos) { this.data = data; this.pos = pos; }
        public bool More { get { return pos < data.Length; } }
        public int Byte() { return data[pos++]; }
        public int UShort() { int v = BitConverter.ToUInt16(data, pos); pos += 2; return v; }
        public int Int() { int v = BitConverter.ToInt32(data, pos); pos += 4; return v; }
        public byte[] Bytes(int n) { byte[] b = new byte[n]; Buffer.BlockCopy(data, pos, b, 0, n); pos += n; return b; }
        public string Chars(int n) { string s = Encoding.Unicode.GetString(data, pos, n * 2); pos += n * 2; return s; }

        // Reads TYPE_INFO followed by the value, as an RPC parameter carries them.
        public Value TypedValue()
        {
            int type = Byte();
            switch (type)
            {
                case 0x1F: return new Value(null);
                case 0x30: return new Value((long)Byte());
                case 0x34: return new Value((long)BitConverter.ToInt16(Bytes(2), 0));
                case 0x38: return new Value((long)Int());
                case 0x7F: return new Value(BitConverter.ToInt64(Bytes(8), 0));
                case 0x32: return new Value(Byte() != 0);
                case 0x3B: return new Value((double)BitConverter.ToSingle(Bytes(4), 0));
                case 0x3E: return new Value(BitConverter.ToDouble(Bytes(8), 0));
                case 0x3D: return new Value(FixedValue(0x6F, Bytes(8)));
                case 0x3A: return new Value(FixedValue(0x6F, Bytes(4)));
                case 0x3C: return new Value(FixedValue(0x6E, Bytes(8)));
                case 0x7A: return new Value(FixedValue(0x6E, Bytes(4)));
                case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
                    {
                        Byte();
                        int len = Byte();
                        return new Value(len == 0 ? null : FixedValue(type, Bytes(len)));
                    }
                case 0x6A: case 0x6C:
                    {
                        Byte(); Byte();
                        int scale = Byte();
                        int len = Byte();
                        if (len == 0) return new Value(null);
                        bool positive = Byte() == 1;
                        byte[] digits = new byte[16];
                        Buffer.BlockCopy(Bytes(len - 1), 0, digits, 0, len - 1);
                        return new Value(new decimal(BitConverter.ToInt32(digits, 0), BitConverter.ToInt32(digits, 4), BitConverter.ToInt32(digits, 8), !positive, (byte)scale));
                    }
                case 0x28:
                    {
                        int len = Byte();
                        if (len == 0) return new Value(null);
                        byte[] b = Bytes(3);
                        return new Value(new DateTime(1, 1, 1).AddDays(b[0] | (b[1] << 8) | (b[2] << 16)));
                    }
                case 0x29: case 0x2A: case 0x2B:
                    {
                        int scale = Byte();
                        int len = Byte();
                        if (len == 0) return new Value(null);
                        byte[] b = Bytes(len);
                        int timeLength = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                        long ticks = 0;
                        for (int i = timeLength - 1; i >= 0; i--) ticks = (ticks << 8) | b[i];
                        for (int i = scale; i < 7; i++) ticks *= 10;
                        if (type == 0x29) return new Value(new DateTime(ticks));
                        int days = b[timeLength] | (b[timeLength + 1] << 8) | (b[timeLength + 2] << 16);
                        // Only the date and time bytes of a datetimeoffset value are read, and its
                        // offset bytes are never read, so the value loses its offset, whereas SQL
                        // Server keeps it.
                        return new Value(new DateTime(1, 1, 1).AddDays(days).AddTicks(ticks));
                    }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    {
                        int maxLength = UShort();
                        bool chars = type != 0xA5 && type != 0xAD;
                        if (chars) Bytes(5);
                        byte[] raw = maxLength == 0xFFFF ? Plp() : ShortLengthBytes();
                        return new Value(Decode(type, raw));
                    }
                case 0x63: case 0x23: case 0x22:
                    {
                        Int();
                        if (type != 0x22) Bytes(5);
                        int len = Int();
                        return new Value(len == -1 ? null : Decode(type, Bytes(len)));
                    }
                case 0xF1:
                    {
                        // Typed XML with a schema collection is rejected in this stub, whereas SQL
                        // Server accepts such parameters.
                        if (Byte() != 0) throw new Exception("XML schema collections are not supported");
                        return new Value(Decode(0xE7, Plp()));
                    }
                default:
                    // Types not in this switch, such as sql_variant or table-valued parameters,
                    // throw here, whereas SQL Server accepts them.
                    throw new Exception("Unsupported parameter type 0x" + type.ToString("X2"));
            }
        }

        private static object Decode(int type, byte[] raw)
        {
            if (raw == null) return null;
            if (type == 0xE7 || type == 0xEF || type == 0x63) return Encoding.Unicode.GetString(raw);
            // The five collation bytes skipped in TypedValue are ignored, so varchar and text
            // values are always decoded with code page 1252, whereas SQL Server decodes them with
            // the code page of the collation that was sent.
            if (type == 0xA7 || type == 0xAF || type == 0x23) return Ansi.GetString(raw);
            return raw;
        }

        private byte[] ShortLengthBytes()
        {
            int len = UShort();
            return len == 0xFFFF ? null : Bytes(len);
        }

        private byte[] Plp()
        {
            long total = BitConverter.ToInt64(Bytes(8), 0);
            if (total == -1) return null;
            MemoryStream ms = new MemoryStream();
            int chunk;
            while ((chunk = Int()) != 0)
            {
                byte[] b = Bytes(chunk);
                ms.Write(b, 0, b.Length);
            }
            return ms.ToArray();
        }

        private static object FixedValue(int type, byte[] b)
        {
            switch (type)
            {
                case 0x26:
                    if (b.Length == 1) return (long)b[0];
                    if (b.Length == 2) return (long)BitConverter.ToInt16(b, 0);
                    if (b.Length == 4) return (long)BitConverter.ToInt32(b, 0);
                    return BitConverter.ToInt64(b, 0);
                case 0x68: return b[0] != 0;
                case 0x6D: return b.Length == 4 ? BitConverter.ToSingle(b, 0) : BitConverter.ToDouble(b, 0);
                case 0x6E:
                    long money = b.Length == 4 ? BitConverter.ToInt32(b, 0) : ((long)BitConverter.ToInt32(b, 0) << 32) | BitConverter.ToUInt32(b, 4);
                    return money / 10000m;
                case 0x6F:
                    if (b.Length == 4)
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2));
                    return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
                case 0x24: return new Guid(b);
            }
            throw new Exception("Unsupported fixed type");
        }
    }

    // The TDS type in which a column or an output parameter is sent.
    class TdsType
    {
        /// <summary>
        /// Only these kinds are sent, so smallint and tinyint columns go out as 4-byte ints and
        /// every date or time column goes out as datetime, whereas SQL Server sends each column in
        /// its own type.
        /// </summary>
        enum Kind { NVarChar, NVarCharMax, Int, BigInt, Float, Decimal, Guid, DateTime, Bit, Binary }
        private Kind kind;
        private int scale;
        // SQL_Latin1_General_CP1_CI_AS
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        // By the declared SQL type when there is one, else by the values of the column.
        public static TdsType ForColumn(string declared, List<object[]> rows, int column)
        {
            TdsType type = FromDeclared(declared);
            if (type == null)
            {
                object first = null;
                foreach (object[] row in rows) if (row[column] != null) { first = row[column]; break; }
                type = FromValue(first, rows, column);
            }
            if (type.kind == Kind.NVarChar)
                foreach (object[] row in rows)
                    if (row[column] != null && ToText(row[column]).Length > 4000) type.kind = Kind.NVarCharMax;
            return type;
        }

        public static TdsType ForDeclared(string declared, Value value)
        {
            TdsType type = FromDeclared(declared) ?? FromValue(value.Data, null, 0);
            if (type.kind == Kind.NVarChar && declared.ToLowerInvariant().Contains("max")) type.kind = Kind.NVarCharMax;
            if (type.kind == Kind.NVarChar && value.Data != null && ToText(value.Data).Length > 4000) type.kind = Kind.NVarCharMax;
            return type;
        }

        private static TdsType FromDeclared(string declared)
        {
            if (string.IsNullOrEmpty(declared)) return null;
            string d = declared.ToLowerInvariant();
            TdsType t = new TdsType();
            if (d.Contains("uniqueidentifier") || d.Contains("guid")) t.kind = Kind.Guid;
            else if (d.Contains("bigint")) t.kind = Kind.BigInt;
            else if (d.Contains("int")) t.kind = Kind.Int;
            else if (d.Contains("float") || d.Contains("real") || d.Contains("double")) t.kind = Kind.Float;
            else if (d.Contains("decimal") || d.Contains("numeric") || d.Contains("money"))
            {
                t.kind = Kind.Decimal;
                Match m = Regex.Match(d, @"\(\s*\d+\s*,\s*(\d+)\s*\)");
                t.scale = m.Success ? int.Parse(m.Groups[1].Value) : d.Contains("money") ? 4 : 0;
            }
            else if (d.Contains("date") || d.Contains("time")) t.kind = Kind.DateTime;
            else if (d.Contains("bit")) t.kind = Kind.Bit;
            else if (d.Contains("binary") || d.Contains("image") || d.Contains("blob")) t.kind = Kind.Binary;
            else t.kind = Kind.NVarChar;
            return t;
        }

        private static TdsType FromValue(object value, List<object[]> rows, int column)
        {
            TdsType t = new TdsType();
            if (value is long || value is int)
            {
                t.kind = Kind.Int;
                if (rows != null)
                {
                    foreach (object[] row in rows)
                        if (row[column] is long && ((long)row[column] > int.MaxValue || (long)row[column] < int.MinValue)) t.kind = Kind.BigInt;
                }
                else if (Convert.ToInt64(value) > int.MaxValue || Convert.ToInt64(value) < int.MinValue) t.kind = Kind.BigInt;
            }
            else if (value is double || value is float) t.kind = Kind.Float;
            else if (value is decimal) { t.kind = Kind.Decimal; t.scale = 4; }
            else if (value is Guid) t.kind = Kind.Guid;
            else if (value is DateTime) t.kind = Kind.DateTime;
            else if (value is bool) t.kind = Kind.Bit;
            else if (value is byte[]) t.kind = Kind.Binary;
            else t.kind = Kind.NVarChar;
            return t;
        }

        public void WriteInfo(TdsWriter w)
        {
            switch (kind)
            {
                case Kind.NVarChar: w.Byte(0xE7); w.UShort(8000); w.Bytes(Collation); break;
                case Kind.NVarCharMax: w.Byte(0xE7); w.UShort(0xFFFF); w.Bytes(Collation); break;
                case Kind.Int: w.Byte(0x26); w.Byte(4); break;
                case Kind.BigInt: w.Byte(0x26); w.Byte(8); break;
                case Kind.Float: w.Byte(0x6D); w.Byte(8); break;
                // Decimal columns are always described with a length of 17 and a precision of 38,
                // whatever precision was declared, whereas SQL Server reports the declared
                // precision.
                case Kind.Decimal: w.Byte(0x6A); w.Byte(17); w.Byte(38); w.Byte(scale); break;
                case Kind.Guid: w.Byte(0x24); w.Byte(16); break;
                case Kind.DateTime: w.Byte(0x6F); w.Byte(8); break;
                case Kind.Bit: w.Byte(0x68); w.Byte(1); break;
                case Kind.Binary: w.Byte(0xA5); w.UShort(8000); break;
            }
        }

        public void WriteValue(TdsWriter w, object value)
        {
            if (value == null)
            {
                if (kind == Kind.NVarChar || kind == Kind.Binary) w.UShort(0xFFFF);
                else if (kind == Kind.NVarCharMax) w.Long(-1);
                else w.Byte(0);
                return;
            }
            switch (kind)
            {
                case Kind.NVarChar:
                    {
                        byte[] b = Encoding.Unicode.GetBytes(ToText(value));
                        w.UShort(b.Length); w.Bytes(b);
                        break;
                    }
                case Kind.NVarCharMax:
                    {
                        byte[] b = Encoding.Unicode.GetBytes(ToText(value));
                        w.Long(b.Length);
                        if (b.Length > 0) { w.Int(b.Length); w.Bytes(b); }
                        w.Int(0);
                        break;
                    }
                case Kind.Int: w.Byte(4); w.Int(Convert.ToInt32(Number(value), CultureInfo.InvariantCulture)); break;
                case Kind.BigInt: w.Byte(8); w.Long(Convert.ToInt64(Number(value), CultureInfo.InvariantCulture)); break;
                case Kind.Float: w.Byte(8); w.Bytes(BitConverter.GetBytes(Convert.ToDouble(Number(value), CultureInfo.InvariantCulture))); break;
                case Kind.Bit: w.Byte(1); w.Byte(value is bool ? ((bool)value ? 1 : 0) : Convert.ToInt64(Number(value), CultureInfo.InvariantCulture) != 0 ? 1 : 0); break;
                case Kind.Guid: w.Byte(16); w.Bytes((value is Guid ? (Guid)value : new Guid(ToText(value))).ToByteArray()); break;
                case Kind.Binary:
                    {
                        byte[] b = value as byte[] ?? Encoding.UTF8.GetBytes(ToText(value));
                        w.UShort(b.Length); w.Bytes(b);
                        break;
                    }
                case Kind.DateTime:
                    {
                        DateTime dt = value is DateTime ? (DateTime)value : DateTime.Parse(ToText(value), CultureInfo.InvariantCulture);
                        DateTime epoch = new DateTime(1900, 1, 1);
                        w.Byte(8);
                        w.Int((dt.Date - epoch).Days);
                        w.Int((int)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3));
                        break;
                    }
                case Kind.Decimal:
                    {
                        decimal d = Convert.ToDecimal(Number(value), CultureInfo.InvariantCulture);
                        decimal scaled = Math.Round(Math.Abs(d) * (decimal)Math.Pow(10, scale), 0);
                        int[] bits = decimal.GetBits(scaled);
                        w.Byte(17);
                        w.Byte(d < 0 ? 0 : 1);
                        w.Int(bits[0]); w.Int(bits[1]); w.Int(bits[2]); w.Int(0);
                        break;
                    }
            }
        }

        private static object Number(object value)
        {
            if (value is string) return decimal.Parse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture);
            return value;
        }

        public static string ToText(object value)
        {
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (value is byte[]) return Encoding.UTF8.GetString((byte[])value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
