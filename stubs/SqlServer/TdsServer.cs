// SQL Server stand-in (not the real product): a TDS server on 127.0.0.1 that speaks enough TDS 7.4 for Mono's System.Data.SqlClient and hands T-SQL to the SQLite-backed Engine.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public static class TdsServer
    {
        static readonly object EngineLock = new object();
        internal static IEngine Store;
        static int lastSpid = 50;

        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: SqlServer <port> <data-file> [script.sql ...]");
                return 2;
            }
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Store = new Engine(args[1]);
            foreach (string script in args.Skip(2)) RunScript(script);

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + port);
            Console.Out.Flush();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var connection = new Connection(client, Interlocked.Increment(ref lastSpid));
                new Thread(connection.Run) { IsBackground = true }.Start();
            }
        }

        /// <summary>Runs a script file batch by batch (batches end at lines holding only GO), reporting errors on stderr.</summary>
        static void RunScript(string path)
        {
            var session = new Session();
            var batch = new StringBuilder();
            int lineNo = 0, batchStart = 1;
            void Flush()
            {
                string sql = batch.ToString();
                if (sql.Trim().Length > 0)
                    foreach (SqlError e in Execute(() => Store.Execute(session, sql, new List<Parameter>())).OfType<SqlError>())
                        Console.Error.WriteLine(e.Severity <= 10 ? e.Message : $"{path}({batchStart + e.Line - 1}): Msg {e.Number}, Level {e.Severity}, State {e.State}: {e.Message}");
                batch.Clear();
                batchStart = lineNo + 1;
            }
            foreach (string line in File.ReadLines(path))
            {
                lineNo++;
                if (line.Trim().Equals("GO", StringComparison.OrdinalIgnoreCase)) Flush();
                else batch.AppendLine(line);
            }
            Flush();
        }

        /// <summary>Runs one engine call under the global lock and collects everything it yields.</summary>
        internal static List<object> Execute(Func<IEnumerable<object>> call)
        {
            var items = new List<object>();
            lock (EngineLock)
            {
                try { foreach (object item in call()) items.Add(item); }
                catch (Exception ex) { items.Add(new SqlError { Number = 50000, Message = "SQL Server stand-in engine failure: " + ex.Message }); }
            }
            return items;
        }
    }

    /// <summary>One client connection: reads TDS messages and answers each with one tabular-result message.</summary>
    sealed class Connection
    {
        const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, TransactionManager = 0x0E, Reply = 0x04;
        const byte StatusEom = 0x01, StatusIgnore = 0x02, StatusReset = 0x08, StatusResetSkipTran = 0x10;

        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly int spid;
        int packetSize = 4096, pendingPacketSize = 4096;
        string loginDatabase = "Jot_Synch";
        Session session = new Session();
        long transactionId;

        public Connection(TcpClient client, int spid)
        {
            this.client = client;
            this.spid = spid;
            client.NoDelay = true;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                using (client)
                    while (ReadMessage(out byte type, out byte status, out byte[] message))
                    {
                        if ((status & StatusIgnore) != 0) continue;
                        if ((status & (StatusReset | StatusResetSkipTran)) != 0) session = new Session { Database = loginDatabase };
                        byte[] reply;
                        switch (type)
                        {
                            case PreLogin: reply = PreLoginReply(); break;
                            case Login7: reply = LoginReply(message); break;
                            case SqlBatch: reply = Guarded(() => BatchReply(message)); break;
                            case Rpc: reply = Guarded(() => RpcReply(message)); break;
                            case TransactionManager: reply = Guarded(() => TransactionReply(message)); break;
                            case Attention: reply = new TokenWriter().Done(TokenWriter.DoneToken, TokenWriter.DoneAttention, 0, 0).Finish(); break;
                            default: return;
                        }
                        Send(reply);
                        if (type == Login7) packetSize = pendingPacketSize;
                    }
            }
            catch (Exception) { } // a broken or malformed connection ends only itself
        }

        /// <summary>Turns a failure to decode or encode into an error the client sees, instead of a dropped connection.</summary>
        static byte[] Guarded(Func<byte[]> build)
        {
            try { return build(); }
            catch (Exception ex)
            {
                var w = new TokenWriter();
                w.Results(new List<object> { new SqlError { Number = 50000, Message = "SQL Server stand-in: " + ex.Message } }, TokenWriter.DoneToken, "");
                return w.Finish();
            }
        }

        bool ReadMessage(out byte type, out byte status, out byte[] message)
        {
            type = status = 0;
            message = null;
            var body = new MemoryStream();
            var header = new byte[8];
            for (bool first = true; ; first = false)
            {
                if (!ReadFully(header)) return false;
                if (first) type = header[0];
                status |= header[1];
                int length = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2));
                if (length < 8) throw new IOException("bad TDS packet length");
                var data = new byte[length - 8];
                if (!ReadFully(data)) return false;
                body.Write(data, 0, data.Length);
                if ((header[1] & StatusEom) != 0) break;
            }
            message = body.ToArray();
            return true;
        }

        bool ReadFully(byte[] buffer)
        {
            for (int done = 0, n; done < buffer.Length; done += n)
                if ((n = stream.Read(buffer, done, buffer.Length - done)) == 0) return false;
            return true;
        }

        /// <summary>Sends a reply split into packets of the negotiated size, EOM on the last.</summary>
        void Send(byte[] data)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int n = Math.Min(packetSize - 8, data.Length - offset);
                var packet = new byte[n + 8];
                packet[0] = Reply;
                packet[1] = offset + n == data.Length ? StatusEom : (byte)0;
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
                BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(4), (ushort)spid);
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < data.Length);
        }

        byte[] PreLoginReply()
        {
            var spidBytes = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(spidBytes, spid);
            var options = new List<(byte Token, byte[] Data)>
            {
                (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), // VERSION 15.0.2000.0
                (1, new byte[] { 2 }),                       // ENCRYPTION: ENCRYPT_NOT_SUP
                (2, new byte[] { 0 }),                       // INSTOPT: default instance
                (3, spidBytes),                              // THREADID
                (4, new byte[] { 0 }),                       // MARS off
            };
            var head = new MemoryStream();
            var body = new MemoryStream();
            int offset = options.Count * 5 + 1;
            foreach (var (token, data) in options)
            {
                head.WriteByte(token);
                head.WriteByte((byte)((offset + body.Length) >> 8));
                head.WriteByte((byte)(offset + body.Length));
                head.WriteByte((byte)(data.Length >> 8));
                head.WriteByte((byte)data.Length);
                body.Write(data, 0, data.Length);
            }
            head.WriteByte(0xFF);
            body.WriteTo(head);
            return head.ToArray();
        }

        byte[] LoginReply(byte[] m)
        {
            int requested = BinaryPrimitives.ReadInt32LittleEndian(m.AsSpan(8));
            int dbOffset = BinaryPrimitives.ReadUInt16LittleEndian(m.AsSpan(68));
            int dbLength = BinaryPrimitives.ReadUInt16LittleEndian(m.AsSpan(70));
            string database = Encoding.Unicode.GetString(m, dbOffset, dbLength * 2);
            loginDatabase = database.Length == 0 ? "Jot_Synch" : database;
            session = new Session { Database = loginDatabase };
            pendingPacketSize = requested == 0 ? 4096 : Math.Clamp(requested, 512, 32767);

            var w = new TokenWriter();
            w.EnvChange(1, loginDatabase, "master");
            w.EnvChange(7, TokenWriter.Collation, Array.Empty<byte>());
            w.EnvChange(2, "us_english", "");
            w.LoginAck();
            w.EnvChange(4, pendingPacketSize.ToString(CultureInfo.InvariantCulture), "4096");
            w.Done(TokenWriter.DoneToken, 0, 0, 0);
            return w.Finish();
        }

        byte[] BatchReply(byte[] m)
        {
            int start = TdsReader.SkipAllHeaders(m);
            string sql = Encoding.Unicode.GetString(m, start, m.Length - start);
            var w = new TokenWriter();
            string before = session.Database;
            w.Results(TdsServer.Execute(() => TdsServer.Store.Execute(session, sql, new List<Parameter>())), TokenWriter.DoneToken, "");
            ReportDatabaseChange(w, before);
            return w.Finish();
        }

        /// <summary>One or more RPC calls: sp_executesql by id (or name) or a named procedure.</summary>
        byte[] RpcReply(byte[] m)
        {
            var r = new TdsReader(m, TdsReader.SkipAllHeaders(m));
            var w = new TokenWriter();
            while (r.More)
            {
                int nameLength = r.U16();
                string name = nameLength == 0xFFFF ? ProcIdName(r.U16()) : r.Ucs2(nameLength);
                r.U16(); // option flags
                var parameters = new List<Parameter>();
                while (r.More && !TdsReader.IsBatchSeparator(r.Peek())) parameters.Add(r.Parameter());
                if (r.More) r.U8();

                string before = session.Database;
                string bare = name.Replace("[", "").Replace("]", "");
                List<object> items;
                if (bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || bare.EndsWith(".sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    string sql = parameters.Count > 0 ? parameters[0].Value as string : null;
                    if (sql == null) throw new InvalidDataException("sp_executesql without a statement");
                    var named = parameters.Skip(2).ToList();
                    items = TdsServer.Execute(() => TdsServer.Store.Execute(session, sql, named));
                    name = "";
                }
                else items = TdsServer.Execute(() => TdsServer.Store.ExecuteProcedure(session, name, parameters));
                bool failed = w.Results(items, TokenWriter.DoneInProcToken, name);
                ReportDatabaseChange(w, before);
                w.ReturnStatus(0);
                w.Done(TokenWriter.DoneProcToken, TokenWriter.DoneMore | (failed ? TokenWriter.DoneError : 0), 0, 0);
            }
            return w.Finish();
        }

        static string ProcIdName(int id) => id == 10 ? "sp_executesql" : "sp_procid_" + id;

        /// <summary>BeginTransaction/Commit/Rollback sent as transaction manager requests, run as T-SQL.</summary>
        byte[] TransactionReply(byte[] m)
        {
            var r = new TdsReader(m, TdsReader.SkipAllHeaders(m));
            int request = r.U16();
            var w = new TokenWriter();
            byte[] id = BitConverter.GetBytes(transactionId);
            switch (request)
            {
                case 5: // begin
                    r.U8();
                    string beginName = r.BVarChar();
                    w.Results(TdsServer.Execute(() => TdsServer.Store.Execute(session, "BEGIN TRANSACTION " + beginName, new List<Parameter>())), TokenWriter.DoneToken, "");
                    id = BitConverter.GetBytes(++transactionId);
                    w.EnvChange(8, id, Array.Empty<byte>());
                    break;
                case 7: // commit
                case 8: // rollback
                    string name = r.BVarChar();
                    string verb = request == 7 ? "COMMIT" : "ROLLBACK";
                    w.Results(TdsServer.Execute(() => TdsServer.Store.Execute(session, verb + " TRANSACTION " + name, new List<Parameter>())), TokenWriter.DoneToken, "");
                    if (request == 7 || name.Length == 0) w.EnvChange(request == 7 ? (byte)9 : (byte)10, Array.Empty<byte>(), id);
                    break;
                case 9: // save
                    string savepoint = r.BVarChar();
                    w.Results(TdsServer.Execute(() => TdsServer.Store.Execute(session, "SAVE TRANSACTION " + savepoint, new List<Parameter>())), TokenWriter.DoneToken, "");
                    break;
                default:
                    throw new NotSupportedException("transaction manager request " + request + " (distributed transactions) is not supported");
            }
            return w.Finish();
        }

        void ReportDatabaseChange(TokenWriter w, string before)
        {
            if (!string.Equals(before, session.Database, StringComparison.Ordinal)) w.EnvChange(1, session.Database ?? "", before ?? "");
        }
    }

    /// <summary>Reads client request data: RPC parameters (with their TYPE_INFO) and table-valued parameters.</summary>
    sealed class TdsReader
    {
        readonly byte[] b;
        int pos;

        public TdsReader(byte[] data, int start) { b = data; pos = start; }

        public static int SkipAllHeaders(byte[] m)
        {
            if (m.Length < 4) return 0;
            int total = BinaryPrimitives.ReadInt32LittleEndian(m);
            return total >= 4 && total <= m.Length ? total : 0;
        }

        // 0xFF (TDS 7.2+), 0x80 (older) end one RPC call; 0xFE is the no-exec flag.
        public static bool IsBatchSeparator(byte next) => next == 0xFF || next == 0x80 || next == 0xFE;

        public bool More => pos < b.Length;
        public byte Peek() => b[pos];
        public byte U8() => b[pos++];
        public int U16() { int v = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(pos)); pos += 2; return v; }
        public int I32() { int v = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(pos)); pos += 4; return v; }
        public byte[] Bytes(int n) { var v = b.AsSpan(pos, n).ToArray(); pos += n; return v; }
        public string Ucs2(int chars) { string s = Encoding.Unicode.GetString(b, pos, chars * 2); pos += chars * 2; return s; }
        public string BVarChar() => Ucs2(U8());
        public string UsVarChar() => Ucs2(U16());

        public Parameter Parameter()
        {
            var p = new Parameter { Name = BVarChar() };
            U8(); // status flags (by-reference, default)
            TypeInfo t = ReadTypeInfo();
            p.Type = t.SqlName;
            if (t.Id == 0xF3) p.Table = ReadTable(t);
            else p.Value = ReadValue(t);
            return p;
        }

        public TypeInfo ReadTypeInfo()
        {
            var t = new TypeInfo { Id = U8() };
            switch (t.Id)
            {
                case 0x1F: t.Form = Form.Fixed; t.Len = 0; break;                                    // NULL
                case 0x30: case 0x32: t.Form = Form.Fixed; t.Len = 1; break;                         // tinyint, bit
                case 0x34: t.Form = Form.Fixed; t.Len = 2; break;                                    // smallint
                case 0x38: case 0x3A: case 0x3B: case 0x7A: t.Form = Form.Fixed; t.Len = 4; break;   // int, smalldatetime, real, smallmoney
                case 0x3C: case 0x3D: case 0x3E: case 0x7F: t.Form = Form.Fixed; t.Len = 8; break;   // money, datetime, float, bigint
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:                   // guid, intn, bitn, fltn, moneyn, datetimn
                    t.Form = Form.ByteLen; t.Len = U8(); break;
                case 0x37: case 0x3F: case 0x6A: case 0x6C:                                          // decimal, numeric
                    t.Form = Form.ByteLen; t.Len = U8(); t.Precision = U8(); t.Scale = U8(); break;
                case 0x28: t.Form = Form.ByteLen; break;                                             // date
                case 0x29: case 0x2A: case 0x2B: t.Form = Form.ByteLen; t.Scale = U8(); break;       // time, datetime2, datetimeoffset
                case 0xA5: case 0xAD:                                                                // varbinary, binary
                    t.Len = U16(); t.Form = t.Len == 0xFFFF ? Form.Plp : Form.UShortLen; break;
                case 0xA7: case 0xAF: case 0xE7: case 0xEF:                                          // varchar, char, nvarchar, nchar
                    t.Len = U16(); Bytes(5); t.Form = t.Len == 0xFFFF ? Form.Plp : Form.UShortLen; break;
                case 0x23: case 0x63: t.Len = I32(); Bytes(5); t.Form = Form.LongLen; break;         // text, ntext
                case 0x22: t.Len = I32(); t.Form = Form.LongLen; break;                              // image
                case 0xF1:                                                                           // xml
                    if (U8() != 0) { BVarChar(); BVarChar(); UsVarChar(); }
                    t.Form = Form.Plp; break;
                case 0xF3:                                                                           // table-valued parameter
                    BVarChar();
                    string schema = BVarChar(), name = BVarChar();
                    t.TvpName = name.Length == 0 ? "" : schema.Length == 0 ? name : schema + "." + name;
                    t.Form = Form.Table; break;
                default: throw new NotSupportedException($"parameter type 0x{t.Id:X2} is not supported");
            }
            return t;
        }

        public object ReadValue(TypeInfo t)
        {
            switch (t.Form)
            {
                case Form.Fixed: return t.Len == 0 ? null : Decode(t, Bytes(t.Len));
                case Form.ByteLen: { int n = U8(); return n == 0 ? null : Decode(t, Bytes(n)); }
                case Form.UShortLen: { int n = U16(); return n == 0xFFFF ? null : Text(t, Bytes(n)); }
                case Form.LongLen: { int n = I32(); return n == -1 ? null : Text(t, Bytes(n)); }
                case Form.Plp: { byte[] d = ReadPlp(); return d == null ? null : Text(t, d); }
                default: throw new NotSupportedException("nested table-valued parameter");
            }
        }

        byte[] ReadPlp()
        {
            ulong total = BinaryPrimitives.ReadUInt64LittleEndian(b.AsSpan(pos));
            pos += 8;
            if (total == ulong.MaxValue) return null;
            var data = new MemoryStream();
            for (int n; (n = I32()) != 0; pos += n) data.Write(b, pos, n);
            return data.ToArray();
        }

        static object Text(TypeInfo t, byte[] d)
        {
            switch (t.Id)
            {
                case 0xE7: case 0xEF: case 0x63: case 0xF1: return Encoding.Unicode.GetString(d);
                case 0xA7: case 0xAF: case 0x23: return Encoding.GetEncoding(1252).GetString(d);
                default: return d;
            }
        }

        static readonly DateTime Day1900 = new DateTime(1900, 1, 1);

        static object Decode(TypeInfo t, byte[] d)
        {
            var s = d.AsSpan();
            switch (t.Id)
            {
                case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                    switch (d.Length)
                    {
                        case 1: return d[0];
                        case 2: return BinaryPrimitives.ReadInt16LittleEndian(s);
                        case 4: return BinaryPrimitives.ReadInt32LittleEndian(s);
                        default: return BinaryPrimitives.ReadInt64LittleEndian(s);
                    }
                case 0x32: case 0x68: return d[0] != 0;
                case 0x3B: case 0x3E: case 0x6D:
                    return d.Length == 4 ? (double)BinaryPrimitives.ReadSingleLittleEndian(s) : BinaryPrimitives.ReadDoubleLittleEndian(s);
                case 0x3C: case 0x7A: case 0x6E:
                    if (d.Length == 4) return BinaryPrimitives.ReadInt32LittleEndian(s) / 10000m;
                    return ((long)BinaryPrimitives.ReadInt32LittleEndian(s) << 32 | BinaryPrimitives.ReadUInt32LittleEndian(s.Slice(4))) / 10000m;
                case 0x3A: case 0x3D: case 0x6F:
                    if (d.Length == 4)
                        return Day1900.AddDays(BinaryPrimitives.ReadUInt16LittleEndian(s)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(s.Slice(2)));
                    long ticks300 = BinaryPrimitives.ReadUInt32LittleEndian(s.Slice(4));
                    return Day1900.AddDays(BinaryPrimitives.ReadInt32LittleEndian(s)).AddMilliseconds((ticks300 * 10 + 1) / 3);
                case 0x24: return new Guid(d);
                case 0x37: case 0x3F: case 0x6A: case 0x6C:
                    var m = new BigInteger(s.Slice(1), isUnsigned: true);
                    if (m.GetByteCount(isUnsigned: true) > 12) throw new OverflowException("decimal parameter out of range");
                    var bits = new byte[12];
                    m.TryWriteBytes(bits, out _, isUnsigned: true);
                    return new decimal(BitConverter.ToInt32(bits, 0), BitConverter.ToInt32(bits, 4), BitConverter.ToInt32(bits, 8), d[0] == 0, t.Scale);
                case 0x28: return DateTime.MinValue.AddDays(Int24(s));
                case 0x29: return new TimeSpan(TimeTicks(s, t.Scale)).ToString("c", CultureInfo.InvariantCulture);
                case 0x2A:
                    return DateTime.MinValue.AddDays(Int24(s.Slice(d.Length - 3))).AddTicks(TimeTicks(s.Slice(0, d.Length - 3), t.Scale));
                case 0x2B:
                    var utc = DateTime.MinValue.AddDays(Int24(s.Slice(d.Length - 5))).AddTicks(TimeTicks(s.Slice(0, d.Length - 5), t.Scale));
                    return utc.AddMinutes(BinaryPrimitives.ReadInt16LittleEndian(s.Slice(d.Length - 2)));
                default: throw new NotSupportedException($"parameter type 0x{t.Id:X2} is not supported");
            }
        }

        static int Int24(ReadOnlySpan<byte> s) => s[0] | s[1] << 8 | s[2] << 16;

        static long TimeTicks(ReadOnlySpan<byte> s, int scale)
        {
            long units = 0;
            for (int i = s.Length - 1; i >= 0; i--) units = units << 8 | s[i];
            for (int i = scale; i < 7; i++) units *= 10;
            return units;
        }

        /// <summary>TVP column metadata, optional ordering tokens, then rows; column names are not on the wire (Column1, Column2...).</summary>
        DataTable ReadTable(TypeInfo t)
        {
            var table = new DataTable(t.TvpName);
            var columns = new List<TypeInfo>();
            var sent = new List<bool>();
            int count = U16();
            if (count != 0xFFFF)
                for (int i = 0; i < count; i++)
                {
                    I32(); // user type
                    int flags = U16();
                    TypeInfo c = ReadTypeInfo();
                    string name = BVarChar();
                    table.Columns.Add(name.Length > 0 ? name : "Column" + (i + 1), c.ClrType);
                    columns.Add(c);
                    sent.Add((flags & 0x200) == 0); // default columns carry no data
                }
            for (byte token; (token = U8()) != 0;)
                if (token == 0x10) pos += U16() * 3;      // TVP_ORDER_UNIQUE
                else if (token == 0x11) pos += U16() * 2; // TVP_COLUMN_ORDERING
                else throw new InvalidDataException($"unexpected TVP token 0x{token:X2}");
            for (byte token; (token = U8()) != 0;)
            {
                if (token != 0x01) throw new InvalidDataException($"unexpected TVP row token 0x{token:X2}");
                var row = new object[columns.Count];
                for (int i = 0; i < columns.Count; i++) row[i] = (sent[i] ? ReadValue(columns[i]) : null) ?? DBNull.Value;
                table.Rows.Add(row);
            }
            return table;
        }
    }

    enum Form { Fixed, ByteLen, UShortLen, LongLen, Plp, Table }

    /// <summary>A parameter's TYPE_INFO, as much as decoding its value needs.</summary>
    sealed class TypeInfo
    {
        public byte Id;
        public Form Form;
        public int Len;
        public byte Precision, Scale;
        public string TvpName;

        public string SqlName
        {
            get
            {
                string Chars(int divisor) => Len == 0xFFFF ? "(max)" : "(" + Len / divisor + ")";
                switch (Id)
                {
                    case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                        return Len == 1 ? "tinyint" : Len == 2 ? "smallint" : Len == 8 ? "bigint" : "int";
                    case 0x32: case 0x68: return "bit";
                    case 0x3B: case 0x3E: case 0x6D: return Len == 4 ? "real" : "float";
                    case 0x3C: case 0x7A: case 0x6E: return Len == 4 ? "smallmoney" : "money";
                    case 0x3A: case 0x3D: case 0x6F: return Len == 4 ? "smalldatetime" : "datetime";
                    case 0x24: return "uniqueidentifier";
                    case 0x37: case 0x3F: case 0x6A: case 0x6C: return $"decimal({Precision},{Scale})";
                    case 0x28: return "date";
                    case 0x29: return $"time({Scale})";
                    case 0x2A: return $"datetime2({Scale})";
                    case 0x2B: return $"datetimeoffset({Scale})";
                    case 0xE7: return "nvarchar" + Chars(2);
                    case 0xEF: return "nchar" + Chars(2);
                    case 0xA7: return "varchar" + Chars(1);
                    case 0xAF: return "char" + Chars(1);
                    case 0xA5: return "varbinary" + Chars(1);
                    case 0xAD: return "binary" + Chars(1);
                    case 0x63: return "ntext";
                    case 0x23: return "text";
                    case 0x22: return "image";
                    case 0xF1: return "xml";
                    case 0xF3: return TvpName.Length > 0 ? TvpName : "table";
                    default: return "sql_variant";
                }
            }
        }

        public Type ClrType
        {
            get
            {
                switch (Id)
                {
                    case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                        return Len == 1 ? typeof(byte) : Len == 2 ? typeof(short) : Len == 8 ? typeof(long) : typeof(int);
                    case 0x32: case 0x68: return typeof(bool);
                    case 0x3B: case 0x3E: case 0x6D: return typeof(double);
                    case 0x3C: case 0x7A: case 0x6E: case 0x37: case 0x3F: case 0x6A: case 0x6C: return typeof(decimal);
                    case 0x3A: case 0x3D: case 0x6F: case 0x28: case 0x2A: case 0x2B: return typeof(DateTime);
                    case 0x24: return typeof(Guid);
                    case 0xA5: case 0xAD: case 0x22: return typeof(byte[]);
                    default: return typeof(string);
                }
            }
        }
    }

    /// <summary>Builds the token stream of one reply message.</summary>
    sealed class TokenWriter
    {
        public const byte DoneToken = 0xFD, DoneProcToken = 0xFE, DoneInProcToken = 0xFF;
        public const int DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        const int CmdSelect = 0xC1, CmdUpdate = 0xC5;
        // SQL_Latin1_General_CP1_CI_AS: LCID 0x0409, flags 0xD0, sort id 52.
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Day1900 = new DateTime(1900, 1, 1);

        readonly MemoryStream ms = new MemoryStream();
        long lastDoneEnd = -1;

        void U8(int v) => ms.WriteByte((byte)v);
        void U16(int v) { U8(v); U8(v >> 8); }
        void I32(int v) { U16(v); U16(v >> 16); }
        void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
        void Raw(byte[] data) => ms.Write(data, 0, data.Length);
        void Ucs2(string s) => Raw(Encoding.Unicode.GetBytes(s));
        void BVarChar(string s) { s = s ?? ""; if (s.Length > 255) s = s.Substring(0, 255); U8(s.Length); Ucs2(s); }
        void UsVarChar(string s) { s = s ?? ""; if (s.Length > 65535) s = s.Substring(0, 65535); U16(s.Length); Ucs2(s); }

        long BeginSized(byte token) { U8(token); long at = ms.Position; U16(0); return at; }
        void EndSized(long at)
        {
            long end = ms.Position;
            ms.Position = at;
            U16((int)(end - at - 2));
            ms.Position = end;
        }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            long at = BeginSized(0xE3);
            U8(type); BVarChar(newValue); BVarChar(oldValue);
            EndSized(at);
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
        {
            long at = BeginSized(0xE3);
            U8(type); U8(newValue.Length); Raw(newValue); U8(oldValue.Length); Raw(oldValue);
            EndSized(at);
        }

        public void LoginAck()
        {
            long at = BeginSized(0xAD);
            U8(1);                                   // interface: SQL
            Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            BVarChar("Microsoft SQL Server");
            Raw(new byte[] { 15, 0, 0x07, 0xD0 });    // 15.0.2000
            EndSized(at);
        }

        public TokenWriter Done(byte token, int status, int command, long count)
        {
            U8(token); U16(status); U16(command); I64(count);
            lastDoneEnd = ms.Position;
            return this;
        }

        public void ReturnStatus(int value) { U8(0x79); I32(value); }

        /// <summary>Closes the message: the last DONE loses DONE_MORE, or a final DONE is added.</summary>
        public byte[] Finish()
        {
            if (lastDoneEnd == ms.Length) ms.GetBuffer()[lastDoneEnd - 12] &= unchecked((byte)~DoneMore);
            else Done(DoneToken, 0, 0, 0);
            return ms.ToArray();
        }

        /// <summary>Writes what the engine yielded; returns whether an error (severity over 10) was among it.</summary>
        public bool Results(List<object> items, byte doneToken, string procName)
        {
            bool failed = false;
            foreach (object item in items)
                switch (item)
                {
                    case ResultSet rs:
                        var kinds = rs.Columns.Select(ColumnKind.Of).ToList();
                        ColMetadata(rs.Columns, kinds);
                        foreach (object[] row in rs.Rows)
                        {
                            U8(0xD1);
                            for (int i = 0; i < kinds.Count; i++) Value(kinds[i], row != null && i < row.Length ? row[i] : null);
                        }
                        Done(doneToken, DoneMore | DoneCount, CmdSelect, rs.Rows.Count);
                        break;
                    case RowCount rc:
                        Done(doneToken, DoneMore | DoneCount, CmdUpdate, rc.Count);
                        break;
                    case SqlError e:
                        long at = BeginSized(e.Severity > 10 ? (byte)0xAA : (byte)0xAB); // ERROR or INFO
                        I32(e.Number); U8(e.State); U8(e.Severity);
                        UsVarChar(e.Message); BVarChar("localhost"); BVarChar(procName); I32(e.Line);
                        EndSized(at);
                        if (e.Severity > 10)
                        {
                            Done(doneToken, DoneMore | DoneError, 0, 0);
                            failed = true;
                        }
                        break;
                }
            return failed;
        }

        void ColMetadata(List<Column> columns, List<ColumnKind> kinds)
        {
            U8(0x81); U16(columns.Count);
            for (int i = 0; i < columns.Count; i++)
            {
                ColumnKind k = kinds[i];
                I32(0);       // user type
                U16(0x0009);  // nullable, updatability unknown
                U8(k.Id);
                switch (k.Id)
                {
                    case ColumnKind.IntN: case ColumnKind.BitN: case ColumnKind.FloatN: case ColumnKind.DateTimeN: case ColumnKind.Guid:
                        U8(k.Len); break;
                    case ColumnKind.DecimalN: U8(17); U8(k.Precision); U8(k.Scale); break;
                    case ColumnKind.NVarChar: U16(k.Len); Raw(Collation); break;
                    case ColumnKind.VarBinary: U16(k.Len); break;
                }
                BVarChar(columns[i].Name);
            }
        }

        void Value(ColumnKind k, object v)
        {
            if (v is DBNull) v = null;
            var ci = CultureInfo.InvariantCulture;
            switch (k.Id)
            {
                case ColumnKind.IntN:
                    if (v == null) { U8(0); break; }
                    U8(k.Len);
                    long n = Convert.ToInt64(v, ci);
                    if (k.Len == 1) U8(checked((byte)n)); else if (k.Len == 2) U16(checked((short)n)); else if (k.Len == 4) I32(checked((int)n)); else I64(n);
                    break;
                case ColumnKind.BitN:
                    if (v == null) { U8(0); break; }
                    U8(1); U8(v is string s ? (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0) : Convert.ToBoolean(v, ci) ? 1 : 0);
                    break;
                case ColumnKind.FloatN:
                    if (v == null) { U8(0); break; }
                    U8(8); I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v, ci)));
                    break;
                case ColumnKind.DecimalN:
                    if (v == null) { U8(0); break; }
                    WriteDecimal(Convert.ToDecimal(v, ci), k.Scale);
                    break;
                case ColumnKind.DateTimeN:
                    if (v == null) { U8(0); break; }
                    DateTime dt = Convert.ToDateTime(v, ci);
                    int days = (dt.Date - Day1900).Days;
                    long ticks300 = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (ticks300 >= 300L * 86400) { days++; ticks300 = 0; }
                    U8(8); I32(days); I32((int)ticks300);
                    break;
                case ColumnKind.DateN:
                    if (v == null) { U8(0); break; }
                    int d = (Convert.ToDateTime(v, ci).Date - DateTime.MinValue).Days;
                    U8(3); U8(d); U8(d >> 8); U8(d >> 16);
                    break;
                case ColumnKind.Guid:
                    if (v == null) { U8(0); break; }
                    U8(16); Raw(v is Guid g ? g.ToByteArray() : v is byte[] gb ? gb : Guid.Parse(Convert.ToString(v, ci)).ToByteArray());
                    break;
                case ColumnKind.NVarChar:
                    string text = v == null ? null : v is DateTime vdt ? vdt.ToString("yyyy-MM-dd HH:mm:ss.fff", ci) : Convert.ToString(v, ci);
                    Variable(k, text == null ? null : Encoding.Unicode.GetBytes(text));
                    break;
                case ColumnKind.VarBinary:
                    Variable(k, v == null ? null : v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, ci)));
                    break;
            }
        }

        /// <summary>USHORT-length data, or PLP (total length, one chunk, terminator) for (max) columns.</summary>
        void Variable(ColumnKind k, byte[] data)
        {
            if (k.Len != 0xFFFF)
            {
                if (data == null) { U16(0xFFFF); return; }
                if (data.Length > k.Len) Array.Resize(ref data, k.Len);
                U16(data.Length); Raw(data);
                return;
            }
            if (data == null) { I64(-1); return; }
            I64(data.Length);
            if (data.Length > 0) { I32(data.Length); Raw(data); }
            I32(0);
        }

        void WriteDecimal(decimal value, byte scale)
        {
            value = decimal.Round(value, Math.Min((int)scale, 28), MidpointRounding.AwayFromZero);
            int[] bits = decimal.GetBits(value);
            int valueScale = (bits[3] >> 16) & 0xFF;
            BigInteger m = (uint)bits[0] | (BigInteger)(uint)bits[1] << 32 | (BigInteger)(uint)bits[2] << 64;
            if (valueScale < scale) m *= BigInteger.Pow(10, scale - valueScale);
            else if (valueScale > scale) m /= BigInteger.Pow(10, valueScale - scale);
            var mantissa = new byte[16];
            if (!m.TryWriteBytes(mantissa, out _, isUnsigned: true)) throw new OverflowException("decimal value does not fit its column");
            U8(17); U8(value < 0 && !m.IsZero ? 0 : 1); Raw(mantissa);
        }
    }

    /// <summary>How a result column goes on the wire, derived from Column.Type.</summary>
    sealed class ColumnKind
    {
        public const byte IntN = 0x26, BitN = 0x68, DecimalN = 0x6A, FloatN = 0x6D, DateTimeN = 0x6F, DateN = 0x28, Guid = 0x24, NVarChar = 0xE7, VarBinary = 0xA5;
        public byte Id;
        public int Len;
        public byte Precision, Scale;

        public static ColumnKind Of(Column c)
        {
            string type = (c.Type ?? "").Trim().ToLowerInvariant();
            int paren = type.IndexOf('(');
            if (paren >= 0) type = type.Substring(0, paren).Trim();
            switch (type)
            {
                case "int": return new ColumnKind { Id = IntN, Len = 4 };
                case "bigint": return new ColumnKind { Id = IntN, Len = 8 };
                case "smallint": return new ColumnKind { Id = IntN, Len = 2 };
                case "tinyint": return new ColumnKind { Id = IntN, Len = 1 };
                case "bit": return new ColumnKind { Id = BitN, Len = 1 };
                case "decimal": case "numeric":
                    byte precision = Math.Clamp(c.Precision, (byte)1, (byte)38);
                    return new ColumnKind { Id = DecimalN, Precision = precision, Scale = Math.Min(c.Scale, precision) };
                case "money": return new ColumnKind { Id = DecimalN, Precision = 19, Scale = 4 };
                case "smallmoney": return new ColumnKind { Id = DecimalN, Precision = 10, Scale = 4 };
                case "float": case "real": return new ColumnKind { Id = FloatN, Len = 8 };
                case "datetime": case "smalldatetime": case "datetime2": return new ColumnKind { Id = DateTimeN, Len = 8 };
                case "date": return new ColumnKind { Id = DateN };
                case "uniqueidentifier": return new ColumnKind { Id = Guid, Len = 16 };
                case "varbinary": case "binary": case "image": case "timestamp": case "rowversion":
                    return new ColumnKind { Id = VarBinary, Len = 0xFFFF };
                default: // char, varchar, nchar, nvarchar, text, ntext, xml, sysname and anything unknown
                    return new ColumnKind { Id = NVarChar, Len = c.Size > 0 && c.Size <= 4000 ? c.Size * 2 : 0xFFFF };
            }
        }
    }
}
