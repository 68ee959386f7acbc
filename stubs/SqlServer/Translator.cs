// Stand-in for SQL Server (for tests/dev on Linux): rewrites T-SQL statements into SQLite's SQL, token
// by token over ScriptDom's parse tree, and supplies the T-SQL functions SQLite lacks.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

/// <summary>A translated fragment: SQLite SQL, the variables it reads (lower case, no @), the
/// variables a SELECT @v = ... assigns in column order, and result column names where known.</summary>
sealed record Translated(string Sql, List<string> Vars, List<string> SetVars, List<string> ColNames);

sealed class Translator : TSqlFragmentVisitor
{
    const string Now = "_getdate()";
    readonly IList<TSqlParserToken> T;
    readonly Dictionary<int, string> rep = new(), pre = new(), suf = new();
    readonly HashSet<TSqlFragment> targets = new();
    readonly List<string> vars = new(), setVars = new();
    List<string> colNames;
    TSqlFragment root;

    Translator(TSqlFragment f) { T = f.ScriptTokenStream; root = f; }

    public static Translated Translate(TSqlFragment f)
    {
        var t = new Translator(f);
        f.Accept(t);
        var sql = t.Emit(f.FirstTokenIndex, f.LastTokenIndex).Trim();
        return new Translated(sql, t.vars.Distinct().ToList(), t.setVars, t.colNames);
    }

    // Edits: a replacement wins if set first (outer nodes are visited before inner ones).
    void Rep(int i, string s) => rep.TryAdd(i, s);
    void Del(int a, int b) { for (int i = a; i <= b; i++) Rep(i, ""); }
    void Replace(int a, int b, string s) { Rep(a, s); Del(a + 1, b); }
    void Pre(int i, string s) => pre[i] = pre.GetValueOrDefault(i) + s;
    void Suf(int i, string s) => suf[i] = s + suf.GetValueOrDefault(i);

    string Emit(int a, int b)
    {
        var sb = new StringBuilder();
        for (int i = a; i <= b; i++)
        {
            if (pre.TryGetValue(i, out var p)) sb.Append(p);
            sb.Append(rep.TryGetValue(i, out var r) ? r : Default(T[i]));
            if (suf.TryGetValue(i, out var s)) sb.Append(s);
        }
        return sb.ToString();
    }

    string Default(TSqlParserToken t)
    {
        switch (t.TokenType)
        {
            case TSqlTokenType.QuotedIdentifier:
                return Engine.Q(t.Text[0] == '[' ? t.Text[1..^1].Replace("]]", "]") : t.Text[1..^1].Replace("\"\"", "\""));
            case TSqlTokenType.UnicodeStringLiteral: return t.Text[1..];
            case TSqlTokenType.SingleLineComment: return "\n";
            case TSqlTokenType.MultilineComment: return " ";
            case TSqlTokenType.Semicolon: return " ";
            case TSqlTokenType.Variable:
                var v = Engine.VarKey(t.Text); vars.Add(v); return "@" + v;
            default: return t.Text;
        }
    }
    string Text(TSqlFragment f) => Emit(f.FirstTokenIndex, f.LastTokenIndex);

    // ---- names ----
    public override void Visit(InsertSpecification n)
    {
        targets.Add(n.Target);
        if (!Enumerable.Range(n.FirstTokenIndex, n.Target.FirstTokenIndex - n.FirstTokenIndex).Any(i => T[i].TokenType == TSqlTokenType.Into))
            Pre(n.Target.FirstTokenIndex, "INTO ");
        if (n.InsertSource is ExecuteInsertSource) throw new SqlError(40000, "The SQL Server stand-in does not support INSERT ... EXEC.");
    }
    public override void Visit(UpdateSpecification n)
    {
        targets.Add(n.Target);
        if (n.FromClause != null) throw new SqlError(40000, "The SQL Server stand-in does not support UPDATE ... FROM; use a subquery.");
        foreach (var sc in n.SetClauses.OfType<AssignmentSetClause>())
            if (sc.Column?.MultiPartIdentifier.Identifiers.Count > 1)
                Replace(sc.Column.FirstTokenIndex, sc.Column.LastTokenIndex, Engine.Q(sc.Column.MultiPartIdentifier.Identifiers[^1].Value));
    }
    public override void Visit(DeleteSpecification n)
    {
        targets.Add(n.Target);
        if (n.FromClause != null) throw new SqlError(40000, "The SQL Server stand-in does not support DELETE ... FROM ... JOIN; use a subquery.");
        if (!Enumerable.Range(n.FirstTokenIndex, n.Target.FirstTokenIndex - n.FirstTokenIndex).Any(i => T[i].TokenType == TSqlTokenType.From))
            Pre(n.Target.FirstTokenIndex, "FROM ");
    }
    public override void Visit(NamedTableReference n)
    {
        var so = n.SchemaObject;
        string schema = so.SchemaIdentifier?.Value, name = so.BaseIdentifier.Value;
        Replace(so.FirstTokenIndex, so.LastTokenIndex, Engine.Q(Engine.SqlName(schema, name)));
        if (n.Alias == null && !targets.Contains(n) && Engine.SqlName(schema, name) != name) Suf(so.LastTokenIndex, " AS " + Engine.Q(name));
        if (n.TableHints.Count > 0)
        {
            int start = (n.Alias ?? (TSqlFragment)so).LastTokenIndex + 1, end = n.TableHints[^1].LastTokenIndex + 1;
            while (end < T.Count && T[end].TokenType != TSqlTokenType.RightParenthesis) end++;
            Del(start, Math.Min(end, T.Count - 1));
        }
    }
    public override void Visit(ColumnReferenceExpression n)
    {
        var ids = n.MultiPartIdentifier?.Identifiers;
        if (ids?.Count >= 3) Del(ids[0].FirstTokenIndex, ids[^2].FirstTokenIndex - 1);
    }
    static readonly HashSet<string> sqliteWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "ABORT", "ACTION", "AFTER", "ANALYZE", "ATTACH", "AUTOINCREMENT", "CONFLICT", "DEFERRED", "DETACH", "EXCLUSIVE", "FAIL", "GLOB",
        "IGNORE", "INDEXED", "INSTEAD", "ISNULL", "NOTNULL", "OFFSET", "PLAN", "PRAGMA", "QUERY", "RAISE", "RECURSIVE", "REGEXP", "REINDEX",
        "RENAME", "ROW", "ROWS", "TEMP", "TEMPORARY", "VACUUM", "VIRTUAL", "WITHOUT", "NOTHING", "OTHERS", "TIES", "GROUPS", "EXCLUDE",
        "FIRST", "LAST", "NULLS", "FILTER", "RANGE", "PARTITION", "PRECEDING", "FOLLOWING", "UNBOUNDED", "CURRENT", "DO", "GENERATED",
        "ALWAYS", "MATERIALIZED", "RETURNING", "WINDOW", "INITIALLY", "DEFERRABLE", "IMMEDIATE", "BEFORE", "EACH", "LIMIT",
    };
    public override void Visit(Identifier n)
    {
        if (n.QuoteType == QuoteType.NotQuoted && n.FirstTokenIndex >= 0 && sqliteWords.Contains(n.Value)) Rep(n.FirstTokenIndex, Engine.Q(n.Value));
    }

    // ---- select lists ----
    readonly HashSet<TSqlFragment> branches = new();
    public override void Visit(BinaryQueryExpression n) { branches.Add(n.FirstQueryExpression); branches.Add(n.SecondQueryExpression); }
    public override void Visit(QuerySpecification n)
    {
        if (n.TopRowFilter is TopRowFilter top)
        {
            var limit = Text(top.Expression);
            Del(top.FirstTokenIndex, top.LastTokenIndex);
            // TOP n PERCENT is deleted with no LIMIT put in its place, so every row comes back,
            // where SQL Server returns that share of the rows. WITH TIES also ends up as a plain
            // LIMIT.
            if (top.Percent) { }
            else if (branches.Contains(n)) { Pre(n.FirstTokenIndex, "SELECT * FROM ("); Suf(n.LastTokenIndex, " LIMIT " + limit + ")"); }
            else Suf(n.LastTokenIndex, " LIMIT " + limit);
        }
        if (n == (root as SelectStatement)?.QueryExpression && n.SelectElements.All(e => e is SelectScalarExpression))
            colNames = n.SelectElements.Cast<SelectScalarExpression>().Select(e => e.ColumnName?.Value ?? (e.Expression is ColumnReferenceExpression ? null : "")).ToList();
    }
    public override void Visit(SelectScalarExpression n)
    {
        if (n.ColumnName != null && n.ColumnName.StartOffset < n.Expression.StartOffset)
        {
            Del(n.FirstTokenIndex, n.Expression.FirstTokenIndex - 1);
            Suf(n.Expression.LastTokenIndex, " AS " + Engine.Q(n.ColumnName.Value));
        }
    }
    public override void Visit(SelectSetVariable n)
    {
        Del(n.FirstTokenIndex, n.Expression.FirstTokenIndex - 1);
        setVars.Add(Engine.VarKey(n.Variable.Name));
    }

    // ---- expressions ----
    public override void Visit(BinaryExpression n)
    {
        if (n.BinaryExpressionType != BinaryExpressionType.Add) return;
        int op = n.FirstExpression.LastTokenIndex + 1;
        while (op < n.SecondExpression.FirstTokenIndex && T[op].TokenType != TSqlTokenType.Plus) op++;
        // With a string literal on either side, '+' always concatenates, so '5' + 1 gives '51'
        // here. SQL Server converts '5' to int and gives 6.
        if (n.FirstExpression is StringLiteral || n.SecondExpression is StringLiteral) { Rep(op, "||"); return; }
        Pre(n.FirstTokenIndex, "_add("); Rep(op, ","); Suf(n.LastTokenIndex, ")");
    }
    /// <summary>
    /// scope_identity maps to last_insert_rowid, the connection's most recent insert in any scope
    /// or table, unlike SQL Server's scope-limited value. datalength maps to length, which counts
    /// characters of text, where SQL Server counts bytes (two per nvarchar character).
    /// </summary>
    static readonly Dictionary<string, string> fnames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["isnull"] = "ifnull", ["len"] = "_len", ["scope_identity"] = "last_insert_rowid", ["ident_current"] = "_ident_current", ["concat"] = "_concat",
        ["charindex"] = "_charindex", ["datalength"] = "length", ["year"] = "_year", ["month"] = "_month", ["day"] = "_day", ["newid"] = "_newid",
        ["format"] = "_format", ["eomonth"] = "_eomonth", ["isnumeric"] = "_isnumeric", ["ceiling"] = "_ceiling", ["floor"] = "_floor",
        ["string_agg"] = "group_concat", ["dateadd"] = "_dateadd", ["datediff"] = "_datediff", ["datepart"] = "_datepart", ["datename"] = "_datename",
        ["datefromparts"] = "_datefromparts", ["isdate"] = "_isdate", ["str"] = "_str", ["ascii"] = "unicode", ["unicode"] = "unicode", ["char"] = "char", ["nchar"] = "char",
    };
    public override void Visit(FunctionCall n)
    {
        var name = n.FunctionName.Value.ToLowerInvariant();
        if (n.CallTarget != null) throw new SqlError(40000, $"The SQL Server stand-in does not support user functions ({name}).");
        if (name is "getdate" or "sysdatetime" or "current_timestamp") { Replace(n.FirstTokenIndex, n.LastTokenIndex, Now); return; }
        if (name is "getutcdate" or "sysutcdatetime") { Replace(n.FirstTokenIndex, n.LastTokenIndex, "_getutcdate()"); return; }
        if (name is "dateadd" or "datediff" or "datepart" or "datename" && n.Parameters.Count > 0)
            Replace(n.Parameters[0].FirstTokenIndex, n.Parameters[0].LastTokenIndex, "'" + T[n.Parameters[0].FirstTokenIndex].Text.ToLowerInvariant() + "'");
        if (fnames.TryGetValue(name, out var m)) Rep(n.FunctionName.FirstTokenIndex, m);
    }
    public override void Visit(LeftFunctionCall n) => Rep(n.FirstTokenIndex, "_left");
    public override void Visit(RightFunctionCall n) => Rep(n.FirstTokenIndex, "_right");
    /// <summary>
    /// USER, CURRENT_USER, SESSION_USER and SYSTEM_USER all give the fixed text 'dbo', where SQL
    /// Server returns the caller's user or login name.
    /// </summary>
    public override void Visit(ParameterlessCall n) =>
        Replace(n.FirstTokenIndex, n.LastTokenIndex, n.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp ? Now : "'dbo'");
    public override void Visit(ConvertCall n) => Conv(n, n.DataType, n.Parameter, n.Style);
    public override void Visit(TryConvertCall n) => Conv(n, n.DataType, n.Parameter, n.Style);
    public override void Visit(CastCall n) => Conv(n, n.DataType, n.Parameter, null);
    public override void Visit(TryCastCall n) => Conv(n, n.DataType, n.Parameter, null);
    void Conv(TSqlFragment n, DataTypeReference type, ScalarExpression p, ScalarExpression style)
    {
        Replace(n.FirstTokenIndex, p.FirstTokenIndex - 1, $"_convert('{Engine.TypeText(type)}', ");
        Replace(p.LastTokenIndex + 1, n.LastTokenIndex, style == null ? ", NULL)" : ", " + string.Concat(Enumerable.Range(style.FirstTokenIndex, style.LastTokenIndex - style.FirstTokenIndex + 1).Select(i => Default(T[i]))) + ")");
    }
    public override void Visit(GlobalVariableExpression n) => Rep(n.FirstTokenIndex, n.Name.ToUpperInvariant() switch
    {
        "@@IDENTITY" => "last_insert_rowid()",
        "@@ROWCOUNT" => "changes()",
        "@@TRANCOUNT" or "@@ERROR" or "@@NESTLEVEL" => "0",
        "@@VERSION" => "'Microsoft SQL Server stand-in (SQLite)'",
        "@@SERVERNAME" or "@@SERVICENAME" => "'standin'",
        "@@SPID" => "51",
        _ => "NULL",
    });
    public override void Visit(BinaryLiteral n) => Rep(n.FirstTokenIndex, "X'" + n.Value[2..] + "'");
}

/// <summary>T-SQL functions registered on every SQLite connection, and value helpers.</summary>
static class Functions
{
    public const string DateFmt = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>Stored form of a date, rounded as SQL Server's datetime is (1/300 s), so that a value
    /// read back and sent again as a datetime parameter compares equal.</summary>
    public static string Fmt(DateTime d)
    {
        long t300 = (long)Math.Round(d.TimeOfDay.Ticks / 10000m * 0.3m);
        return d.Date.AddMilliseconds((double)Math.Round(t300 * 10m / 3m)).ToString(DateFmt, Inv);
    }

    static readonly string[] dateFormats =
    {
        "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss",
        "yyyyMMdd", "yyyyMMdd HH:mm:ss", "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm", "dd/MM/yyyy", "d/M/yyyy", "dd.MM.yyyy", "dd-MM-yyyy", "d/M/yyyy H:mm:ss", "yyyy/MM/dd",
    };
    public static DateTime? ParseDate(string s, int? style = null)
    {
        s = s?.Trim();
        if (string.IsNullOrEmpty(s)) return null;
        if (style is 101 or 1 && DateTime.TryParseExact(s, new[] { "MM/dd/yyyy", "MM/dd/yy", "M/d/yyyy" }, Inv, DateTimeStyles.None, out var us)) return us;
        // Without style 101 or 1, slash dates are read day first (dd/MM/yyyy), so '03/04/2024' is
        // 3 April. SQL Server with its us_english default reads it month first, as 4 March.
        if (DateTime.TryParseExact(s, dateFormats, Inv, DateTimeStyles.None, out var d)) return d;
        if (DateTime.TryParse(s, Inv, DateTimeStyles.None, out d)) return d;
        return null;
    }
    static DateTime? D(object v) => v switch { string s => ParseDate(s), long l => new DateTime(1900, 1, 1).AddDays(l), double x => new DateTime(1900, 1, 1).AddDays(x), _ => null };

    public static string Text(object v) => v switch
    {
        null => null,
        string s => s,
        double d => d.ToString("0.############", Inv),
        byte[] b => "0x" + Convert.ToHexString(b),
        IFormattable f => f.ToString(null, Inv),
        _ => v.ToString(),
    };
    public static long ToLong(string s)
    {
        s = s.Trim();
        if (long.TryParse(s, NumberStyles.Integer, Inv, out var l)) return l;
        return (long)double.Parse(s, NumberStyles.Float, Inv);
    }
    static bool Num(object v, out double d)
    {
        d = 0;
        if (v is long l) { d = l; return true; }
        if (v is double x) { d = x; return true; }
        return false;
    }
    static object N(object v) => v is DBNull ? null : v;

    /// <summary>T-SQL "+": numbers add, strings concatenate, a string with a number converts the string.</summary>
    public static object Add(object a, object b)
    {
        a = N(a); b = N(b);
        if (a == null || b == null) return null;
        if (a is long la && b is long lb) return la + lb;
        if (Num(a, out var da) && Num(b, out var db)) return da + db;
        if (a is string sa && b is string sb) return sa + sb;
        var (s, n) = a is string ? ((string)a, b) : ((string)b, a);
        if (s != null && Num(n, out var dn))
        {
            if (n is long ln && long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out var ls)) return ls + ln;
            if (double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var ds)) return ds + dn;
            if (ParseDate(s) is DateTime dt) return Fmt(dt.AddDays(dn));
        }
        // Any other mix, such as 'abc' + 1, falls through to text concatenation and gives 'abc1'.
        // SQL Server fails instead, converting 'abc' to int.
        return Text(a) + Text(b);
    }

    public static object ConvertTo(string type, object v, object style)
    {
        v = N(v); style = N(style);
        if (v == null) return null;
        var t = type.Split('(')[0];
        int? st = style == null ? null : (int)Convert.ToInt64(style);
        switch (t)
        {
            case "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname":
                {
                    string s = Text(v);
                    if (st != null && v is string && s.Length >= 10 && s[4] == '-' && ParseDate(s) is DateTime dt)
                        s = dt.ToString(st switch
                        {
                            1 => "MM/dd/yy", 3 => "dd/MM/yy", 101 => "MM/dd/yyyy", 103 => "dd/MM/yyyy", 104 => "dd.MM.yyyy", 105 => "dd-MM-yyyy",
                            106 => "dd MMM yyyy", 108 => "HH:mm:ss", 112 => "yyyyMMdd", 120 => "yyyy-MM-dd HH:mm:ss", 23 => "yyyy-MM-dd",
                            126 => "yyyy-MM-ddTHH:mm:ss.fff", _ => DateFmt,
                        }, Inv);
                    var len = type.Contains('(') ? type.Split('(', ')')[1] : "30";
                    return len != "max" && int.TryParse(len, out var n) && s.Length > n ? s[..n] : s;
                }
            case "datetime" or "datetime2" or "smalldatetime" or "date":
                {
                    var dt = v is string s ? ParseDate(s, st) : D(v);
                    if (dt == null) throw new SqlError(241, $"Conversion failed when converting date and/or time from character string '{Text(v)}'.");
                    return Fmt(t == "date" ? dt.Value.Date : dt.Value);
                }
            // Whole-number targets get no range check, so 300 converted to tinyint stays 300. SQL
            // Server raises an arithmetic overflow error.
            case "int" or "bigint" or "smallint" or "tinyint":
                try { return v is long ? v : v is double d ? (long)d : ToLong(Text(v)); }
                catch (FormatException) { throw new SqlError(245, $"Conversion failed when converting the value '{Text(v)}' to data type {t}."); }
            case "bit": return Engine.Coerce(v, "bit");
            case "decimal" or "numeric" or "money" or "float" or "real":
                {
                    double d = v is long l ? l : v is double x ? x : double.TryParse(Text(v).Trim(), NumberStyles.Float, Inv, out var p) ? p : throw new SqlError(8114, $"Error converting '{Text(v)}' to {t}.");
                    // Results stay doubles rather than exact decimals, and rounding happens only
                    // when the type text carries a scale after a comma. Money is therefore not
                    // held to four decimal places as in SQL Server.
                    if (t is "decimal" or "numeric" && type.Contains(',') && int.TryParse(type.Split(',')[1].TrimEnd(')'), out var sc)) d = Math.Round(d, sc);
                    return d;
                }
            default: return v;
        }
    }

    static int DateDiff(string part, DateTime a, DateTime b) => part switch
    {
        "year" or "yy" or "yyyy" => b.Year - a.Year,
        "quarter" or "qq" or "q" => (b.Year - a.Year) * 4 + (b.Month - 1) / 3 - (a.Month - 1) / 3,
        "month" or "mm" or "m" => (b.Year - a.Year) * 12 + b.Month - a.Month,
        "week" or "wk" or "ww" => (int)Math.Floor(((b.Date - a.Date).Days + (int)a.DayOfWeek) / 7.0),
        "hour" or "hh" => (int)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)).TotalHours,
        "minute" or "mi" or "n" => (int)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)).TotalMinutes,
        "second" or "ss" or "s" => (int)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)).TotalSeconds,
        _ => (b.Date - a.Date).Days,
    };
    static DateTime Trunc(DateTime d, long unit) => new(d.Ticks / unit * unit);
    static DateTime DateAdd(string part, double n, DateTime d) => part switch
    {
        "year" or "yy" or "yyyy" => d.AddYears((int)n),
        "quarter" or "qq" or "q" => d.AddMonths(3 * (int)n),
        "month" or "mm" or "m" => d.AddMonths((int)n),
        "week" or "wk" or "ww" => d.AddDays(7 * (int)n),
        "hour" or "hh" => d.AddHours((int)n),
        "minute" or "mi" or "n" => d.AddMinutes((int)n),
        "second" or "ss" or "s" => d.AddSeconds((int)n),
        "millisecond" or "ms" => d.AddMilliseconds((int)n),
        _ => d.AddDays((int)n),
    };
    static object DatePart(string part, DateTime d) => part switch
    {
        "year" or "yy" or "yyyy" => d.Year,
        "quarter" or "qq" or "q" => (d.Month - 1) / 3 + 1,
        "month" or "mm" or "m" => d.Month,
        "dayofyear" or "dy" or "y" => d.DayOfYear,
        "week" or "wk" or "ww" => (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1,
        "weekday" or "dw" => (int)d.DayOfWeek + 1,
        "hour" or "hh" => d.Hour,
        "minute" or "mi" or "n" => d.Minute,
        "second" or "ss" or "s" => d.Second,
        "millisecond" or "ms" => d.Millisecond,
        _ => d.Day,
    };

    public static void Register(SqliteConnection c)
    {
        c.CreateFunction("_add", (object a, object b) => Add(a, b), true);
        c.CreateFunction("_normdate", (object v) => N(v) is string s && ParseDate(s) is DateTime d ? Fmt(d) : N(v), true);
        c.CreateFunction("_convert", (string t, object v, object s) => ConvertTo(t, v, s), true);
        c.CreateFunction("_len", (object s) => N(s) == null ? null : (object)(long)Text(N(s)).TrimEnd(' ').Length, true);
        // A negative length is clamped to 0 and gives an empty string, here and in _right below.
        // SQL Server's LEFT and RIGHT raise an invalid length error.
        c.CreateFunction("_left", (object s, long n) => N(s) == null ? null : Text(N(s))[..(int)Math.Clamp(n, 0, Text(N(s)).Length)], true);
        c.CreateFunction("_right", (object s, long n) => N(s) == null ? null : Text(N(s))[^(int)Math.Clamp(n, 0, Text(N(s)).Length)..], true);
        c.CreateFunction("_concat", (object[] a) => string.Concat(a.Select(x => Text(N(x)))), true);
        c.CreateFunction("_charindex", (object n, object h) => N(n) == null || N(h) == null ? null : (object)(long)(Text(N(h)).IndexOf(Text(N(n)), StringComparison.OrdinalIgnoreCase) + 1), true);
        c.CreateFunction("_charindex", (object n, object h, long st) => N(n) == null || N(h) == null ? null : (object)(long)(Text(N(h)).IndexOf(Text(N(n)), (int)Math.Clamp(st - 1, 0, Text(N(h)).Length), StringComparison.OrdinalIgnoreCase) + 1), true);
        c.CreateFunction("upper", (object s) => N(s) == null ? null : Text(N(s)).ToUpperInvariant(), true);
        c.CreateFunction("lower", (object s) => N(s) == null ? null : Text(N(s)).ToLowerInvariant(), true);
        c.CreateFunction("replace", (object s, object f, object r) => N(s) == null || N(f) == null || N(r) == null ? null : Text(N(f)) == "" ? Text(N(s)) : Text(N(s)).Replace(Text(N(f)), Text(N(r)), StringComparison.OrdinalIgnoreCase), true);
        // A negative count gives an empty string here and in space below, where SQL Server's
        // REPLICATE and SPACE return NULL.
        c.CreateFunction("replicate", (object s, long n) => N(s) == null ? null : string.Concat(Enumerable.Repeat(Text(N(s)), (int)Math.Max(0, n))), true);
        c.CreateFunction("space", (long n) => new string(' ', (int)Math.Max(0, n)), true);
        c.CreateFunction("_year", (object d) => D(N(d))?.Year, true);
        c.CreateFunction("_month", (object d) => D(N(d))?.Month, true);
        c.CreateFunction("_day", (object d) => D(N(d))?.Day, true);
        c.CreateFunction("_dateadd", (string p, object n, object d) => N(n) == null || D(N(d)) == null ? null : Fmt(DateAdd(p, Convert.ToDouble(N(n), Inv), D(N(d)).Value)), true);
        c.CreateFunction("_datediff", (string p, object a, object b) => D(N(a)) is DateTime x && D(N(b)) is DateTime y ? DateDiff(p, x, y) : (int?)null, true);
        c.CreateFunction("_datepart", (string p, object d) => D(N(d)) is DateTime x ? DatePart(p, x) : null, true);
        c.CreateFunction("_datename", (string p, object d) => D(N(d)) is DateTime x ? (p is "month" or "mm" or "m" ? x.ToString("MMMM", Inv) : p is "weekday" or "dw" ? x.DayOfWeek.ToString() : Text(DatePart(p, x))) : null, true);
        c.CreateFunction("_datefromparts", (long y, long m, long d) => Fmt(new DateTime((int)y, (int)m, (int)d)), true);
        c.CreateFunction("_eomonth", (object d) => D(N(d)) is DateTime x ? Fmt(new DateTime(x.Year, x.Month, DateTime.DaysInMonth(x.Year, x.Month))) : null, true);
        c.CreateFunction("_isdate", (object d) => N(d) is string s && ParseDate(s) != null ? 1L : 0L, true);
        c.CreateFunction("_isnumeric", (object v) => N(v) is long or double || N(v) is string s && double.TryParse(s, NumberStyles.Float, Inv, out _) ? 1L : 0L, true);
        c.CreateFunction("_ceiling", (object v) => N(v) == null ? null : N(v) is long ? N(v) : Math.Ceiling(Convert.ToDouble(N(v), Inv)), true);
        c.CreateFunction("_floor", (object v) => N(v) == null ? null : N(v) is long ? N(v) : Math.Floor(Convert.ToDouble(N(v), Inv)), true);
        c.CreateFunction("_str", (object v) => N(v) == null ? null : Math.Round(Convert.ToDouble(N(v), Inv)).ToString(Inv).PadLeft(10), true);
        c.CreateFunction("_newid", () => Guid.NewGuid().ToString().ToUpperInvariant());
        c.CreateFunction("_getdate", () => Fmt(DateTime.Now));
        c.CreateFunction("_getutcdate", () => Fmt(DateTime.UtcNow));
        c.CreateFunction("_format", (object v, string f) => N(v) == null ? null : D(N(v)) is DateTime x && N(v) is string ? x.ToString(f, Inv) : Num(N(v), out var d) ? d.ToString(f, Inv) : Text(N(v)), true);
    }
}
