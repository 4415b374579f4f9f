// Stands in for SQL Server: writes the TDS 7.4 response tokens (login, results, output parameters, errors).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServer
{
    /// <summary>The column and parameter types the stand-in sends and reads.</summary>
    internal enum SqlType { Int, BigInt, SmallInt, TinyInt, Bit, Float, DateTime, NVarChar, VarBinary }

    internal class Column
    {
        public string Name;
        public SqlType Type;
    }

    internal class TdsWriter
    {
        public const byte SelectCmd = 0xC1, InsertCmd = 0xC3, DeleteCmd = 0xC4, UpdateCmd = 0xC5;
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        // SQL_Latin1_General_CP1_CI_AS
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1);

        private readonly MemoryStream _ms = new MemoryStream();
        private readonly BinaryWriter _w;

        public TdsWriter() { _w = new BinaryWriter(_ms, Encoding.Unicode); }

        public byte[] ToArray() { return _ms.ToArray(); }
        public void Clear() { _ms.SetLength(0); }

        public void Byte(byte b) { _w.Write(b); }
        public void UShort(int v) { _w.Write((ushort)v); }
        public void Int(int v) { _w.Write(v); }
        public void Bytes(byte[] b) { _w.Write(b); }
        public void BVarchar(string s) { s = s ?? ""; _w.Write((byte)s.Length); _w.Write(Encoding.Unicode.GetBytes(s)); }
        public void UsVarchar(string s) { s = s ?? ""; _w.Write((ushort)s.Length); _w.Write(Encoding.Unicode.GetBytes(s)); }

        public void LoginAck()
        {
            byte[] name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            Byte(0xAD);
            UShort(1 + 4 + 1 + name.Length + 4);
            Byte(1);
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            Byte((byte)(name.Length / 2));
            Bytes(name);
            // These version bytes are fixed, whereas a real SQL Server reports the version it is
            // actually running in LOGINACK.
            Bytes(new byte[] { 11, 0, 0x0C, 0x38 });
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UShort(1 + 1 + 2 * newValue.Length + 1 + 2 * oldValue.Length);
            Byte(type);
            BVarchar(newValue);
            BVarchar(oldValue);
        }

        public void CollationChange()
        {
            Byte(0xE3);
            UShort(1 + 1 + 5 + 1);
            Byte(7);
            Byte(5);
            Bytes(Collation);
            Byte(0);
        }

        /// <summary>An ERROR token, or with token 0xAB an INFO message.</summary>
        public void Error(int number, byte severity, string message, string proc, byte token = 0xAA, int line = 1)
        {
            Byte(token);
            UShort(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * "SqlServer".Length + 1 + 2 * (proc ?? "").Length + 4);
            Int(number);
            Byte(1);
            Byte(severity);
            UsVarchar(message);
            // The server name is always SqlServer and the line defaults to 1, whereas a real SQL
            // Server sends its own server name and the line where the error arose.
            BVarchar("SqlServer");
            BVarchar(proc ?? "");
            Int(line);
        }

        public void Done(byte token, ushort status, byte curCmd, long count)
        {
            Byte(token);
            UShort(status);
            UShort(curCmd);
            _w.Write(count);
        }

        public void ReturnStatus(int status) { Byte(0x79); Int(status); }

        public void ColMetadata(IList<Column> columns)
        {
            Byte(0x81);
            UShort(columns.Count);
            foreach (Column c in columns)
            {
                Int(0);
                // Every column is flagged this way whatever its data, whereas a real server
                // reports each column's own nullability.
                UShort(0x0001 | 0x0008);  // nullable, read/write unknown
                TypeInfo(c.Type);
                BVarchar(c.Name);
            }
        }

        public void Row(IList<Column> columns, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Count; i++) Value(columns[i].Type, values[i]);
        }

        public void ReturnValue(int ordinal, string name, SqlType type, object value)
        {
            Byte(0xAC);
            UShort(ordinal);
            BVarchar(name);
            Byte(1);
            Int(0);
            UShort(0x0001);
            TypeInfo(type);
            Value(type, value);
        }

        private void TypeInfo(SqlType type)
        {
            switch (type)
            {
                case SqlType.Int: Byte(0x26); Byte(4); break;
                case SqlType.BigInt: Byte(0x26); Byte(8); break;
                case SqlType.SmallInt: Byte(0x26); Byte(2); break;
                case SqlType.TinyInt: Byte(0x26); Byte(1); break;
                case SqlType.Bit: Byte(0x68); Byte(1); break;
                case SqlType.Float: Byte(0x6D); Byte(8); break;
                case SqlType.DateTime: Byte(0x6F); Byte(8); break;
                // Strings and binaries are always declared as max types, so every value goes as
                // PLP data, whereas a real server declares the column's own length and sends short
                // values with a plain length prefix.
                case SqlType.NVarChar: Byte(0xE7); UShort(0xFFFF); Bytes(Collation); break;
                case SqlType.VarBinary: Byte(0xA5); UShort(0xFFFF); break;
            }
        }

        /// <summary>Writes one value; strings and binaries as PLP (max) data.</summary>
        private void Value(SqlType type, object v)
        {
            bool isNull = v == null || v is DBNull;
            switch (type)
            {
                case SqlType.Int: case SqlType.BigInt: case SqlType.SmallInt: case SqlType.TinyInt:
                    if (isNull) { Byte(0); break; }
                    long l = Convert.ToInt64(v, CultureInfo.InvariantCulture);
                    if (type == SqlType.Int) { Byte(4); Int((int)l); }
                    else if (type == SqlType.BigInt) { Byte(8); _w.Write(l); }
                    else if (type == SqlType.SmallInt) { Byte(2); _w.Write((short)l); }
                    else { Byte(1); Byte((byte)l); }
                    break;
                case SqlType.Bit:
                    if (isNull) { Byte(0); break; }
                    Byte(1); Byte((byte)(Convert.ToInt64(v, CultureInfo.InvariantCulture) != 0 ? 1 : 0));
                    break;
                case SqlType.Float:
                    if (isNull) { Byte(0); break; }
                    Byte(8); _w.Write(Convert.ToDouble(v, CultureInfo.InvariantCulture));
                    break;
                case SqlType.DateTime:
                    if (isNull) { Byte(0); break; }
                    DateTime d = v is DateTime ? (DateTime)v : DateTime.Parse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                    Byte(8);
                    Int((d.Date - Epoch).Days);
                    _w.Write((uint)Math.Round(d.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0)));
                    break;
                default:
                    if (isNull) { _w.Write(ulong.MaxValue); break; }
                    byte[] b = v is byte[] ? (byte[])v : Encoding.Unicode.GetBytes(Session.Text(v));
                    _w.Write((ulong)b.Length);
                    if (b.Length > 0) { Int(b.Length); Bytes(b); }
                    Int(0);
                    break;
            }
        }
    }
}
