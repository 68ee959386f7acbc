// Stand-in for SQL Server (for tests/dev on Linux), not a product component.
// A small TDS 7.4 server that Microsoft.Data.SqlClient can talk to; each database named at login
// is one SQLite file in the data folder, created on first use and then running the init script
// named for it on the command line. T-SQL is translated to SQLite's SQL (see Translator.cs) and
// run by SQLite; procedures are stored and interpreted by the stand-in (see Engine.cs).
//
// Transactions: SqlTransaction begin/commit/rollback are acknowledged but every statement runs in
// its own commit (a rollback undoes nothing); other connections see each change at once.
// Errors: the first failing statement ends its batch or procedure (as with XACT_ABORT ON).
// Not supported (an error says so): UPDATE/DELETE ... FROM joins, APPLY, MERGE, OUTPUT, cursors,
// temp tables and table variables, TRY/CATCH, dynamic SQL, CREATE FUNCTION/TRIGGER, ALTER, output
// parameters, sys.* views. Dates are kept as 'yyyy-MM-dd HH:mm:ss.fff' text.
//
// Usage: dotnet run --project stubs/SqlServer -c Release -- --port 1433 --data <folder>
//            [--log] LanneVia=src/Database/LanneVia.sql [OtherDb=path/to/init.sql ...]
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

static class Program
{
    public static string DataDir = "data";
    public static bool Log;
    public static readonly Dictionary<string, string> InitScripts = new(StringComparer.OrdinalIgnoreCase);

    static int Main(string[] args)
    {
        int port = 1433;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--data") DataDir = args[++i];
            else if (args[i] == "--log") Log = true;
            else if (args[i].Contains('=')) { var p = args[i].Split('=', 2); InitScripts[p[0]] = Path.GetFullPath(p[1]); }
            else { Console.Error.WriteLine($"unknown argument {args[i]}"); return 2; }
        }
        Directory.CreateDirectory(DataDir);
        SQLitePCL.Batteries_V2.Init();
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"listening on 127.0.0.1:{port}");
        Console.Out.Flush();
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>A SQL Server error sent back as an ERROR token (the client raises SqlException).</summary>
sealed class SqlError(int number, string message) : Exception(message)
{
    public int Number = number;
}

/// <summary>One client connection.</summary>
sealed class Session(TcpClient client)
{
    readonly TdsStream ts = new(client.GetStream());
    Engine engine;
    long txCounter;
    byte[] tx = Array.Empty<byte>();

    public void Run()
    {
        try
        {
            while (ts.Read(out byte type, out byte status, out byte[] data))
            {
                var w = new TokenWriter();
                if ((status & 0x08) != 0) { w.EnvChangeBytes(18, Array.Empty<byte>(), Array.Empty<byte>()); if (engine != null) engine.NoCount = false; }
                switch (type)
                {
                    case 18: ts.Send(4, Prelogin()); continue;
                    case 16: Login(data, w); break;
                    case 1: Batch(data, w); break;
                    case 3: Rpc(data, w); break;
                    case 14: Transaction(data, w); break;
                    case 6: w.Done(TokenWriter.DONE, 0x20, 0, 0); break;
                    default: w.Error(40000, $"The stand-in does not handle TDS message type {type}."); w.Done(TokenWriter.DONE, 2, 0, 0); break;
                }
                ts.Send(4, w.ToArray());
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine($"session error: {e}"); }
        finally { engine?.Dispose(); client.Close(); }
    }

    static byte[] Prelogin()
    {
        // VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID (empty), MARS (off), terminator.
        var opts = new (byte tok, byte[] val)[] { (0, new byte[] { 16, 0, 0x10, 0x7A, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }), (3, Array.Empty<byte>()), (4, new byte[] { 0 }) };
        var ms = new MemoryStream(); int off = opts.Length * 5 + 1;
        foreach (var (tok, val) in opts) { ms.WriteByte(tok); ms.WriteByte((byte)(off >> 8)); ms.WriteByte((byte)off); ms.WriteByte(0); ms.WriteByte((byte)val.Length); off += val.Length; }
        ms.WriteByte(0xFF);
        foreach (var (_, val) in opts) ms.Write(val);
        return ms.ToArray();
    }

    void Login(byte[] d, TokenWriter w)
    {
        string db = TdsReader.LoginDatabase(d);
        if (string.IsNullOrEmpty(db)) db = "master";
        int size = TdsReader.LoginPacketSize(d);
        if (size < 512 || size > 32767) size = 4096;
        try { engine = new Engine(Db.Get(db)); }
        catch (Exception e)
        {
            w.Error(4060, $"Cannot open database \"{db}\" requested by the login. {e.Message}", cls: 11);
            w.Done(TokenWriter.DONE, 2, 0, 0);
            return;
        }
        w.EnvChange(1, db, "master");
        w.EnvChangeBytes(7, TokenWriter.Collation, Array.Empty<byte>());
        w.LoginAck();
        w.EnvChange(4, size.ToString(), "4096");
        w.Done(TokenWriter.DONE, 0, 0, 0);
        ts.PacketSize = size;
    }

    void Batch(byte[] d, TokenWriter w)
    {
        var r = new TdsReader(d); r.SkipAllHeaders();
        string sql = r.Rest();
        if (Program.Log) Console.Error.WriteLine($"[{engine?.Db.Name}] batch: {sql}");
        var o = new Output(w, false);
        try { engine.RunBatch(sql, new Dictionary<string, Var>(), o); o.Finish(0, null); }
        catch (Exception e) { o.Finish(0, e); }
    }

    void Rpc(byte[] d, TokenWriter w)
    {
        var r = new TdsReader(d); r.SkipAllHeaders();
        var o = new Output(w, true);
        int status = 0;
        try
        {
            int len = r.U16();
            string name = len == 0xFFFF ? ProcIdName(r.U16()) : r.Ucs2(len);
            r.U16(); // option flags
            var args = new List<(string name, object value, string type)>();
            while (!r.End) { if (d[r.Pos] is 0x80 or 0xFF or 0xFE) break; args.Add(r.Param()); }
            if (Program.Log) Console.Error.WriteLine($"[{engine.Db.Name}] rpc {name}: " + string.Join(", ", args.Select(a => $"{a.name}={a.value}")));
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                if (args.Count == 0) throw new SqlError(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
                var vars = new Dictionary<string, Var>();
                foreach (var a in args.Skip(2)) vars[Engine.VarKey(a.name)] = new Var(a.type, Engine.ToDb(a.value));
                engine.RunBatch(args[0].value?.ToString() ?? "", vars, o);
            }
            else status = engine.CallProc(name, args.Select(a => (a.name, a.value)).ToList(), o);
            o.Finish(status, null);
        }
        catch (Exception e) { o.Finish(status, e); }
    }

    static string ProcIdName(int id) => id switch { 10 => "sp_executesql", _ => throw new SqlError(2812, $"The stand-in does not support system procedure id {id}.") };

    void Transaction(byte[] d, TokenWriter w)
    {
        var r = new TdsReader(d); r.SkipAllHeaders();
        int req = r.U16();
        if (Program.Log) Console.Error.WriteLine($"[{engine?.Db.Name}] transaction request {req}");
        if (req == 5) { tx = BitConverter.GetBytes(++txCounter); w.EnvChangeBytes(8, tx, Array.Empty<byte>()); }
        else if (req is 7 or 8) { w.EnvChangeBytes((byte)(req == 7 ? 9 : 10), Array.Empty<byte>(), tx); tx = Array.Empty<byte>(); }
        w.Done(TokenWriter.DONE, 0, 0, 0);
    }
}

/// <summary>Where a request's results go: result sets, row counts, the closing DONE or an error.</summary>
sealed class Output(TokenWriter w, bool rpc)
{
    public TokenWriter W = w;
    public bool NoCount; // SET NOCOUNT ON: DONE tokens carry no row count
    byte Token => rpc ? TokenWriter.DONEINPROC : TokenWriter.DONE;

    public void Rows(List<Col> cols, List<object[]> rows)
    {
        W.ColMetadata(cols);
        foreach (var r in rows) W.Row(cols, r);
        W.Done(Token, NoCount ? 1 : 0x11, 0xC1, NoCount ? 0 : rows.Count);
    }
    public void Count(int curCmd, long n) => W.Done(Token, NoCount ? 1 : 0x11, curCmd, NoCount ? 0 : n);

    public void Finish(int status, Exception e)
    {
        if (e != null)
        {
            var (num, msg) = Engine.ErrorOf(e);
            Console.Error.WriteLine($"error {num}: {msg}");
            W.Error(num, msg);
        }
        if (rpc) { if (e == null) W.ReturnStatus(status); W.Done(TokenWriter.DONEPROC, e == null ? 0 : 2, 0, 0); }
        else W.Done(TokenWriter.DONE, e == null ? 0 : 2, 0, 0);
    }
}
