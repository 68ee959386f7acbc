// Stand-in for SQL Server (for tests/dev on Linux): runs T-SQL batches and stored procedures on SQLite.
// Batches are parsed with ScriptDom; DML and SELECT statements are translated (Translator.cs) and run
// by SQLite one at a time (each in its own commit, under a per-database lock); DECLARE/SET/IF/WHILE/
// RETURN/EXEC are interpreted here; DDL creates SQLite objects and fills INFORMATION_SCHEMA tables.
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

sealed class Var(string type, object value)
{
    public string Type = type; public object Value = value;
}

/// <summary>One database: a SQLite file, its lock and its parsed-procedure cache.</summary>
sealed class Db
{
    public string Name, File;
    public readonly object Lock = new();
    static readonly Dictionary<string, Db> all = new(StringComparer.OrdinalIgnoreCase);

    public static Db Get(string name)
    {
        Db db;
        lock (all)
        {
            if (!all.TryGetValue(name, out db))
            {
                var file = Path.Combine(Program.DataDir, name + ".db");
                var existing = Directory.GetFiles(Program.DataDir, "*.db").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase));
                all[name] = db = new Db { Name = name, File = existing ?? file };
                if (existing == null) db.Create();
            }
        }
        return db;
    }

    void Create()
    {
        using var e = new Engine(this);
        e.Exec("PRAGMA journal_mode=WAL");
        foreach (var (t, cols) in Catalog)
            e.Exec($"CREATE TABLE \"INFORMATION_SCHEMA.{t}\" ({string.Join(", ", cols.Split(' ').Select(c => c.EndsWith("#") ? $"\"{c.TrimEnd('#')}\" int" : $"\"{c}\" nvarchar(4000) COLLATE NOCASE"))})");
        // Full definitions of views and procedures (INFORMATION_SCHEMA keeps their first 4000 characters).
        e.Exec("CREATE TABLE \"sys.sql_modules\" (object_id integer primary key, schema_name text COLLATE NOCASE, name text COLLATE NOCASE, definition text)");
        foreach (var s in new[] { "dbo", "INFORMATION_SCHEMA", "sys", "guest" })
            e.Exec("INSERT INTO \"INFORMATION_SCHEMA.SCHEMATA\" VALUES (@p0, @p1, 'dbo')", Name, s);
        if (!Program.InitScripts.TryGetValue(Name, out var script)) return;
        if (!System.IO.File.Exists(script)) { Console.Error.WriteLine($"init script {script} for {Name} not found"); return; }
        var text = System.IO.File.ReadAllText(script);
        var batches = Regex.Split(text, @"^[ \t]*GO[ \t]*(?:--[^\n]*)?\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        int line = 1, errors = 0;
        foreach (var b in batches)
        {
            try { e.RunBatch(b, new Dictionary<string, Var>(), null); }
            catch (Exception ex) { errors++; Console.Error.WriteLine($"{script}: batch at line {line}: {Engine.ErrorOf(ex).msg}"); }
            line += b.Count(c => c == '\n');
        }
        errors += e.CheckProcedures();
        Console.Error.WriteLine($"database {Name} created from {script}: {batches.Length} batches, {errors} errors");
    }

    // INFORMATION_SCHEMA views as real tables (column names ending in # are int).
    static readonly (string, string)[] Catalog =
    {
        ("SCHEMATA", "CATALOG_NAME SCHEMA_NAME SCHEMA_OWNER"),
        ("TABLES", "TABLE_CATALOG TABLE_SCHEMA TABLE_NAME TABLE_TYPE"),
        ("COLUMNS", "TABLE_CATALOG TABLE_SCHEMA TABLE_NAME COLUMN_NAME ORDINAL_POSITION# COLUMN_DEFAULT IS_NULLABLE DATA_TYPE CHARACTER_MAXIMUM_LENGTH# NUMERIC_PRECISION# NUMERIC_SCALE#"),
        ("VIEWS", "TABLE_CATALOG TABLE_SCHEMA TABLE_NAME VIEW_DEFINITION CHECK_OPTION IS_UPDATABLE"),
        ("ROUTINES", "SPECIFIC_CATALOG SPECIFIC_SCHEMA SPECIFIC_NAME ROUTINE_CATALOG ROUTINE_SCHEMA ROUTINE_NAME ROUTINE_TYPE ROUTINE_BODY ROUTINE_DEFINITION"),
        ("PARAMETERS", "SPECIFIC_CATALOG SPECIFIC_SCHEMA SPECIFIC_NAME ORDINAL_POSITION# PARAMETER_MODE PARAMETER_NAME DATA_TYPE"),
        ("TABLE_CONSTRAINTS", "CONSTRAINT_CATALOG CONSTRAINT_SCHEMA CONSTRAINT_NAME TABLE_CATALOG TABLE_SCHEMA TABLE_NAME CONSTRAINT_TYPE IS_DEFERRABLE INITIALLY_DEFERRED"),
        ("CONSTRAINT_COLUMN_USAGE", "TABLE_CATALOG TABLE_SCHEMA TABLE_NAME COLUMN_NAME CONSTRAINT_CATALOG CONSTRAINT_SCHEMA CONSTRAINT_NAME"),
        ("KEY_COLUMN_USAGE", "CONSTRAINT_CATALOG CONSTRAINT_SCHEMA CONSTRAINT_NAME TABLE_CATALOG TABLE_SCHEMA TABLE_NAME COLUMN_NAME ORDINAL_POSITION#"),
    };
}

/// <summary>Executes T-SQL for one connection (one SQLite connection of its own).</summary>
sealed partial class Engine : IDisposable
{
    public readonly Db Db;
    public bool NoCount;
    readonly SqliteConnection c;
    sealed class Ctx { public Dictionary<string, Var> Vars; public Output Out; public string Proc; public int Depth; }
    sealed class Parsed { public TSqlScript Script; public string Text; }
    static readonly Dictionary<string, Parsed> parseCache = new();
    static readonly ConditionalWeakTable<TSqlFragment, Translated> trCache = new();

    public Engine(Db db)
    {
        Db = db;
        c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = db.File, Pooling = false, DefaultTimeout = 60 }.ToString());
        c.Open();
        Exec("PRAGMA foreign_keys=ON; PRAGMA busy_timeout=30000; PRAGMA synchronous=NORMAL; PRAGMA trusted_schema=ON; PRAGMA case_sensitive_like=OFF");
        Functions.Register(c);
        c.CreateFunction("object_id", (string n) => n == null ? null : Rows("SELECT object_id FROM \"sys.sql_modules\" WHERE schema_name = @p0 AND name = @p1", SplitName(n).schema, SplitName(n).name).FirstOrDefault()?[0]);
        c.CreateFunction("object_definition", (object id) => Rows("SELECT definition FROM \"sys.sql_modules\" WHERE object_id = @p0", id).FirstOrDefault()?[0]);
        c.CreateFunction("quotename", (string s) => s == null ? null : "[" + s.Replace("]", "]]") + "]");
    }
    public void Dispose() => c.Dispose();

    // ---------- SQLite access ----------
    public static string VarKey(string name) => name.TrimStart('@').ToLowerInvariant();

    public static object ToDb(object v) => v switch
    {
        null or DBNull => null,
        bool b => b ? 1L : 0L,
        DateTime d => Functions.Fmt(d),
        decimal m => (double)m,
        int or short or byte or uint or ushort or sbyte => Convert.ToInt64(v),
        float f => (double)f,
        Guid g => g.ToString().ToUpperInvariant(),
        _ => v,
    };

    SqliteCommand Cmd(string sql, IEnumerable<(string, object)> ps)
    {
        var cmd = c.CreateCommand(); cmd.CommandText = sql;
        foreach (var (n, v) in ps) cmd.Parameters.AddWithValue("@" + n, ToDb(v) ?? DBNull.Value);
        return cmd;
    }

    /// <summary>Internal SQL with positional values @p0, @p1, ...</summary>
    public int Exec(string sql, params object[] vals)
    {
        lock (Db.Lock) { using var cmd = Cmd(sql, vals.Select((v, i) => ("p" + i, v))); return cmd.ExecuteNonQuery(); }
    }
    List<object[]> Rows(string sql, params object[] vals) => Query(sql, vals.Select((v, i) => ("p" + i, v)), out _, out _);

    List<object[]> Query(string sql, IEnumerable<(string, object)> ps, out string[] names, out string[] decl)
    {
        lock (Db.Lock)
        {
            using var cmd = Cmd(sql, ps);
            using var r = cmd.ExecuteReader();
            int n = r.FieldCount;
            names = new string[n]; decl = new string[n];
            var rows = new List<object[]>();
            for (int i = 0; i < n; i++) names[i] = r.GetName(i);
            bool first = true;
            while (r.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                if (first) { for (int i = 0; i < n; i++) decl[i] = DeclType(r, i); first = false; }
                rows.Add(row);
            }
            if (first) for (int i = 0; i < n; i++) decl[i] = DeclType(r, i);
            return rows;
        }
    }
    static string DeclType(SqliteDataReader r, int i) { try { return r.GetDataTypeName(i); } catch { return ""; } }

    List<(string, object)> Bind(Translated t, Ctx ctx)
    {
        var ps = new List<(string, object)>();
        foreach (var v in t.Vars)
        {
            if (!ctx.Vars.TryGetValue(v, out var var)) throw new SqlError(137, $"Must declare the scalar variable \"@{v}\".");
            ps.Add((v, var.Value));
        }
        return ps;
    }

    // ---------- batches and statements ----------
    Parsed Parse(string text)
    {
        lock (parseCache) if (parseCache.TryGetValue(text, out var p)) return p;
        var parser = new TSql160Parser(true);
        var script = (TSqlScript)parser.Parse(new StringReader(text), out var errors);
        if (errors.Count > 0)
            throw new SqlError(102, string.Join("; ", errors.Take(3).Select(e => $"Incorrect syntax (line {e.Line}): {e.Message}")));
        var parsed = new Parsed { Script = script, Text = text };
        lock (parseCache) { if (parseCache.Count > 2000) parseCache.Clear(); parseCache[text] = parsed; }
        return parsed;
    }

    public void RunBatch(string sql, Dictionary<string, Var> vars, Output o)
    {
        var p = Parse(sql);
        if (o != null) o.NoCount = NoCount;
        var ctx = new Ctx { Vars = vars, Out = o };
        foreach (var b in p.Script.Batches)
            if (RunList(b.Statements, ctx, p.Text) != null) break;
    }

    /// <summary>Runs statements; returns the status of a RETURN, else null.</summary>
    int? RunList(IList<TSqlStatement> list, Ctx ctx, string text)
    {
        foreach (var st in list) { var r = Run(st, ctx, text); if (r != null) return r; }
        return null;
    }

    Translated Tr(TSqlFragment f) => trCache.GetValue(f, Translator.Translate);

    int? Run(TSqlStatement st, Ctx ctx, string text)
    {
        switch (st)
        {
            case SelectStatement s: Select(s, ctx); return null;
            case InsertStatement or UpdateStatement or DeleteStatement:
                {
                    var t = Tr(st);
                    long n;
                    lock (Db.Lock) { using var cmd = Cmd(t.Sql, Bind(t, ctx)); n = cmd.ExecuteNonQuery(); }
                    ctx.Out?.Count(st is InsertStatement ? 0xC3 : st is DeleteStatement ? 0xC4 : 0xC5, n);
                    return null;
                }
            case DeclareVariableStatement d:
                foreach (var e in d.Declarations)
                {
                    var type = TypeText(e.DataType);
                    ctx.Vars[VarKey(e.VariableName.Value)] = new Var(type, e.Value == null ? null : Coerce(Eval(e.Value, ctx), type));
                }
                return null;
            case SetVariableStatement sv:
                {
                    var key = VarKey(sv.Variable.Name);
                    if (!ctx.Vars.TryGetValue(key, out var v)) throw new SqlError(137, $"Must declare the scalar variable \"{sv.Variable.Name}\".");
                    var val = Eval(sv.Expression, ctx);
                    if (sv.AssignmentKind == AssignmentKind.AddEquals) val = Functions.Add(v.Value, val);
                    v.Value = Coerce(val, v.Type);
                    return null;
                }
            case IfStatement i:
                if (Pred(i.Predicate, ctx)) return Run(i.ThenStatement, ctx, text);
                return i.ElseStatement == null ? null : Run(i.ElseStatement, ctx, text);
            case WhileStatement w:
                for (int guard = 0; Pred(w.Predicate, ctx); guard++)
                {
                    // WHILE gives up with error 50000 once a loop passes about a million
                    // iterations. SQL Server has no such iteration limit and runs the loop until
                    // its predicate is false.
                    if (guard > 1_000_000) throw new SqlError(50000, "WHILE loop runs too long in the stand-in.");
                    var r = Run(w.Statement, ctx, text); if (r != null) return r;
                }
                return null;
            case BeginEndBlockStatement be: return RunList(be.StatementList.Statements, ctx, text);
            case ReturnStatement rs: return rs.Expression == null ? 0 : Convert.ToInt32(Eval(rs.Expression, ctx) ?? 0L);
            case ExecuteStatement ex: Execute(ex, ctx); return null;
            case RaiseErrorStatement re:
                {
                    int sev = Convert.ToInt32(Eval(re.SecondParameter, ctx) ?? 0L);
                    var msg = Convert.ToString(Eval(re.FirstParameter, ctx), CultureInfo.InvariantCulture);
                    // The message is used as written: no printf-style substitution, and the state
                    // argument is ignored. Severity below 11 produces no message at all. Severity
                    // 11 or higher throws and ends the run, whereas SQL Server, outside TRY, sends
                    // the error and goes on with the next statement.
                    if (sev >= 11) throw new SqlError(50000, msg);
                    return null;
                }
            case ThrowStatement th:
                throw new SqlError(th.ErrorNumber == null ? 50000 : Convert.ToInt32(Eval(th.ErrorNumber, ctx)), Convert.ToString(Eval(th.Message, ctx), CultureInfo.InvariantCulture));
            case PredicateSetStatement ps when ps.Options.HasFlag(SetOptions.NoCount):
                if (ctx.Out != null) ctx.Out.NoCount = ps.IsOn;
                if (ctx.Proc == null) NoCount = ps.IsOn;
                return null;
            // PRINT, transactions, USE, CREATE DATABASE and these SET statements are accepted but
            // do nothing. BEGIN TRAN and ROLLBACK undo nothing here, since each statement has
            // already committed on its own, unlike in SQL Server.
            case PrintStatement or PredicateSetStatement or SetIdentityInsertStatement or SetRowCountStatement or SetTransactionIsolationLevelStatement
                or SetOnOffStatement or TransactionStatement or UseStatement or CreateDatabaseStatement or SetCommandStatement:
                return null;
            case CreateSchemaStatement cs:
                Exec("INSERT INTO \"INFORMATION_SCHEMA.SCHEMATA\" VALUES (@p0, @p1, 'dbo')", Db.Name, cs.Name.Value);
                return RunList(cs.StatementList?.Statements ?? new List<TSqlStatement>(), ctx, text);
            case CreateTableStatement ct: CreateTable(ct); return null;
            case ViewStatementBody cv: CreateView(cv, text); return null;
            case ProcedureStatementBody cp: CreateProc(cp, text); return null;
            case CreateIndexStatement ci: CreateIndex(ci); return null;
            case DropObjectsStatement dr: Drop(dr); return null;
            // Any other statement fails with error 40000, including ones SQL Server runs, such as
            // TRY...CATCH blocks.
            default: throw new SqlError(40000, $"The SQL Server stand-in does not support {st.GetType().Name} statements.");
        }
    }

    void Select(SelectStatement s, Ctx ctx)
    {
        var t = Tr(s);
        var rows = Query(t.Sql, Bind(t, ctx), out var names, out var decl);
        if (t.SetVars.Count > 0)
        {
            if (rows.Count == 0) return;
            var last = rows[^1];
            for (int i = 0; i < t.SetVars.Count; i++)
            {
                if (!ctx.Vars.TryGetValue(t.SetVars[i], out var v)) throw new SqlError(137, $"Must declare the scalar variable \"@{t.SetVars[i]}\".");
                v.Value = Coerce(last[i], v.Type);
            }
            return;
        }
        if (ctx.Out == null) return;
        if (t.ColNames != null && t.ColNames.Count == names.Length) names = t.ColNames.Select((n, i) => n ?? names[i]).ToArray();
        var cols = new List<Col>();
        for (int i = 0; i < names.Length; i++) cols.Add(Typing.Column(names[i], decl[i], rows, i));
        ctx.Out.Rows(cols, rows);
    }

    object Eval(ScalarExpression e, Ctx ctx)
    {
        switch (e)
        {
            case null: return null;
            case NullLiteral: return null;
            case IntegerLiteral i: return long.Parse(i.Value, CultureInfo.InvariantCulture);
            case NumericLiteral nl: return double.Parse(nl.Value, CultureInfo.InvariantCulture);
            case StringLiteral sl: return sl.Value;
            case VariableReference vr:
                return ctx.Vars.TryGetValue(VarKey(vr.Name), out var v) ? v.Value : throw new SqlError(137, $"Must declare the scalar variable \"{vr.Name}\".");
        }
        var t = Tr(e);
        var rows = Query("SELECT " + t.Sql, Bind(t, ctx), out _, out _);
        return rows.Count == 0 ? null : rows[0][0];
    }

    bool Pred(BooleanExpression b, Ctx ctx)
    {
        var t = Tr(b);
        var rows = Query("SELECT CASE WHEN " + t.Sql + " THEN 1 ELSE 0 END", Bind(t, ctx), out _, out _);
        return rows.Count > 0 && Convert.ToInt64(rows[0][0]) == 1;
    }

    // ---------- procedures ----------
    static (string schema, string name) SplitName(string name)
    {
        var parts = Regex.Matches(name, @"\[((?:[^\]]|\]\])*)\]|""([^""]*)""|([^.\[\]""]+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value.Replace("]]", "]") : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value.Trim()).ToList();
        return parts.Count >= 2 ? (parts[^2], parts[^1]) : ("dbo", parts.LastOrDefault() ?? "");
    }

    public int CallProc(string fullName, List<(string name, object value)> args, Output o)
    {
        if (o != null) o.NoCount = NoCount;
        return CallProc(SplitName(fullName), args, o, 0);
    }

    int CallProc((string schema, string name) n, List<(string name, object value)> args, Output o, int depth)
    {
        if (depth > 32) throw new SqlError(217, "Maximum stored procedure nesting level exceeded (limit 32).");
        var rows = Rows("SELECT m.definition FROM \"INFORMATION_SCHEMA.ROUTINES\" r JOIN \"sys.sql_modules\" m ON m.schema_name = r.ROUTINE_SCHEMA AND m.name = r.ROUTINE_NAME WHERE ROUTINE_SCHEMA = @p0 AND ROUTINE_NAME = @p1", n.schema, n.name);
        if (rows.Count == 0) throw new SqlError(2812, $"Could not find stored procedure '{n.schema}.{n.name}'.");
        var p = Parse((string)rows[0][0]);
        var proc = p.Script.Batches.SelectMany(b => b.Statements).OfType<ProcedureStatementBody>().First();
        var vars = new Dictionary<string, Var>();
        var given = new bool[proc.Parameters.Count];
        for (int i = 0; i < args.Count; i++)
        {
            int k = string.IsNullOrEmpty(args[i].name) ? i : proc.Parameters.ToList().FindIndex(pp => VarKey(pp.VariableName.Value) == VarKey(args[i].name));
            if (k < 0 || k >= proc.Parameters.Count)
                throw new SqlError(8144, string.IsNullOrEmpty(args[i].name) ? $"Procedure or function {n.name} has too many arguments specified." : $"{args[i].name} is not a parameter for procedure {n.name}.");
            var pp = proc.Parameters[k]; var type = TypeText(pp.DataType);
            vars[VarKey(pp.VariableName.Value)] = new Var(type, Coerce(ToDb(args[i].value), type));
            given[k] = true;
        }
        var ctx = new Ctx { Vars = vars, Out = o, Proc = n.name, Depth = depth };
        for (int k = 0; k < given.Length; k++)
        {
            if (given[k]) continue;
            var pp = proc.Parameters[k]; var type = TypeText(pp.DataType);
            if (pp.Value == null && pp.Modifier != ParameterModifier.Output)
                throw new SqlError(201, $"Procedure or function '{n.name}' expects parameter '{pp.VariableName.Value}', which was not supplied.");
            vars[VarKey(pp.VariableName.Value)] = new Var(type, Coerce(Eval(pp.Value, ctx), type));
        }
        bool noCount = o?.NoCount ?? false;
        try { return RunList(proc.StatementList?.Statements ?? new List<TSqlStatement>(), ctx, p.Text) ?? 0; }
        finally { if (o != null) o.NoCount = noCount; }
    }

    void Execute(ExecuteStatement ex, Ctx ctx)
    {
        if (ex.ExecuteSpecification.ExecutableEntity is not ExecutableProcedureReference pr || pr.ProcedureReference.ProcedureReference == null)
            throw new SqlError(40000, "The SQL Server stand-in only runs EXEC of a named procedure.");
        var name = pr.ProcedureReference.ProcedureReference.Name;
        var args = pr.Parameters.Select(a => (a.Variable?.Name, Eval(a.ParameterValue, ctx))).ToList();
        int status = CallProc((name.SchemaIdentifier?.Value ?? "dbo", name.BaseIdentifier.Value), args, ctx.Out, ctx.Depth + 1);
        // Only the return status reaches the caller. Values a procedure assigns to OUTPUT
        // parameters stay in its own variable dictionary and are never copied back to the caller's
        // variables, as SQL Server would do.
        if (ex.ExecuteSpecification.Variable != null && ctx.Vars.TryGetValue(VarKey(ex.ExecuteSpecification.Variable.Name), out var rv)) rv.Value = (long)status;
    }

    /// <summary>Prepares every statement of every procedure and reports those SQLite rejects.</summary>
    public int CheckProcedures()
    {
        int errors = 0;
        foreach (var r in Rows("SELECT ROUTINE_SCHEMA, ROUTINE_NAME, m.definition FROM \"INFORMATION_SCHEMA.ROUTINES\" JOIN \"sys.sql_modules\" m ON m.schema_name = ROUTINE_SCHEMA AND m.name = ROUTINE_NAME"))
        {
            var proc = Parse((string)r[2]).Script.Batches.SelectMany(b => b.Statements).OfType<ProcedureStatementBody>().First();
            var v = new Check(); proc.StatementList?.Accept(v);
            foreach (var f in v.Found)
            {
                try
                {
                    var t = Tr(f);
                    var sql = f is BooleanExpression ? "SELECT CASE WHEN " + t.Sql + " THEN 1 ELSE 0 END" : f is ScalarExpression ? "SELECT " + t.Sql : t.Sql;
                    lock (Db.Lock) { using var cmd = Cmd("EXPLAIN " + sql, t.Vars.Select(x => (x, (object)null))); cmd.ExecuteNonQuery(); }
                }
                catch (Exception e) { errors++; Console.Error.WriteLine($"procedure {r[0]}.{r[1]}: {ErrorOf(e).msg}\n    in: {t_(f)}"); }
            }
        }
        return errors;
        static string t_(TSqlFragment f) => string.Concat(Enumerable.Range(f.FirstTokenIndex, f.LastTokenIndex - f.FirstTokenIndex + 1).Select(i => f.ScriptTokenStream[i].Text));
    }
    sealed class Check : TSqlFragmentVisitor
    {
        public List<TSqlFragment> Found = new();
        public override void Visit(SelectStatement n) => Found.Add(n);
        public override void Visit(InsertStatement n) => Found.Add(n);
        public override void Visit(UpdateStatement n) => Found.Add(n);
        public override void Visit(DeleteStatement n) => Found.Add(n);
        public override void ExplicitVisit(IfStatement n) { Found.Add(n.Predicate); n.ThenStatement?.Accept(this); n.ElseStatement?.Accept(this); }
        public override void ExplicitVisit(SetVariableStatement n) { if (n.Expression != null && n.Expression is not Literal) Found.Add(n.Expression); }
        public override void ExplicitVisit(DeclareVariableElement n) { if (n.Value != null && n.Value is not Literal) Found.Add(n.Value); }
    }

    // ---------- errors ----------
    public static (int num, string msg) ErrorOf(Exception e)
    {
        if (e is SqlError se) return (se.Number, se.Message);
        if (e is SqliteException sq)
        {
            var m = sq.Message;
            if (m.Contains("FOREIGN KEY")) return (547, $"The statement conflicted with the FOREIGN KEY constraint. ({m})");
            // Every SQLite UNIQUE failure is reported as 2627. SQL Server gives 2627 for a UNIQUE
            // or PRIMARY KEY constraint but 2601 for a unique index. The messages also carry
            // SQLite's text rather than SQL Server's wording.
            if (m.Contains("UNIQUE constraint")) return (2627, $"Violation of UNIQUE KEY constraint. Cannot insert duplicate key. ({m})");
            if (m.Contains("NOT NULL constraint")) return (515, $"Cannot insert the value NULL into column; column does not allow nulls. ({m})");
            if (m.Contains("CHECK constraint")) return (547, $"The statement conflicted with the CHECK constraint. ({m})");
            if (m.Contains("no such table")) return (208, $"Invalid object name. ({m})");
            if (m.Contains("no such column")) return (207, $"Invalid column name. ({m})");
            return (50000, m);
        }
        return (50000, e.InnerException?.Message ?? e.Message);
    }
}
