// Stands in for SQL Server: one client connection speaking TDS 7.4 (prelogin without encryption, LOGIN7,
// SQL batches, RPC calls of sp_executesql and stored procedures, attention).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServer
{
    internal class Param
    {
        public string Name;
        public SqlType Type;
        public object Value;
        public bool Output;
    }

    internal class TdsConnection
    {
        private const byte Batch = 0x01, Rpc = 0x03, Attention = 0x06, Login7 = 0x10, PreLogin = 0x12;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private readonly string _data;
        private int _packetSize = 4096;
        private Session _session;
        private string _loginDatabase;

        public TdsConnection(TcpClient client, string data)
        {
            _client = client;
            _stream = client.GetStream();
            _data = data;
        }

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] msg;
                while ((msg = ReadMessage(out type, out status)) != null)
                {
                    TdsWriter w = new TdsWriter();
                    if (type == PreLogin) { Send(PreLoginResponse()); continue; }
                    if (type == Attention) { w.Done(0xFD, TdsWriter.DoneAttn, 0, 0); Send(w.ToArray()); continue; }
                    try
                    {
                        if (type == Login7) { Login(msg, w); Send(w.ToArray()); continue; }
                        if (_session == null) return;
                        if ((status & 0x08) != 0) _session.Reset(_loginDatabase);
                        // Only SQL batches and RPC requests are handled; other request types that
                        // SQL Server accepts, such as transaction manager requests, fail here with
                        // error 50000.
                        if (type == Batch) RunBatch(msg, w);
                        else if (type == Rpc) RunRpc(msg, w);
                        else throw new SqlError(50000, "TDS request type " + type + " is not supported by the SQL Server stand-in.");
                    }
                    catch (Exception e)
                    {
                        SqlError se = e as SqlError ?? new SqlError(50000, e.Message);
                        w.Error(se.Number, se.Severity, se.Message, null, line: se.Line);
                        w.Done(type == Rpc ? (byte)0xFE : (byte)0xFD, TdsWriter.DoneError, 0, 0);
                    }
                    Send(w.ToArray());
                }
            }
            catch (IOException) { }
            finally
            {
                if (_session != null) _session.Dispose();
                _client.Close();
            }
        }

        private byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = status = 0;
            do
            {
                if (!ReadFull(header, 8)) return null;
                type = header[0];
                status = (byte)(status | header[1]);
                int length = (header[2] << 8) | header[3];
                byte[] body = new byte[length - 8];
                if (!ReadFull(body, body.Length)) return null;
                message.Write(body, 0, body.Length);
            } while ((header[1] & 0x01) == 0);
            return message.ToArray();
        }

        private bool ReadFull(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        private void Send(byte[] data)
        {
            int max = _packetSize - 8, offset = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, data.Length - offset);
                bool last = offset + n >= data.Length;
                byte[] packet = new byte[n + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                // Every outgoing packet carries a fixed SPID, where SQL Server writes the
                // session's own SPID.
                packet[5] = 0x33;
                packet[6] = id++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                _stream.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < data.Length);
        }

        /// <summary>VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off).</summary>
        private static byte[] PreLoginResponse()
        {
            byte[][] values =
            {
                new byte[] { 11, 0, 0x0C, 0x38, 0, 0 },
                new byte[] { 2 },
                new byte[] { 0 },
                new byte[] { 0, 0, 0, 0 },
                new byte[] { 0 },
            };
            MemoryStream ms = new MemoryStream();
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                ms.WriteByte((byte)i);
                ms.WriteByte((byte)(offset >> 8)); ms.WriteByte((byte)offset);
                ms.WriteByte(0); ms.WriteByte((byte)values[i].Length);
                offset += values[i].Length;
            }
            ms.WriteByte(0xFF);
            foreach (byte[] v in values) ms.Write(v, 0, v.Length);
            return ms.ToArray();
        }

        private void Login(byte[] m, TdsWriter w)
        {
            int packetSize = BitConverter.ToInt32(m, 8);
            string user = LoginString(m, 40);
            string database = LoginString(m, 68);
            _loginDatabase = database.Length == 0 ? "master" : database;
            _session = new Session(_data, user);
            try
            {
                // The password comes with each byte XORed with 0xA5 after its nibbles were swapped.
                byte[] password = Encoding.Unicode.GetBytes(LoginString(m, 44));
                for (int i = 0; i < password.Length; i++) { int b = password[i] ^ 0xA5; password[i] = (byte)((b << 4 | b >> 4) & 0xFF); }
                if (!Session.CheckLogin(_data, user, Encoding.Unicode.GetString(password))) throw new SqlError(18456, "Login failed for user '" + user + "'.", 14);
                _session.Use(_loginDatabase, null);
            }
            catch (SqlError e)
            {
                _session.Dispose();
                _session = null;
                if (e.Number != 18456) w.Error(4060, 11, e.Message, null);
                w.Error(18456, 14, "Login failed for user '" + user + "'.", null);
                w.Done(0xFD, TdsWriter.DoneError, 0, 0);
                return;
            }
            w.EnvChange(1, _loginDatabase, "master");
            w.CollationChange();
            w.EnvChange(2, "us_english", "");
            w.LoginAck();
            if (packetSize >= 512 && packetSize <= 32767) _packetSize = packetSize;
            w.EnvChange(4, _packetSize.ToString(CultureInfo.InvariantCulture), "4096");
            w.Done(0xFD, 0, 0, 0);
        }

        private static string LoginString(byte[] m, int at)
        {
            int offset = BitConverter.ToUInt16(m, at), length = BitConverter.ToUInt16(m, at + 2);
            return Encoding.Unicode.GetString(m, offset, length * 2);
        }

        private void RunBatch(byte[] m, TdsWriter w)
        {
            int pos = BitConverter.ToInt32(m, 0);
            string sql = Encoding.Unicode.GetString(m, pos, m.Length - pos);
            _session.Execute(sql, new List<Param>(), w, false);
            w.Done(0xFD, 0, 0, 0);
        }

        private void RunRpc(byte[] m, TdsWriter w)
        {
            TdsReader r = new TdsReader(m, BitConverter.ToInt32(m, 0));
            string name;
            int nameLength = r.UShort();
            if (nameLength == 0xFFFF)
            {
                int id = r.UShort();
                // Only special procedure id 10 is accepted, while SQL Server also runs other
                // numbered system procedures, such as sp_prepare and sp_execute, sent this way.
                if (id != 10) throw new SqlError(50000, "Special procedure " + id + " is not supported by the SQL Server stand-in.");
                name = "sp_executesql";
            }
            else
            {
                name = r.Chars(nameLength);
            }
            // The option flags are read and ignored, so recompile or no-metadata requests have no
            // effect, unlike in SQL Server.
            r.UShort();
            List<Param> args = new List<Param>();
            // Reading stops at a batch separator, so only the first RPC of a batched request runs,
            // while SQL Server executes each one.
            while (!r.AtEnd && r.Peek() != 0x80 && r.Peek() != 0xFF)
            {
                Param p = new Param();
                p.Name = r.BVarchar();
                p.Output = (r.Byte() & 0x01) != 0;
                r.TypedValue(out p.Type, out p.Value);
                args.Add(p);
            }

            int status = 0;
            if (name == "sp_executesql")
            {
                if (args.Count == 0) throw new SqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
                // The parameter declaration argument is skipped, not parsed, so argument names and
                // types are never checked against it as SQL Server does.
                _session.Execute(Session.Text(args[0].Value), args.GetRange(Math.Min(2, args.Count), args.Count - Math.Min(2, args.Count)), w, true);
            }
            else
            {
                status = _session.Call(name.Trim(), args, w);
            }
            w.ReturnStatus(status);
            for (int i = 0; i < args.Count; i++)
            {
                if (args[i].Output) w.ReturnValue(i, args[i].Name, args[i].Type, args[i].Value);
            }
            w.Done(0xFE, 0, 0, 0);
        }
    }

    /// <summary>Reads the typed parameter values of an RPC request.</summary>
    internal class TdsReader
    {
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        private readonly byte[] _m;
        private int _pos;

        public TdsReader(byte[] m, int pos) { _m = m; _pos = pos; }

        public bool AtEnd { get { return _pos >= _m.Length; } }
        public byte Peek() { return _m[_pos]; }
        public byte Byte() { return _m[_pos++]; }
        public int UShort() { int v = BitConverter.ToUInt16(_m, _pos); _pos += 2; return v; }
        public string Chars(int n) { string s = Encoding.Unicode.GetString(_m, _pos, n * 2); _pos += n * 2; return s; }
        public string BVarchar() { return Chars(Byte()); }
        private byte[] Take(int n) { byte[] b = new byte[n]; Buffer.BlockCopy(_m, _pos, b, 0, n); _pos += n; return b; }

        public void TypedValue(out SqlType type, out object value)
        {
            byte t = Byte();
            int len;
            switch (t)
            {
                case 0x26: // INTN
                    Byte();
                    len = Byte();
                    type = len == 8 ? SqlType.BigInt : len == 2 ? SqlType.SmallInt : len == 1 ? SqlType.TinyInt : SqlType.Int;
                    value = len == 0 ? null : (object)(len == 8 ? BitConverter.ToInt64(Take(8), 0) : len == 4 ? BitConverter.ToInt32(Take(4), 0) : len == 2 ? BitConverter.ToInt16(Take(2), 0) : (long)Byte());
                    if (value != null) value = Convert.ToInt64(value);
                    return;
                case 0x68: // BITN
                    Byte();
                    type = SqlType.Bit;
                    value = Byte() == 0 ? null : (object)(long)Byte();
                    return;
                case 0x6D: // FLTN
                    Byte();
                    type = SqlType.Float;
                    len = Byte();
                    value = len == 0 ? null : len == 4 ? (object)(double)BitConverter.ToSingle(Take(4), 0) : BitConverter.ToDouble(Take(8), 0);
                    return;
                case 0x6A: case 0x6C: // DECIMALN, NUMERICN
                    Byte();
                    Byte();
                    int scale = Byte();
                    // Decimal and numeric values become doubles and lose any precision beyond
                    // that, whereas SQL Server keeps them exact.
                    type = SqlType.Float;
                    len = Byte();
                    if (len == 0) { value = null; return; }
                    bool positive = Byte() == 1;
                    byte[] mag = Take(len - 1);
                    decimal d = 0;
                    for (int i = mag.Length - 1; i >= 0; i--) d = d * 256 + mag[i];
                    value = (double)(positive ? d : -d) / Math.Pow(10, scale);
                    return;
                case 0x6F: // DATETIMN
                    Byte();
                    type = SqlType.DateTime;
                    len = Byte();
                    if (len == 0) { value = null; return; }
                    DateTime dt = len == 8
                        ? Epoch.AddDays(BitConverter.ToInt32(Take(4), 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(Take(4), 0) * (TimeSpan.TicksPerSecond / 300.0)))
                        : Epoch.AddDays(BitConverter.ToUInt16(Take(2), 0)).AddMinutes(BitConverter.ToUInt16(Take(2), 0));
                    value = Session.Text(dt);
                    return;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    int max = UShort();
                    bool binary = t == 0xA5 || t == 0xAD;
                    if (!binary) Take(5);
                    byte[] b = max == 0xFFFF ? Plp() : VarBytes();
                    type = binary ? SqlType.VarBinary : SqlType.NVarChar;
                    // Non-Unicode strings are always decoded with code page 1252, and the
                    // collation skipped above is ignored, whereas SQL Server uses it.
                    value = b == null ? null : binary ? (object)b : (t == 0xE7 || t == 0xEF) ? Encoding.Unicode.GetString(b) : Encoding.GetEncoding(1252).GetString(b);
                    return;
                default:
                    // Parameter types SQL Server accepts, such as uniqueidentifier, date or
                    // datetime2, end up here.
                    throw new SqlError(50000, "Parameter type 0x" + t.ToString("X2") + " is not supported by the SQL Server stand-in.");
            }
        }

        private byte[] VarBytes()
        {
            int n = UShort();
            return n == 0xFFFF ? null : Take(n);
        }

        private byte[] Plp()
        {
            ulong total = BitConverter.ToUInt64(Take(8), 0);
            if (total == ulong.MaxValue) return null;
            MemoryStream ms = new MemoryStream();
            int chunk;
            while ((chunk = BitConverter.ToInt32(Take(4), 0)) != 0) ms.Write(Take(chunk), 0, chunk);
            return ms.ToArray();
        }
    }
}
