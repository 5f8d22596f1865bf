// Stand-in for Microsoft SQL Server, which can't be had on this machine. It is not part of the
// catalogue: a small TDS 7.4 server on 127.0.0.1 that loads the project's T-SQL script and keeps
// the data in SQLite while it runs. It answers what System.Data.SqlClient sends: PRELOGIN (no
// encryption), LOGIN7, SQL batches, RPC calls of the script's stored procedures and of
// sp_executesql, and transaction manager requests.
// Usage: dotnet stubs/SqlServer/bin/SqlServer.dll <script.sql> [port]
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>A stored procedure of the script: its parameter names and its statements.</summary>
    record Procedure(string[] Parameters, string[] Statements);

    /// <summary>An RPC parameter: name, output flag, the TYPE_INFO bytes it came with, and its value.</summary>
    class RpcParameter
    {
        public string Name;
        public bool Output;
        public byte[] TypeInfo;
        public object Value;
    }

    static class Program
    {
        public static readonly Dictionary<string, Procedure> Procedures = new(StringComparer.OrdinalIgnoreCase);
        public static readonly object Gate = new();
        public static string ConnectionString;

        static void Main(string[] args)
        {
            // Each start deletes and rebuilds this SQLite file from the script, so data written by
            // clients lasts only while this process runs, unlike a SQL Server database.
            string dbPath = Path.Combine(Path.GetTempPath(), "sqlserver-standin-" + Environment.ProcessId + ".db");
            File.Delete(dbPath);
            ConnectionString = "Data Source=" + dbPath;
            using (var connection = new SqliteConnection(ConnectionString))
            {
                connection.Open();
                foreach (string batch in Regex.Split(File.ReadAllText(args[0]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    LoadBatch(connection, batch);
            }
            var listener = new TcpListener(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 1433);
            listener.Start();
            Console.WriteLine("SQL Server stand-in ready on " + listener.LocalEndpoint);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client).Serve()) { IsBackground = true }.Start();
            }
        }

        static void LoadBatch(SqliteConnection connection, string batch)
        {
            Match proc = Regex.Match(batch, @"CREATE\s+PROC(?:EDURE)?\s+(\w+)(.*?)\bAS\b(.*)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (proc.Success)
            {
                string[] parameters = Regex.Matches(proc.Groups[2].Value, @"@\w+").Select(m => m.Value).ToArray();
                string[] statements = proc.Groups[3].Value.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
                Procedures[proc.Groups[1].Value] = new Procedure(parameters, statements);
                return;
            }
            if (batch.Trim().Length == 0)
                return;
            // SQLite stores T-SQL's exact numerics as REAL only under a REAL type name.
            if (Regex.IsMatch(batch, @"\bCREATE\s+TABLE\b", RegexOptions.IgnoreCase))
                batch = Regex.Replace(batch, @"\b(small)?money\b|\b(decimal|numeric)\s*\(\s*\d+\s*(,\s*\d+\s*)?\)", "REAL", RegexOptions.IgnoreCase);
            using var command = new SqliteCommand(batch, connection);
            command.ExecuteNonQuery();
        }
    }

    /// <summary>One client connection: reads TDS messages and answers each one.</summary>
    class Session
    {
        const int PacketSize = 4096;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly Encoding Latin1 = Encoding.Latin1;

        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly SqliteConnection connection = new(Program.ConnectionString);
        SqliteTransaction transaction;
        long transactionId;
        MemoryStream response;
        BinaryWriter w;

        public Session(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        public void Serve()
        {
            using (client)
            using (connection)
            {
                connection.Open();
                try
                {
                    while (ReadMessage(out byte type, out byte[] payload))
                    {
                        response = new MemoryStream();
                        w = new BinaryWriter(response, Encoding.Unicode);
                        // One lock serializes every request of every connection, whereas SQL
                        // Server runs sessions concurrently under its own locking.
                        lock (Program.Gate)
                            Answer(type, new BinaryReader(new MemoryStream(payload), Encoding.Unicode));
                        Send(response.ToArray());
                    }
                }
                catch (IOException) { }
            }
        }

        bool ReadMessage(out byte type, out byte[] payload)
        {
            var message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadExactly(header))
                {
                    payload = null;
                    return false;
                }
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(body))
                    throw new IOException("connection closed inside a packet");
                message.Write(body);
            } while ((header[1] & 0x01) == 0);
            payload = message.ToArray();
            return true;
        }

        bool ReadExactly(byte[] buffer) =>
            stream.ReadAtLeast(buffer, buffer.Length, throwOnEndOfStream: false) == buffer.Length;

        void Send(byte[] data)
        {
            int offset = 0;
            byte packetId = 1;
            do
            {
                int size = Math.Min(PacketSize - 8, data.Length - offset);
                bool last = offset + size == data.Length;
                int length = size + 8;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)(length >> 8), (byte)length, 0, 0, packetId++, 0 });
                stream.Write(data, offset, size);
                offset += size;
            } while (offset < data.Length);
        }

        void Answer(byte type, BinaryReader r)
        {
            switch (type)
            {
                case 0x12: PreLogin(); return;
                case 0x10: Login(); return;
                case 0x06: Done(0xFD, 0x20, 0); return;
            }
            r.ReadBytes(r.ReadInt32() - 4); // ALL_HEADERS
            try
            {
                switch (type)
                {
                    case 0x01:
                        Run(Encoding.Unicode.GetString(r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position))), new List<RpcParameter>(), 0xFD);
                        Done(0xFD, 0x00, 0);
                        break;
                    case 0x03: Rpc(r); break;
                    case 0x0E: TransactionRequest(r.ReadUInt16()); break;
                    default: throw new NotSupportedException("TDS message type " + type);
                }
            }
            catch (Exception e)
            {
                // Any failure drops the tokens already written for this request and answers with a
                // single error, message number 50000 and severity 16. SQL Server instead sends its
                // own error number for each kind of failure.
                response.SetLength(0);
                Error(e.Message);
            }
        }

        void PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS; then their data.
            w.Write(new byte[] { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF });
            w.Write(new byte[] { 15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00 });
        }

        void Login()
        {
            // Login accepts any credentials and always reports the database BicycleDatabase,
            // whatever the client asked for. SQL Server checks the login and switches to the
            // requested database.
            EnvChange(1, "BicycleDatabase", "master");
            Token(0xE3, t => { t.Write((byte)7); t.Write((byte)Collation.Length); t.Write(Collation); t.Write((byte)0); });
            Token(0xAD, t =>
            {
                t.Write((byte)1);
                t.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                BVarChar(t, "Microsoft SQL Server");
                t.Write(new byte[] { 15, 0, 0x07, 0xD0 });
            });
            EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
            Done(0xFD, 0x00, 0);
        }

        void TransactionRequest(ushort request)
        {
            byte[] id = BitConverter.GetBytes(transactionId);
            switch (request)
            {
                case 5: // begin
                    transaction = connection.BeginTransaction();
                    id = BitConverter.GetBytes(++transactionId);
                    Token(0xE3, t => { t.Write((byte)8); t.Write((byte)8); t.Write(id); t.Write((byte)0); });
                    break;
                case 7: // commit
                case 8: // rollback
                    if (request == 7) transaction?.Commit(); else transaction?.Rollback();
                    transaction = null;
                    Token(0xE3, t => { t.Write((byte)(request == 7 ? 9 : 10)); t.Write((byte)0); t.Write((byte)8); t.Write(id); });
                    break;
                default: throw new NotSupportedException("transaction request " + request);
            }
            Done(0xFD, 0x00, 0);
        }

        void Rpc(BinaryReader r)
        {
            ushort nameLength = r.ReadUInt16();
            string name = nameLength == 0xFFFF ? (r.ReadUInt16() == 10 ? "sp_executesql" : throw new NotSupportedException("special procedure"))
                                               : Encoding.Unicode.GetString(r.ReadBytes(nameLength * 2));
            r.ReadUInt16(); // option flags
            var parameters = new List<RpcParameter>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                var p = new RpcParameter { Name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2)) };
                p.Output = (r.ReadByte() & 0x01) != 0;
                long start = r.BaseStream.Position;
                Func<BinaryReader, object> readValue = ReadTypeInfo(r);
                p.TypeInfo = ((MemoryStream)r.BaseStream).ToArray()[(int)start..(int)r.BaseStream.Position];
                p.Value = readValue(r);
                parameters.Add(p);
            }

            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                // The second sp_executesql parameter, the declaration list, is skipped, so the
                // parameter types it declares are neither checked nor applied.
                Run((string)parameters[0].Value, parameters.Skip(2).ToList(), 0xFF);
            }
            else
            {
                if (!Program.Procedures.TryGetValue(name, out Procedure procedure))
                    throw new KeyNotFoundException("Could not find stored procedure '" + name + "'.");
                // Declared parameters that the call leaves out are set to NULL, whereas SQL Server
                // rejects a call that omits a parameter having no default.
                foreach (string declared in procedure.Parameters)
                    if (!parameters.Any(p => p.Name.Equals(declared, StringComparison.OrdinalIgnoreCase)))
                        parameters.Add(new RpcParameter { Name = declared, Value = DBNull.Value });
                foreach (string statement in procedure.Statements)
                {
                    // A procedure body runs as separate statements split at each semicolon, and
                    // SET @name = expression is evaluated as a SQLite SELECT. T-SQL flow control
                    // such as IF or WHILE is not interpreted as SQL Server would interpret it.
                    Match set = Regex.Match(statement, @"^SET\s+(@\w+)\s*=\s*(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    if (set.Success)
                    {
                        using SqliteCommand command = Command("SELECT " + set.Groups[2].Value, parameters);
                        parameters.First(p => p.Name.Equals(set.Groups[1].Value, StringComparison.OrdinalIgnoreCase)).Value = command.ExecuteScalar() ?? DBNull.Value;
                    }
                    else
                    {
                        Run(statement, parameters, 0xFF);
                    }
                }
            }

            // The return status is always 0, whereas SQL Server sends the value of the procedure's
            // RETURN statement.
            w.Write((byte)0x79);
            w.Write(0);
            ushort ordinal = 0;
            foreach (RpcParameter p in parameters)
            {
                if (p.Output)
                {
                    w.Write((byte)0xAC);
                    w.Write(ordinal);
                    BVarChar(w, p.Name);
                    w.Write((byte)0x01);
                    w.Write(0u);
                    w.Write((ushort)0x0001);
                    w.Write(p.TypeInfo);
                    WriteParameterValue(p);
                }
                ordinal++;
            }
            Done(0xFE, 0x00, 0);
        }

        SqliteCommand Command(string sql, List<RpcParameter> parameters)
        {
            var command = new SqliteCommand(sql, connection, transaction);
            foreach (RpcParameter p in parameters)
                if (p.Name.Length > 0)
                    command.Parameters.AddWithValue(p.Name, p.Value ?? DBNull.Value);
            return command;
        }

        /// <summary>Runs SQL text and writes each result set, closing each with a DONE of the given token.</summary>
        void Run(string sql, List<RpcParameter> parameters, byte doneToken)
        {
            using SqliteCommand command = Command(sql, parameters);
            using SqliteDataReader reader = command.ExecuteReader();
            do
            {
                if (reader.FieldCount == 0)
                    continue;
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                // Column types come from the first non-null value, or from the SQLite declared
                // type when every value is null. They are sent as int, decimal(38,4),
                // varbinary(max) or nvarchar(4000), not as the column's declared SQL Server type.
                char[] types = Enumerable.Range(0, reader.FieldCount).Select(i => ColumnType(reader, i, rows)).ToArray();
                w.Write((byte)0x81);
                w.Write((ushort)types.Length);
                for (int i = 0; i < types.Length; i++)
                {
                    w.Write(0u);
                    w.Write((ushort)0x0001);
                    switch (types[i])
                    {
                        case 'i': w.Write(new byte[] { 0x26, 4 }); break;
                        case 'd': w.Write(new byte[] { 0x6A, 17, 38, 4 }); break;
                        case 'b': w.Write(new byte[] { 0xA5, 0xFF, 0xFF }); break;
                        default: w.Write(new byte[] { 0xE7, 0x40, 0x1F }); w.Write(Collation); break;
                    }
                    BVarChar(w, reader.GetName(i));
                }
                foreach (object[] row in rows)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < row.Length; i++)
                        WriteColumnValue(types[i], row[i]);
                }
                Done(doneToken, 0x11, rows.Count);
            } while (reader.NextResult());
            if (reader.RecordsAffected >= 0)
                Done(doneToken, 0x11, reader.RecordsAffected);
        }

        /// <summary>i: int, d: decimal, b: binary, s: string; from the values, else from the declared type.</summary>
        static char ColumnType(SqliteDataReader reader, int i, List<object[]> rows)
        {
            object sample = rows.Select(row => row[i]).FirstOrDefault(v => v != DBNull.Value);
            string declared = sample == null ? reader.GetDataTypeName(i).ToUpperInvariant() : "";
            if (sample is long || declared.Contains("INT")) return 'i';
            if (sample is double || declared.Contains("REAL")) return 'd';
            if (sample is byte[] || declared.Contains("IMAGE") || declared.Contains("BLOB")) return 'b';
            return 's';
        }

        void WriteColumnValue(char type, object value)
        {
            bool isNull = value == DBNull.Value;
            switch (type)
            {
                case 'i':
                    w.Write((byte)(isNull ? 0 : 4));
                    if (!isNull) w.Write(Convert.ToInt32(value));
                    break;
                case 'd':
                    w.Write((byte)(isNull ? 0 : 17));
                    if (isNull) break;
                    // Values are rounded to four places and, coming from REAL storage, are not
                    // exact as SQL Server's decimal would be.
                    decimal d = Math.Round(Convert.ToDecimal(value), 4);
                    w.Write((byte)(d < 0 ? 0 : 1));
                    byte[] magnitude = new byte[16];
                    new BigInteger(Math.Abs(d) * 10000m).TryWriteBytes(magnitude, out _, isUnsigned: true);
                    w.Write(magnitude);
                    break;
                case 'b':
                    if (isNull) { w.Write(ulong.MaxValue); break; }
                    byte[] data = (byte[])value;
                    w.Write((ulong)data.Length);
                    if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
                    w.Write(0);
                    break;
                default:
                    if (isNull) { w.Write((ushort)0xFFFF); break; }
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value));
                    w.Write((ushort)text.Length);
                    w.Write(text);
                    break;
            }
        }

        /// <summary>Reads a TYPE_INFO of the types SqlClient sends here (int, char and binary kinds, image)
        /// and returns the reader of a value of that type.</summary>
        static Func<BinaryReader, object> ReadTypeInfo(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0x26: // INTN
                    r.ReadByte();
                    return v =>
                    {
                        byte[] b = v.ReadBytes(v.ReadByte());
                        return b.Length == 0 ? DBNull.Value : b.Length == 8 ? BitConverter.ToInt64(b) : BitConverter.ToInt32(b);
                    };
                case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF: // var/fixed binary and char
                    ushort maxLength = r.ReadUInt16();
                    if (type != 0xA5 && type != 0xAD) r.ReadBytes(5); // collation
                    return v =>
                    {
                        byte[] b;
                        if (maxLength == 0xFFFF)
                        {
                            if (v.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
                            var plp = new MemoryStream();
                            for (uint chunk; (chunk = v.ReadUInt32()) != 0;)
                                plp.Write(v.ReadBytes((int)chunk));
                            b = plp.ToArray();
                        }
                        else
                        {
                            ushort length = v.ReadUInt16();
                            if (length == 0xFFFF) return DBNull.Value;
                            b = v.ReadBytes(length);
                        }
                        return Decode(type, b);
                    };
                case 0x22: // IMAGE
                    r.ReadInt32();
                    return v =>
                    {
                        int length = v.ReadInt32();
                        return length < 0 ? DBNull.Value : v.ReadBytes(length);
                    };
                default:
                    throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
            }
        }

        static object Decode(byte type, byte[] b)
        {
            if (type == 0xE7 || type == 0xEF) return Encoding.Unicode.GetString(b);
            if (type == 0xA7 || type == 0xAF) return Latin1.GetString(b);
            return b;
        }

        /// <summary>Writes an output parameter's value in the type the client declared it with.</summary>
        void WriteParameterValue(RpcParameter p)
        {
            byte type = p.TypeInfo[0];
            bool isNull = p.Value == DBNull.Value;
            if (type == 0x26)
            {
                byte size = p.TypeInfo[1];
                w.Write((byte)(isNull ? 0 : size));
                if (!isNull) w.Write(BitConverter.GetBytes(Convert.ToInt64(p.Value)), 0, size);
                return;
            }
            if (type != 0xA7 && type != 0xAF && type != 0xE7 && type != 0xEF)
                throw new NotSupportedException("output parameter type 0x" + type.ToString("X2"));
            if (isNull) { w.Write((ushort)0xFFFF); return; }
            string text = Convert.ToString(p.Value);
            byte[] bytes = type > 0xB0 ? Encoding.Unicode.GetBytes(text) : Latin1.GetBytes(text);
            w.Write((ushort)bytes.Length);
            w.Write(bytes);
        }

        void Token(byte token, Action<BinaryWriter> body)
        {
            var content = new MemoryStream();
            body(new BinaryWriter(content, Encoding.Unicode));
            w.Write(token);
            w.Write((ushort)content.Length);
            w.Write(content.ToArray());
        }

        void EnvChange(byte type, string newValue, string oldValue) =>
            Token(0xE3, t => { t.Write(type); BVarChar(t, newValue); BVarChar(t, oldValue); });

        void Error(string message)
        {
            Token(0xAA, t =>
            {
                t.Write(50000);
                t.Write((byte)1);
                t.Write((byte)16);
                t.Write((ushort)message.Length);
                t.Write(Encoding.Unicode.GetBytes(message));
                BVarChar(t, "standin");
                BVarChar(t, "");
                t.Write(1);
            });
            Done(0xFD, 0x02, 0);
        }

        void Done(byte token, ushort status, long count)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(count);
        }

        static void BVarChar(BinaryWriter t, string s)
        {
            t.Write((byte)s.Length);
            t.Write(Encoding.Unicode.GetBytes(s));
        }
    }
}
