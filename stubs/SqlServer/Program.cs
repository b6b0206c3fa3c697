// Stand-in for Microsoft SQL Server: a TDS listener that hands batches, RPC calls and bulk loads to MariaDB. Not part of the MES program.
//
// Written from the MS-TDS documentation for the System.Data.SqlClient that Mono ships (TDS 7.4, no TLS).
// Usage: SqlServer [--port 11433] [--mysql "Server=127.0.0.1;Port=3306;User ID=mes;Password=mes;Database=mes;AllowUserVariables=true"]
//        SqlServer --translate "T-SQL text"      prints the MariaDB SQL a batch is turned into
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Channels;
using MySqlConnector;

namespace SqlServerStub;

static class Program
{
    static async Task<int> Main(string[] args)
    {
        int port = 11433;
        string mysql = "Server=127.0.0.1;Port=3306;User ID=mes;Password=mes;Database=mes;AllowUserVariables=true";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--translate") { Console.WriteLine(Tsql.Translate(args[i + 1], new Ctx())); return 0; }   // shows what a batch becomes
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--mysql") mysql = args[i + 1];
            else { Console.Error.WriteLine($"unknown argument {args[i]}"); return 2; }
        }
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var csb = new MySqlConnectionStringBuilder(mysql)
        {
            AllowUserVariables = true,          // OUTPUT parameters travel through @user variables
            GuidFormat = MySqlGuidFormat.None,  // uniqueidentifier columns are plain strings here
            ConvertZeroDateTime = true,
            CharacterSet = "utf8mb4",
        };
        if (csb.MaximumPoolSize == 100) csb.MaximumPoolSize = 1000;     // one MariaDB session per client connection
        // Only loopback connections are accepted, while SQL Server can also listen on other
        // addresses.
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Log(0, "LISTEN", $"127.0.0.1:{port} -> MariaDB {csb.Server}:{csb.Port}/{csb.Database}");
        while (true)
        {
            var tcp = await listener.AcceptTcpClientAsync();
            tcp.NoDelay = true;
            _ = Task.Run(() => new Session(tcp, csb.ConnectionString).Run());
        }
    }

    static readonly object LogLock = new();
    public static void Log(int id, string kind, string text)
    {
        text = text.Replace("\r", " ").Replace("\n", " ");
        if (text.Length > 400) text = text[..400] + "...";
        lock (LogLock) Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} #{id} {kind} {text}");
    }
}

sealed class Msg
{
    public byte Type, Status;
    public byte[] Data;
}

sealed class Param
{
    public string Name; public byte Status; public TI Type; public object Value; public int Ordinal;
    public bool Output => (Status & 1) != 0;
    public string Bare => Name.TrimStart('@');
}

sealed class Session
{
    static int _seq;
    readonly int id = Interlocked.Increment(ref _seq);
    readonly TcpClient tcp;
    readonly NetworkStream ns;
    readonly string myCs;
    readonly Buf o = new();
    readonly Channel<Msg> inbox = Channel.CreateUnbounded<Msg>();
    readonly Ctx ctx = new();
    MySqlConnection my;
    int packetSize = 4096;
    byte packetId;
    long tranId = 0x1000, curTran;            // curTran != 0 while a transaction is open
    string tranName = "";
    (string table, bool keepNulls)? bulk;      // set by "insert bulk", used by the following BULK_LOAD
    volatile CancellationTokenSource cts = new();
    CancellationToken Ct => cts.Token;
    string note = "";                          // what the request did, for the log line

    const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
    const int MORE = 0x1, ERROR = 0x2, COUNT = 0x10, ATTN = 0x20;

    public Session(TcpClient tcp, string myCs) { this.tcp = tcp; ns = tcp.GetStream(); this.myCs = myCs; }

    // ------------------------------------------------------------------ transport

    async Task<bool> ReadExact(byte[] b)
    {
        for (int n = 0; n < b.Length;)
        {
            int k = await ns.ReadAsync(b.AsMemory(n));
            if (k == 0) return false;
            n += k;
        }
        return true;
    }

    /// <summary>Reads packets, joins them into messages, and signals attention at once so a running query can be cancelled.</summary>
    async Task ReadLoop()
    {
        try
        {
            var hdr = new byte[8];
            while (true)
            {
                Msg m = null; var body = new MemoryStream();
                do
                {
                    if (!await ReadExact(hdr)) return;
                    int len = hdr[2] << 8 | hdr[3];
                    if (len < 8) return;
                    var data = new byte[len - 8];
                    if (!await ReadExact(data)) return;
                    m ??= new Msg { Type = hdr[0], Status = hdr[1] };
                    body.Write(data);
                } while ((hdr[1] & 1) == 0);
                if ((hdr[1] & 2) != 0) continue;                   // "ignore this event": the client abandoned the message
                m.Data = body.ToArray();
                if (m.Type == 6) { try { cts.Cancel(); } catch (ObjectDisposedException) { } }
                await inbox.Writer.WriteAsync(m);
            }
        }
        catch (Exception) { }
        finally { inbox.Writer.TryComplete(); }
    }

    /// <summary>Sends the buffered response in packets of the negotiated size; keeps a partial tail unless final.</summary>
    async Task SendPackets(bool final)
    {
        int pay = packetSize - 8, off = 0;
        while (true)
        {
            int rem = o.Len - off;
            if (!final && rem <= pay) break;
            int n = Math.Min(rem, pay);
            bool last = final && n == rem;
            var pk = new byte[n + 8];
            pk[0] = 4; pk[1] = (byte)(last ? 1 : 0); pk[2] = (byte)((n + 8) >> 8); pk[3] = (byte)(n + 8);
            pk[4] = (byte)(id >> 8); pk[5] = (byte)id; pk[6] = ++packetId;
            Buffer.BlockCopy(o.B, off, pk, 8, n);
            await ns.WriteAsync(pk);
            off += n;
            if (last) break;
        }
        o.Consume(off);
        if (final) packetId = 0;
    }

    async Task MaybeFlush() { if (o.Len > 4 * packetSize) await SendPackets(false); }

    // ------------------------------------------------------------------ tokens

    void Done(byte tok, int status, int curCmd, long count) => o.U8(tok).U16(status).U16(curCmd).U64((ulong)Math.Max(0, count));

    void EnvChange(int type, string nv, string ov) { o.U8(0xE3); int m = o.Mark(); o.U8(type).BStr(nv).BStr(ov); o.Patch(m); }

    void EnvChange(int type, byte[] nv, byte[] ov) { o.U8(0xE3); int m = o.Mark(); o.U8(type).U8(nv.Length).Raw(nv).U8(ov.Length).Raw(ov); o.Patch(m); }

    void Error(int number, string text, int cls = 16)
    {
        o.U8(0xAA); int m = o.Mark();
        o.U32(number).U8(1).U8(cls).UsStr(text).BStr("mariadb").BStr("").U32(1);
        o.Patch(m);
        note += $" ERROR {number}: {text}";
    }

    // ------------------------------------------------------------------ session

    public async Task Run()
    {
        _ = ReadLoop();
        Program.Log(id, "CONNECT", tcp.Client.RemoteEndPoint?.ToString() ?? "");
        try
        {
            await foreach (var m in inbox.Reader.ReadAllAsync())
            {
                var sw = Stopwatch.StartNew();
                note = "";
                string kind = m.Type switch { 18 => "PRELOGIN", 16 => "LOGIN", 1 => "BATCH", 3 => "RPC", 14 => "TRAN", 7 => "BULKLOAD", 6 => "ATTENTION", _ => $"TYPE{m.Type}" };
                if (cts.IsCancellationRequested && m.Type != 6) { cts.Dispose(); cts = new(); }
                int size = packetSize;
                try
                {
                    if ((m.Status & 0x08) != 0 && my != null) await ResetSession((m.Status & 0x10) != 0);
                    switch (m.Type)
                    {
                        case 18: Prelogin(); break;
                        case 16: await Login(m); break;
                        case 1: await Batch(m); break;
                        case 3: await Rpc(m); break;
                        case 14: await TranRequest(m); break;
                        case 7: await BulkLoad(m); break;
                        case 6: Done(DONE, ATTN, 0, 0); cts.Dispose(); cts = new(); break;
                        default: Error(4002, $"TDS message type {m.Type} is not supported by the stand-in", 20); Done(DONE, ERROR, 0, 0); break;
                    }
                }
                catch (Exception ex) when (ex is not IOException)
                {
                    // MariaDB error numbers reach the client unchanged, so they differ from SQL
                    // Server's numbers for the same fault. A duplicate key is 1062 here but 2627
                    // or 2601 from SQL Server, and any other exception becomes 50000.
                    Error(ex is MySqlException me ? me.Number : 50000, ex.Message);
                    Done(DONE, ERROR, 0, 0);
                }
                if (m.Type == 16) { int ps = packetSize; packetSize = size; await SendPackets(true); packetSize = ps; }
                else await SendPackets(true);
                Program.Log(id, kind, $"{sw.ElapsedMilliseconds}ms{note}");
            }
        }
        catch (Exception ex) { Program.Log(id, "DROP", ex.GetType().Name + ": " + ex.Message); }
        finally
        {
            if (my != null) await my.DisposeAsync();
            tcp.Close();
            Program.Log(id, "CLOSE", "");
        }
    }

    /// <summary>A pooled client connection is being reused: end an open transaction (unless asked to keep it) and forget session state.</summary>
    async Task ResetSession(bool keepTran)
    {
        if (keepTran) return;
        if (curTran != 0) await Sql("ROLLBACK");
        curTran = 0;
        ctx.FmtOnly = false;
        bulk = null;
        note += " (reset)";
    }

    void Prelogin()
    {
        // options: VERSION, ENCRYPTION (2 = not supported), INSTOPT, MARS; then the terminator and the data.
        byte[][] data = { new byte[] { 14, 0, 0x03, 0xE8, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] tokens = { 0, 1, 2, 4 };
        int off = tokens.Length * 5 + 1;
        for (int i = 0; i < tokens.Length; i++)
        {
            o.U8(tokens[i]).U8(off >> 8).U8(off).U8(0).U8(data[i].Length);
            off += data[i].Length;
        }
        o.U8(0xFF);
        foreach (var d in data) o.Raw(d);
    }

    async Task Login(Msg m)
    {
        var d = m.Data;
        // The user name and password are never checked: the login fails only when MariaDB cannot
        // be opened, while SQL Server rejects bad credentials. An unknown database is not refused
        // either; its name is only stored in ctx.Catalog, and the MariaDB connection keeps the
        // database from its connection string.
        string Field(int at) { int ib = d[at] | d[at + 1] << 8, cch = d[at + 2] | d[at + 3] << 8; return Encoding.Unicode.GetString(d, ib, cch * 2); }
        int ps = (int)BitConverter.ToUInt32(d, 8);
        string user = Field(40), app = Field(48), db = Field(68);
        try
        {
            my = new MySqlConnection(myCs);
            await my.OpenAsync();
        }
        catch (Exception ex)
        {
            my = null;
            Error(18456, $"Login failed for user '{user}': MariaDB is not reachable ({ex.Message})", 14);
            Done(DONE, ERROR, 0, 0);
            return;
        }
        ctx.Catalog = db.Length > 0 ? db : my.Database;
        packetSize = ps is >= 512 and <= 32767 ? ps : 4096;
        EnvChange(1, ctx.Catalog, "master");
        EnvChange(7, TI.DefaultColl, Array.Empty<byte>());
        EnvChange(2, "us_english", "");
        o.U8(0xAD); int mk = o.Mark();
        o.U8(1).Raw(new byte[] { 0x74, 0, 0, 4 }).BStr("Microsoft SQL Server").Raw(new byte[] { 14, 0, 0x03, 0xE8 });
        o.Patch(mk);
        EnvChange(4, packetSize.ToString(), "4096");
        Done(DONE, 0, 0, 0);
        note = $" user={user} app={app} db={ctx.Catalog} packet={packetSize}";
    }

    // ------------------------------------------------------------------ running SQL on MariaDB

    async Task<int> Sql(string sql)
    {
        await using var cmd = new MySqlCommand(sql, my);
        return await cmd.ExecuteNonQueryAsync(Ct);
    }

    /// <summary>Runs SQL on MariaDB and streams every result set as COLMETADATA + ROWs + DONE(INPROC).
    /// Returns the rows affected (-1 if none) or null after an error token was written.</summary>
    async Task<long?> Run(string sql, List<MySqlParameter> ps, byte doneTok)
    {
        note += " | " + sql;
        if (string.IsNullOrWhiteSpace(sql)) return -1;
        try
        {
            await using var cmd = new MySqlCommand(sql, my) { CommandTimeout = 0 };
            if (ps != null) cmd.Parameters.AddRange(ps.ToArray());
            await using var rd = await cmd.ExecuteReaderAsync(Ct);
            do
            {
                if (rd.FieldCount > 0) await ResultSet(rd, doneTok);
            } while (await rd.NextResultAsync(Ct));
            return rd.RecordsAffected;
        }
        catch (MySqlException ex) { Error(ex.Number, ex.Message); }
        catch (OperationCanceledException) { Error(3621, "The statement has been terminated (attention)."); }
        return null;
    }

    async Task ResultSet(MySqlDataReader rd, byte doneTok)
    {
        var cols = await rd.GetColumnSchemaAsync();
        var types = cols.Select(Column).ToArray();
        o.U8(0x81).U16(cols.Count);
        for (int i = 0; i < cols.Count; i++)
        {
            // Every column is flagged nullable: SqlClient reads a NOT NULL column in the fixed-length wire form
            // (INT4 rather than INTN), and MariaDB's NOT NULL flag is not trusted enough to drop the length prefix.
            int flags = 0x0004 | 1 | (cols[i].IsAutoIncrement == true ? 0x10 : 0);
            o.U32(0).U16(flags);
            types[i].Write(o);
            o.BStr(cols[i].ColumnName);
        }
        long rows = 0;
        while (await rd.ReadAsync(Ct))
        {
            int mark = o.Len;
            o.U8(0xD1);
            for (int i = 0; i < types.Length; i++)
            {
                object v;
                try { v = rd.GetValue(i); } catch (Exception) { v = DBNull.Value; }    // e.g. dates MariaDB stores but .NET cannot hold
                try { types[i].WriteValue(o, v); }
                catch (Exception) { o.Len = mark; throw; }                             // never leave half a row behind
            }
            rows++;
            await MaybeFlush();
        }
        Done(doneTok, MORE | COUNT, 0xC1, rows);
        note += $" [{rows} rows]";
    }

    /// <summary>The nullable TDS type a MariaDB column is sent as.</summary>
    static TI Column(System.Data.Common.DbColumn col)
    {
        var c = (MySqlDbColumn)col;
        var t = c.DataType;
        int size = c.ColumnSize ?? 0;
        if (t == typeof(bool) || (c.ProviderType == MySqlDbType.Bit && size == 1)) return new TI { T = TI.BITN, Len = 1 };
        if (t == typeof(byte)) return new TI { T = TI.INTN, Len = 1 };
        if (t == typeof(sbyte) || t == typeof(short)) return new TI { T = TI.INTN, Len = 2 };
        if (t == typeof(ushort) || t == typeof(int)) return new TI { T = TI.INTN, Len = 4 };
        if (t == typeof(uint) || t == typeof(long)) return new TI { T = TI.INTN, Len = 8 };
        if (t == typeof(ulong)) return new TI { T = TI.DECN, Len = 17, Prec = 20 };
        if (t == typeof(float)) return new TI { T = TI.FLTN, Len = 4 };
        if (t == typeof(double)) return new TI { T = TI.FLTN, Len = 8 };
        if (t == typeof(decimal))
        {
            int p = Math.Clamp(c.NumericPrecision ?? 38, 1, 38), s = Math.Clamp(c.NumericScale ?? 0, 0, p);
            return new TI { T = TI.DECN, Len = 17, Prec = (byte)p, Scale = (byte)s };   // 17 like SQL Server: SqlBulkCopy always sends 16-byte magnitudes
        }
        if (t == typeof(DateTime))
            return c.ProviderType is MySqlDbType.Date or MySqlDbType.Newdate ? new TI { T = TI.DATE } : new TI { T = TI.DT2, Scale = 7 };
        if (t == typeof(TimeSpan)) return new TI { T = TI.TIME, Scale = 7 };
        if (t == typeof(Guid)) return new TI { T = TI.GUID, Len = 16 };
        if (t == typeof(byte[])) return new TI { T = TI.VARBIN, Len = size is > 0 and <= 8000 ? size : 0xFFFF };
        return new TI { T = TI.NVAR, Len = size is > 0 and <= 4000 ? size * 2 : 0xFFFF, Coll = TI.DefaultColl };
    }

    // ------------------------------------------------------------------ SQL batch

    async Task Batch(Msg m)
    {
        var r = new Rd(m.Data);
        r.SkipHeaders();
        string text = r.Ucs((m.Data.Length - r.P) / 2);
        note = " " + text;
        var target = Tsql.BulkTarget(text);
        if (target != null)
        {
            bulk = target;                 // the rows follow in a BULK_LOAD message
            Done(DONE, 0, 0, 0);
            return;
        }
        ctx.Params = null;
        ctx.TranStmt = false;
        string sql = Tsql.Translate(text, ctx);
        long? n = await Run(sql, null, DONE);
        if (ctx.TranStmt) await TranFromText();
        Done(DONE, n == null ? ERROR : n >= 0 ? COUNT : 0, 0, n ?? 0);
    }

    /// <summary>After BEGIN TRAN / COMMIT / ROLLBACK in batch text, tell the client what MariaDB's transaction state now is.</summary>
    async Task TranFromText()
    {
        await using var cmd = new MySqlCommand("SELECT @@in_transaction", my);
        bool open = Convert.ToInt64(await cmd.ExecuteScalarAsync(Ct)) != 0;
        if (open && curTran == 0) { curTran = ++tranId; EnvChange(8, BitConverter.GetBytes(curTran), Array.Empty<byte>()); }
        else if (!open && curTran != 0) { EnvChange(9, Array.Empty<byte>(), BitConverter.GetBytes(curTran)); curTran = 0; }
    }

    // ------------------------------------------------------------------ RPC

    async Task Rpc(Msg m)
    {
        var r = new Rd(m.Data);
        r.SkipHeaders();
        while (r.More)
        {
            int nl = r.U16(), pid = nl == 0xFFFF ? r.U16() : -1;
            // Of the numbered system procedures, only id 10 runs. SQL Server also accepts others
            // such as sp_prepare and sp_execute, which here end in error 2812.
            string name = pid < 0 ? r.Ucs(nl) : pid == 10 ? "sp_executesql" : $"#procid {pid}";
            r.U16();                                                   // option flags
            var ps = new List<Param>();
            while (r.More && r.B[r.P] is not (0xFF or 0xFE))
            {
                var p = new Param { Name = r.BStr(), Status = r.U8(), Ordinal = ps.Count };
                p.Type = TI.Read(r);
                p.Value = p.Type.ReadValue(r);
                // A parameter flagged to take its default is given NULL, whereas SQL Server uses
                // the default declared by the procedure.
                if ((p.Status & 2) != 0) p.Value = DBNull.Value;     // "use the default"
                ps.Add(p);
            }
            if (r.More) r.P++;                                         // batch separator
            note += $" {name}({string.Join(", ", ps.Select(p => p.Name + (p.Output ? " OUT" : "") + "=" + (p.Value is DBNull ? "NULL" : TI.Str(p.Value))))})";
            string proc = Tsql.LastPart(name);
            long? n;
            var outs = new List<(Param p, object v)>();
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) n = await ExecuteSql(ps, outs);
            else if (name.StartsWith('#')) { Error(2812, $"Could not find stored procedure '{name}'. The stand-in runs only named procedures and sp_executesql."); n = null; }
            else n = await StoredProc(proc, ps, outs);
            if (n != null)
            {
                // The return status is always 0, while SQL Server sends the value set by the
                // procedure's RETURN.
                o.U8(0x79).U32(0);                                     // RETURNSTATUS 0
                foreach (var (p, v) in outs)
                {
                    var ti = p.Type.Nullable();                        // sent back in the type the caller declared
                    int mark = o.Len;
                    try
                    {
                        o.U8(0xAC).U16(p.Ordinal).BStr(p.Name).U8(1).U32(0).U16(1);
                        ti.Write(o);
                        ti.WriteValue(o, v);
                    }
                    catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException or NotSupportedException)
                    {
                        o.Len = mark;
                        Error(245, $"Conversion failed when converting the value of OUTPUT parameter {p.Name} ({TI.Str(v)}): {ex.Message}");
                        n = null;
                        break;
                    }
                }
            }
            Done(DONEPROC, (n == null ? ERROR : n >= 0 ? COUNT : 0) | (r.More ? MORE : 0), 0, n ?? 0);
        }
    }

    /// <summary>CALL proc(...) with arguments matched by name against information_schema.PARAMETERS.</summary>
    async Task<long?> StoredProc(string proc, List<Param> ps, List<(Param, object)> outs)
    {
        var decl = new List<(string name, string mode)>();
        await using (var q = new MySqlCommand("SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS " +
            "WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @n AND ROUTINE_TYPE = 'PROCEDURE' AND ORDINAL_POSITION > 0 ORDER BY ORDINAL_POSITION", my))
        {
            q.Parameters.AddWithValue("@n", proc);
            await using var rd = await q.ExecuteReaderAsync(Ct);
            while (await rd.ReadAsync(Ct)) decl.Add((rd.GetString(0), rd.GetString(1)));
        }
        var mps = new List<MySqlParameter>();
        var sets = new List<string>();
        var args = new List<string>();
        var outVars = new List<(Param p, string var)>();
        string Add(object v) { var n = "@p" + mps.Count; mps.Add(new MySqlParameter(n, v)); return n; }
        if (decl.Count == 0)
            args.AddRange(ps.Select(p => Add(p.Value)));                // unknown procedure or no parameters: MariaDB decides
        else
        {
            foreach (var p in ps)
                if (!decl.Exists(d => d.name.Equals(p.Bare, StringComparison.OrdinalIgnoreCase)))
                {
                    Error(8145, $"{p.Name} is not a parameter for procedure {proc}.");
                    return null;
                }
            for (int i = 0; i < decl.Count; i++)
            {
                var p = ps.Find(x => x.Bare.Equals(decl[i].name, StringComparison.OrdinalIgnoreCase));
                if (decl[i].mode == "IN") { args.Add(p == null ? "NULL" : Add(p.Value)); if (p?.Output == true) outs.Add((p, p.Value)); continue; }
                string v = "@_o" + i;
                sets.Add($"{v} = {(p == null ? "NULL" : Add(p.Value))}");
                args.Add(v);
                if (p?.Output == true) outVars.Add((p, v));
            }
        }
        string sql = (sets.Count > 0 ? "SET " + string.Join(", ", sets) + ";\n" : "") + $"CALL {Tsql.Ident(proc)}({string.Join(", ", args)})";
        long? n = await Run(sql, mps, DONEINPROC);
        if (n != null) await ReadOuts(outVars, outs);
        return n;
    }

    /// <summary>sp_executesql: statement, declarations, then the values; @names in the text become MySqlConnector parameters.</summary>
    async Task<long?> ExecuteSql(List<Param> ps, List<(Param, object)> outs)
    {
        if (ps.Count == 0 || ps[0].Value is not string text) { Error(8144, "sp_executesql needs the statement text."); return null; }
        var mps = new List<MySqlParameter>();
        var sets = new List<string>();
        var outVars = new List<(Param p, string var)>();
        ctx.Params = new();
        for (int i = 2; i < ps.Count; i++)
        {
            string n = "@__p" + (i - 2);
            mps.Add(new MySqlParameter(n, ps[i].Value));
            if (ps[i].Output)
            {
                // OUTPUT parameters live in a user variable that the statement may assign (SET @id = SCOPE_IDENTITY()).
                string v = "@__o" + (i - 2);
                sets.Add($"{v} = {n}");
                outVars.Add((ps[i], v));
                n = v;
            }
            ctx.Params[ps[i].Bare.ToLowerInvariant()] = n;
        }
        ctx.TranStmt = false;
        string sql = Tsql.Translate(text, ctx);
        ctx.Params = null;
        if (sets.Count > 0) sql = "SET " + string.Join(", ", sets) + ";\n" + sql;
        long? r = await Run(sql, mps, DONEINPROC);
        if (ctx.TranStmt) await TranFromText();
        if (r != null) await ReadOuts(outVars, outs);
        return r;
    }

    /// <summary>Reads back the user variables that carry OUTPUT parameters.</summary>
    async Task ReadOuts(List<(Param p, string var)> outVars, List<(Param, object)> outs)
    {
        if (outVars.Count == 0) return;
        await using var cmd = new MySqlCommand("SELECT " + string.Join(", ", outVars.Select(x => x.var)), my);
        await using (var rd = await cmd.ExecuteReaderAsync(Ct))
        {
            await rd.ReadAsync(Ct);
            for (int i = 0; i < outVars.Count; i++) outs.Add((outVars[i].p, rd.GetValue(i)));
        }
        note += " OUT " + string.Join(", ", outs.Select(x => x.Item1.Name + "=" + (x.Item2 is DBNull ? "NULL" : TI.Str(x.Item2))));
    }

    // ------------------------------------------------------------------ transaction manager requests

    async Task TranRequest(Msg m)
    {
        var r = new Rd(m.Data);
        r.SkipHeaders();
        int req = r.U16();
        string Name() { if (!r.More) return ""; int n = r.U8(); return Encoding.Unicode.GetString(r.Bytes(n)); }
        try
        {
            switch (req)
            {
                case 5:                                                                  // begin
                    {
                        int iso = r.More ? r.U8() : 0;
                        tranName = Name();
                        string level = iso switch { 1 => "READ UNCOMMITTED", 2 => "READ COMMITTED", 3 => "REPEATABLE READ", 4 => "SERIALIZABLE", _ => null };
                        if (level != null) await Sql("SET TRANSACTION ISOLATION LEVEL " + level);
                        await Sql("START TRANSACTION");
                        curTran = ++tranId;
                        EnvChange(8, BitConverter.GetBytes(curTran), Array.Empty<byte>());
                        note = $" BEGIN {level}";
                        break;
                    }
                case 7:                                                                  // commit
                    Name();
                    await Sql("COMMIT");
                    EnvChange(9, Array.Empty<byte>(), BitConverter.GetBytes(curTran));
                    curTran = 0;
                    note = " COMMIT";
                    break;
                case 8:                                                                  // rollback (whole, or to a savepoint)
                    {
                        string name = Name();
                        if (name.Length > 0 && name != tranName) { await Sql("ROLLBACK TO SAVEPOINT " + Tsql.Ident(name)); note = " ROLLBACK TO " + name; break; }
                        await Sql("ROLLBACK");
                        EnvChange(10, Array.Empty<byte>(), BitConverter.GetBytes(curTran));
                        curTran = 0;
                        note = " ROLLBACK";
                        break;
                    }
                case 9:                                                                  // save
                    {
                        string name = Name();
                        await Sql("SAVEPOINT " + Tsql.Ident(name));
                        note = " SAVE " + name;
                        break;
                    }
                default:
                    Error(3902, $"Transaction manager request {req} is not supported by the stand-in (distributed transactions are not).");
                    Done(DONE, ERROR, 0, 0);
                    return;
            }
            Done(DONE, 0, 0, 0);
        }
        catch (MySqlException ex) { Error(ex.Number, ex.Message); Done(DONE, ERROR, 0, 0); }
    }

    // ------------------------------------------------------------------ bulk load

    async Task BulkLoad(Msg m)
    {
        var r = new Rd(m.Data);
        if (bulk == null) throw new InvalidOperationException("BULK_LOAD without a preceding INSERT BULK");
        var (table, keepNulls) = bulk.Value;
        bulk = null;
        if (r.U8() != 0x81) throw new InvalidDataException("BULK_LOAD does not start with COLMETADATA");
        int nc = r.U16();
        var types = new TI[nc]; var names = new string[nc];
        for (int i = 0; i < nc; i++)
        {
            r.U32(); r.U16();
            types[i] = TI.Read(r);
            if (types[i].IsLong) r.P += r.U16() * 2;                                   // table name of text/image columns
            names[i] = r.BStr();
        }
        var rows = new List<object[]>();
        while (r.More)
        {
            byte tok = r.U8();
            if (tok is DONE or DONEPROC or DONEINPROC) break;
            if (tok != 0xD1 && tok != 0xD2) throw new InvalidDataException($"unexpected token 0x{tok:X2} in BULK_LOAD");
            byte[] nulls = tok == 0xD2 ? r.Bytes((nc + 7) / 8) : null;
            var row = new object[nc];
            for (int i = 0; i < nc; i++)
            {
                if (types[i].IsLong && (nulls == null || (nulls[i / 8] & (1 << (i % 8))) == 0))
                {
                    int tp = r.U8();
                    if (tp == 0) { row[i] = DBNull.Value; continue; }
                    r.P += tp + 8;                                                      // text pointer and timestamp
                }
                row[i] = nulls != null && (nulls[i / 8] & (1 << (i % 8))) != 0 ? DBNull.Value : types[i].ReadValue(r);
            }
            rows.Add(row);
        }
        string head = $"INSERT INTO {Tsql.Ident(table)} ({string.Join(", ", names.Select(Tsql.Ident))}) VALUES ";
        int per = Math.Max(1, Math.Min(500, 30000 / Math.Max(1, nc)));
        long done = 0;
        note = $" {table}: {rows.Count} rows";
        for (int s = 0; s < rows.Count; s += per)
        {
            var sb = new StringBuilder(head);
            var mps = new List<MySqlParameter>();
            for (int k = s; k < Math.Min(rows.Count, s + per); k++)
            {
                sb.Append(k > s ? ",(" : "(");
                for (int i = 0; i < nc; i++)
                {
                    if (i > 0) sb.Append(',');
                    if (rows[k][i] is DBNull) { sb.Append(keepNulls ? "NULL" : "DEFAULT"); continue; }
                    string pn = "@b" + mps.Count;
                    mps.Add(new MySqlParameter(pn, rows[k][i]));
                    sb.Append(pn);
                }
                sb.Append(')');
            }
            try
            {
                await using var cmd = new MySqlCommand(sb.ToString(), my) { CommandTimeout = 0 };
                cmd.Parameters.AddRange(mps.ToArray());
                done += await cmd.ExecuteNonQueryAsync(Ct);
            }
            catch (MySqlException ex)
            {
                Error(ex.Number, ex.Message);
                Done(DONE, ERROR, 0, 0);
                return;
            }
        }
        Done(DONE, COUNT, 0, done);
    }
}
