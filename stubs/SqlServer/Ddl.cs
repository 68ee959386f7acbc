// Stand-in for SQL Server (for tests/dev on Linux): DDL (CREATE SCHEMA/TABLE/VIEW/PROCEDURE/INDEX,
// DROP) into SQLite plus the INFORMATION_SCHEMA tables and sys.sql_modules (the full definitions),
// and the typing of values and result columns.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn;

sealed partial class Engine
{
    public static string Q(string s) => "\"" + s.Replace("\"", "\"\"") + "\"";

    /// <summary>SQLite name of a SQL Server object: dbo objects keep their name, others are "Schema.Name".</summary>
    public static string SqlName(string schema, string name) =>
        schema == null || schema.Equals("dbo", StringComparison.OrdinalIgnoreCase) ? name
        : schema.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase) ? "INFORMATION_SCHEMA." + name.ToUpperInvariant()
        : schema + "." + name;

    static (string schema, string name) ObjName(SchemaObjectName n) => (n.SchemaIdentifier?.Value ?? "dbo", n.BaseIdentifier.Value);

    public static string TypeText(DataTypeReference t)
    {
        if (t == null) return "sql_variant";
        var name = t is SqlDataTypeReference s ? s.SqlDataTypeOption.ToString().ToLowerInvariant() : t.Name.BaseIdentifier.Value.ToLowerInvariant();
        var ps = t is ParameterizedDataTypeReference p && p.Parameters.Count > 0 ? "(" + string.Join(",", p.Parameters.Select(x => x is MaxLiteral ? "max" : x.Value)) + ")" : "";
        return name + ps;
    }
    // SQLite keeps a declared type but Microsoft.Data.Sqlite reports it without "(...)", so a decimal's
    // scale travels in the name (decimal_18_2, still NUMERIC affinity); "(max)" is not valid SQLite.
    static string SqliteType(string t) => BaseType(t) is "decimal" or "numeric" ? BaseType(t) + "_" + string.Join("_", (t.Split('(', ')').ElementAtOrDefault(1) ?? "18,0").Split(',').Append("0").Take(2)) : t.Replace("(max)", "");
    static string BaseType(string t) => (t ?? "").Split('(')[0].Trim().ToLowerInvariant();
    static bool IsText(string t) => BaseType(t) is "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname";

    bool Exists(string schema, string name) =>
        Rows("SELECT 1 FROM \"INFORMATION_SCHEMA.TABLES\" WHERE TABLE_SCHEMA = @p0 AND TABLE_NAME = @p1 UNION ALL SELECT 1 FROM \"INFORMATION_SCHEMA.ROUTINES\" WHERE ROUTINE_SCHEMA = @p0 AND ROUTINE_NAME = @p1", schema, name).Count > 0;

    static string ConstraintName(string prefix, string schema, string table, int n) =>
        $"{prefix}__{table}__{Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes($"{schema}.{table}.{prefix}.{n}")))[..16]}";

    sealed class Cons { public string Type, Name, RefSchema, RefTable, Extra; public List<string> Cols = new(), RefCols = new(); }

    void CreateTable(CreateTableStatement ct)
    {
        var (schema, name) = ObjName(ct.SchemaObjectName);
        if (Exists(schema, name)) throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
        var def = ct.Definition;
        var identity = def.ColumnDefinitions.FirstOrDefault(cd => cd.IdentityOptions != null);
        var parts = new List<string>(); var cons = new List<Cons>(); var colRows = new List<object[]>();
        void AddCons(ConstraintDefinition k, string col)
        {
            var c = new Cons { Name = k.ConstraintIdentifier?.Value };
            switch (k)
            {
                case UniqueConstraintDefinition u:
                    c.Type = u.IsPrimaryKey ? "PRIMARY KEY" : "UNIQUE";
                    c.Cols = u.Columns.Count > 0 ? u.Columns.Select(x => x.Column.MultiPartIdentifier.Identifiers[^1].Value).ToList() : new() { col };
                    break;
                case ForeignKeyConstraintDefinition f:
                    c.Type = "FOREIGN KEY";
                    c.Cols = f.Columns.Count > 0 ? f.Columns.Select(x => x.Value).ToList() : new() { col };
                    (c.RefSchema, c.RefTable) = ObjName(f.ReferenceTableName);
                    c.RefCols = f.ReferencedTableColumns.Select(x => x.Value).ToList();
                    c.Extra = Action("DELETE", f.DeleteAction) + Action("UPDATE", f.UpdateAction);
                    break;
                case CheckConstraintDefinition ck:
                    c.Type = "CHECK"; c.Extra = Tr(ck.CheckCondition).Sql; c.Cols = new();
                    break;
                default: return;
            }
            cons.Add(c);
        }
        int ord = 0;
        foreach (var cd in def.ColumnDefinitions)
        {
            string col = cd.ColumnIdentifier.Value, type = TypeText(cd.DataType);
            // Computed columns are refused here with error 40000, while SQL Server accepts them.
            if (cd.ComputedColumnExpression != null) throw new SqlError(40000, $"The SQL Server stand-in does not support computed column {col}.");
            // Only a column-level PRIMARY KEY forces NOT NULL. A column named in a table-level
            // PRIMARY KEY stays nullable in SQLite and is listed as YES, while SQL Server makes
            // every primary key column NOT NULL.
            bool notNull = cd.Constraints.Any(k => k is NullableConstraintDefinition n && !n.Nullable || k is UniqueConstraintDefinition { IsPrimaryKey: true });
            foreach (var k in cd.Constraints) AddCons(k, col);
            string s = Q(col) + " ";
            // The IDENTITY column always becomes the SQLite rowid key. A PRIMARY KEY declared on
            // other columns is then kept only as UNIQUE, while SQL Server keeps both apart.
            if (cd == identity) s += "INTEGER PRIMARY KEY AUTOINCREMENT";
            else
            {
                s += SqliteType(type) + (IsText(type) ? " COLLATE NOCASE" : "") + (notNull ? " NOT NULL" : "");
                if (cd.DefaultConstraint != null) s += " DEFAULT (" + Tr(cd.DefaultConstraint.Expression).Sql + ")";
            }
            parts.Add(s);
            var dp = (cd.DataType as ParameterizedDataTypeReference)?.Parameters;
            int? len = IsText(type) && dp?.Count > 0 ? (dp[0] is MaxLiteral ? -1 : int.Parse(dp[0].Value)) : null;
            colRows.Add(new object[] { Db.Name, schema, name, col, ++ord, cd.DefaultConstraint == null ? null : "(" + FragText(cd.DefaultConstraint.Expression) + ")",
                notNull || cd == identity ? "NO" : "YES", BaseType(type), len, null, null });
        }
        foreach (var k in def.TableConstraints) AddCons(k, null);
        int n = 0;
        foreach (var k in cons)
        {
            k.Name ??= ConstraintName(k.Type switch { "PRIMARY KEY" => "PK", "UNIQUE" => "UQ", "FOREIGN KEY" => "FK", _ => "CK" }, schema, name, ++n);
            var cols = string.Join(", ", k.Cols.Select(Q));
            if (k.Type == "PRIMARY KEY")
            {
                if (identity == null) parts.Add($"PRIMARY KEY ({cols})");
                else if (!(k.Cols.Count == 1 && k.Cols[0].Equals(identity.ColumnIdentifier.Value, StringComparison.OrdinalIgnoreCase))) parts.Add($"UNIQUE ({cols})");
            }
            else if (k.Type == "UNIQUE") parts.Add($"UNIQUE ({cols})");
            else if (k.Type == "CHECK") parts.Add($"CHECK ({k.Extra})");
            else
            {
                if (k.RefCols.Count == 0)
                    k.RefCols = Rows("SELECT CC.COLUMN_NAME FROM \"INFORMATION_SCHEMA.TABLE_CONSTRAINTS\" TC JOIN \"INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE\" CC ON CC.CONSTRAINT_NAME = TC.CONSTRAINT_NAME AND CC.TABLE_SCHEMA = TC.TABLE_SCHEMA WHERE TC.CONSTRAINT_TYPE = 'PRIMARY KEY' AND TC.TABLE_SCHEMA = @p0 AND TC.TABLE_NAME = @p1", k.RefSchema, k.RefTable).Select(r => (string)r[0]).ToList();
                parts.Add($"FOREIGN KEY ({cols}) REFERENCES {Q(SqlName(k.RefSchema, k.RefTable))} ({string.Join(", ", k.RefCols.Select(Q))}){k.Extra}");
            }
        }
        var sqlName = SqlName(schema, name);
        Exec($"CREATE TABLE {Q(sqlName)} (\n  {string.Join(",\n  ", parts)}\n)");
        // Only the seed is applied, by presetting sqlite_sequence to seed - 1, so seed 100 gives a
        // first id of 100. The increment is ignored: IDENTITY(1, 5) numbers 1, 2, 3 here, where
        // SQL Server gives 1, 6, 11.
        if (identity?.IdentityOptions.IdentitySeed is ScalarExpression seedExpr && Convert.ToInt64(Eval(seedExpr, new Ctx { Vars = new() })) is long seed && seed != 1)
            Exec("INSERT INTO sqlite_sequence (name, seq) VALUES (@p0, @p1)", sqlName, seed - 1);
        // Dates are stored as 'yyyy-MM-dd HH:mm:ss.fff' text so that they compare and sort; a date
        // written as another literal ('2024-03-15', '15/03/2024') is rewritten to that form.
        foreach (var cd in def.ColumnDefinitions.Where(x => BaseType(TypeText(x.DataType)) is "datetime" or "datetime2" or "date" or "smalldatetime"))
        {
            string col = Q(cd.ColumnIdentifier.Value), tn = Q(sqlName);
            foreach (var ev in new[] { "INSERT", "UPDATE OF " + col })
                Exec($"CREATE TRIGGER {Q($"{sqlName}.{cd.ColumnIdentifier.Value}.{ev[..6]}")} AFTER {ev} ON {tn} WHEN NEW.{col} IS NOT NULL AND NEW.{col} IS NOT _normdate(NEW.{col}) " +
                     $"BEGIN UPDATE {tn} SET {col} = _normdate(NEW.{col}) WHERE rowid = NEW.rowid; END");
        }
        Exec("INSERT INTO \"INFORMATION_SCHEMA.TABLES\" VALUES (@p0, @p1, @p2, 'BASE TABLE')", Db.Name, schema, name);
        foreach (var r in colRows) Exec("INSERT INTO \"INFORMATION_SCHEMA.COLUMNS\" VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)", r);
        foreach (var k in cons)
        {
            Exec("INSERT INTO \"INFORMATION_SCHEMA.TABLE_CONSTRAINTS\" VALUES (@p0, @p1, @p2, @p0, @p1, @p3, @p4, 'NO', 'NO')", Db.Name, schema, k.Name, name, k.Type);
            int pos = 0;
            foreach (var col in k.Cols)
            {
                Exec("INSERT INTO \"INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE\" VALUES (@p0, @p1, @p2, @p3, @p0, @p1, @p4)", Db.Name, schema, name, col, k.Name);
                Exec("INSERT INTO \"INFORMATION_SCHEMA.KEY_COLUMN_USAGE\" VALUES (@p0, @p1, @p2, @p0, @p1, @p3, @p4, @p5)", Db.Name, schema, k.Name, name, col, ++pos);
            }
        }
    }

    static string Action(string what, DeleteUpdateAction a) => a switch
    {
        DeleteUpdateAction.Cascade => $" ON {what} CASCADE",
        DeleteUpdateAction.SetNull => $" ON {what} SET NULL",
        DeleteUpdateAction.SetDefault => $" ON {what} SET DEFAULT",
        _ => "",
    };

    static string FragText(TSqlFragment f) => string.Concat(Enumerable.Range(f.FirstTokenIndex, f.LastTokenIndex - f.FirstTokenIndex + 1).Select(i => f.ScriptTokenStream[i].Text));
    /// <summary>Keeps the full definition in sys.sql_modules; returns the first 4000 characters, which
    /// INFORMATION_SCHEMA shows, as SQL Server does.</summary>
    string Module(string schema, string name, string definition)
    {
        Exec("INSERT INTO \"sys.sql_modules\" (schema_name, name, definition) VALUES (@p0, @p1, @p2)", schema, name, definition);
        return definition.Length > 4000 ? definition[..4000] : definition;
    }
    static string Original(TSqlFragment f, string text) => f.StartOffset + f.FragmentLength <= text.Length ? text.Substring(f.StartOffset, f.FragmentLength) : FragText(f);

    void CreateView(ViewStatementBody cv, string text)
    {
        var (schema, name) = ObjName(cv.SchemaObjectName);
        // ALTER VIEW drops whatever view exists and creates it again, so it creates a missing
        // view, where SQL Server raises an error.
        if (cv is not CreateViewStatement || cv is CreateOrAlterViewStatement) DropObject("VIEW", schema, name);
        else if (Exists(schema, name)) throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
        var cols = cv.Columns.Count > 0 ? "(" + string.Join(", ", cv.Columns.Select(x => Q(x.Value))) + ")" : "";
        var t = Tr(cv.SelectStatement);
        if (t.Vars.Count > 0) throw new SqlError(137, "A view cannot use variables.");
        Exec($"CREATE VIEW {Q(SqlName(schema, name))} {cols} AS {t.Sql}");
        Exec("INSERT INTO \"INFORMATION_SCHEMA.TABLES\" VALUES (@p0, @p1, @p2, 'VIEW')", Db.Name, schema, name);
        Exec("INSERT INTO \"INFORMATION_SCHEMA.VIEWS\" VALUES (@p0, @p1, @p2, @p3, 'NONE', 'NO')", Db.Name, schema, name, Module(schema, name, Original(cv, text)));
    }

    void CreateProc(ProcedureStatementBody cp, string text)
    {
        var (schema, name) = ObjName(cp.ProcedureReference.Name);
        if (cp is CreateProcedureStatement && cp is not CreateOrAlterProcedureStatement && Exists(schema, name))
            throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
        // In the same way, ALTER PROCEDURE on a missing procedure creates it here, where SQL
        // Server raises an error.
        DropObject("PROCEDURE", schema, name);
        Exec("INSERT INTO \"INFORMATION_SCHEMA.ROUTINES\" VALUES (@p0, @p1, @p2, @p0, @p1, @p2, 'PROCEDURE', 'SQL', @p3)", Db.Name, schema, name, Module(schema, name, Original(cp, text)));
        int i = 0;
        foreach (var p in cp.Parameters)
            Exec("INSERT INTO \"INFORMATION_SCHEMA.PARAMETERS\" VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", Db.Name, schema, name, ++i,
                p.Modifier == ParameterModifier.Output ? "INOUT" : "IN", p.VariableName.Value, BaseType(TypeText(p.DataType)));
    }

    void CreateIndex(CreateIndexStatement ci)
    {
        var (schema, table) = ObjName(ci.OnName);
        // Only the column names are kept: DESC, INCLUDE columns, a WHERE filter and CLUSTERED are
        // all dropped, although SQL Server honours each of them.
        Exec($"CREATE {(ci.Unique ? "UNIQUE " : "")}INDEX {Q($"{schema}.{table}.{ci.Name.Value}")} ON {Q(SqlName(schema, table))} ({string.Join(", ", ci.Columns.Select(x => Q(x.Column.MultiPartIdentifier.Identifiers[^1].Value)))})");
    }

    void Drop(DropObjectsStatement dr)
    {
        // Dropping other object kinds, such as functions, is refused here; SQL Server supports
        // them.
        string kind = dr switch { DropTableStatement => "TABLE", DropViewStatement => "VIEW", DropProcedureStatement => "PROCEDURE", _ => throw new SqlError(40000, $"The SQL Server stand-in does not support {dr.GetType().Name}.") };
        foreach (var o in dr.Objects)
        {
            var (schema, name) = ObjName(o);
            if (!DropObject(kind, schema, name) && !dr.IsIfExists)
                throw new SqlError(3701, $"Cannot drop the {kind.ToLowerInvariant()} '{name}', because it does not exist or you do not have permission.");
        }
    }

    bool DropObject(string kind, string schema, string name)
    {
        if (kind != "TABLE") Exec("DELETE FROM \"sys.sql_modules\" WHERE schema_name = @p0 AND name = @p1", schema, name);
        if (kind == "PROCEDURE")
        {
            Exec("DELETE FROM \"INFORMATION_SCHEMA.PARAMETERS\" WHERE SPECIFIC_SCHEMA = @p0 AND SPECIFIC_NAME = @p1", schema, name);
            return Exec("DELETE FROM \"INFORMATION_SCHEMA.ROUTINES\" WHERE ROUTINE_SCHEMA = @p0 AND ROUTINE_NAME = @p1", schema, name) > 0;
        }
        var type = kind == "VIEW" ? "VIEW" : "BASE TABLE";
        if (Rows("SELECT 1 FROM \"INFORMATION_SCHEMA.TABLES\" WHERE TABLE_SCHEMA = @p0 AND TABLE_NAME = @p1 AND TABLE_TYPE = @p2", schema, name, type).Count == 0) return false;
        Exec($"DROP {kind} {Q(SqlName(schema, name))}");
        foreach (var t in new[] { "TABLES", "COLUMNS", "VIEWS", "TABLE_CONSTRAINTS", "CONSTRAINT_COLUMN_USAGE", "KEY_COLUMN_USAGE" })
            Exec($"DELETE FROM \"INFORMATION_SCHEMA.{t}\" WHERE TABLE_SCHEMA = @p0 AND TABLE_NAME = @p1", schema, name);
        return true;
    }

    /// <summary>Converts a value to what a variable or parameter of that SQL type holds (SQLite form).</summary>
    public static object Coerce(object v, string type)
    {
        v = ToDb(v);
        if (v == null) return null;
        try
        {
            switch (BaseType(type))
            {
                case "int" or "bigint" or "smallint" or "tinyint":
                    // There is no range check: a value too large for an int, or 300 for a tinyint,
                    // stays a long instead of raising SQL Server's overflow error 8115.
                    return v switch { long => v, double d => (long)d, byte[] => v, _ => Functions.ToLong(Functions.Text(v)) };
                case "bit":
                    return v switch { long l => l != 0 ? 1L : 0L, double d => d != 0 ? 1L : 0L, _ => Functions.Text(v).Trim().ToLowerInvariant() is "true" or "1" ? 1L : Functions.Text(v).Trim().ToLowerInvariant() is "false" or "0" or "" ? 0L : throw new FormatException() };
                case "decimal" or "numeric" or "money" or "smallmoney" or "float" or "real":
                    // Exact numeric types are held as double, so decimal and money values carry
                    // binary floating-point rounding that SQL Server's exact decimal does not.
                    return v switch { long or double => v, _ => double.Parse(Functions.Text(v).Trim(), CultureInfo.InvariantCulture) };
                case "datetime" or "datetime2" or "smalldatetime" or "date" or "datetimeoffset":
                    return v is string s ? Functions.Fmt(Functions.ParseDate(s) ?? throw new FormatException()) : v;
                case "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname" or "uniqueidentifier":
                    // The declared length is not applied: text given to a varchar(5) keeps every
                    // character, while SQL Server cuts it to five.
                    return v is byte[] ? v : Functions.Text(v);
                default: return v;
            }
        }
        catch (FormatException) { throw new SqlError(245, $"Conversion failed when converting the value '{Functions.Text(v)}' to data type {type}."); }
        catch (OverflowException) { throw new SqlError(8115, $"Arithmetic overflow error converting '{Functions.Text(v)}' to data type {type}."); }
    }
}

/// <summary>Chooses the TDS type of a result column and converts its values to the CLR type sent.</summary>
static class Typing
{
    // A computed column whose values all look like stored dates is a datetime (getdate(), dateadd, ...).
    static readonly System.Text.RegularExpressions.Regex StoredDate = new(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}$");
    public static Col Column(string name, string decl, List<object[]> rows, int i)
    {
        var col = new Col { Name = name };
        var d = (decl ?? "").ToLowerInvariant(); var b = d.Split('(', '_')[0].Trim();
        Ty? t = b switch
        {
            "int" or "integer" or "smallint" or "tinyint" => Ty.Int,
            "bigint" => Ty.BigInt,
            "bit" => Ty.Bit,
            "decimal" or "numeric" or "money" or "smallmoney" => Ty.Decimal,
            "float" or "real" or "double" => Ty.Float,
            "datetime" or "datetime2" or "date" or "smalldatetime" or "datetimeoffset" => Ty.DateTime,
            "char" or "varchar" or "nchar" or "nvarchar" or "ntext" or "sysname" or "uniqueidentifier" or "time" or "xml" => Ty.NVarChar, // "text" is also SQLite's name for a computed text value
            "binary" or "varbinary" or "image" => Ty.VarBinary,
            _ => null,
        };
        if (t == Ty.Decimal) col.Scale = (byte)(b.EndsWith("money") ? 4 : d.Split('_').Length == 3 ? int.Parse(d.Split('_')[2]) : 0);
        bool anyText = false, anyReal = false, anyBlob = false, anyBig = false, any = false;
        foreach (var r in rows)
        {
            var v = r[i]; if (v == null) continue; any = true;
            if (v is string) anyText = true; else if (v is double) anyReal = true; else if (v is byte[]) anyBlob = true;
            else if (v is long l && (l > int.MaxValue || l < int.MinValue)) anyBig = true;
        }
        if (t == null || (b == "integer" && any && (anyText || anyReal || anyBlob)))
            t = !any ? (b == "integer" ? Ty.Int : b == "real" ? Ty.Float : Ty.NVarChar)
                : anyText ? (rows.All(r => r[i] == null || r[i] is string s && StoredDate.IsMatch(s)) ? Ty.DateTime : Ty.NVarChar)
                : anyBlob ? Ty.VarBinary : anyReal ? Ty.Float : Ty.Int;
        if (t == Ty.Int && anyBig) t = Ty.BigInt;
        col.Type = t.Value;
        var conv = new object[rows.Count];
        try { for (int k = 0; k < rows.Count; k++) conv[k] = To(col.Type, rows[k][i]); }
        catch (Exception) when (col.Type != Ty.NVarChar)
        {
            col.Type = Ty.NVarChar;
            for (int k = 0; k < rows.Count; k++) conv[k] = To(col.Type, rows[k][i]);
        }
        if (col.Type == Ty.NVarChar && conv.Any(v => v is string s && s.Length > 4000)) col.Type = Ty.NVarMax;
        for (int k = 0; k < rows.Count; k++) rows[k][i] = conv[k];
        return col;
    }

    static object To(Ty t, object v)
    {
        if (v == null) return null;
        return t switch
        {
            Ty.Int => checked((int)(v is long l ? l : v is double d && d == Math.Floor(d) ? (long)d : Functions.ToLong((string)v))),
            Ty.BigInt => v is long l ? l : v is double d && d == Math.Floor(d) ? (long)d : Functions.ToLong((string)v),
            Ty.Bit => v is long l ? l != 0 : v is double d ? d != 0 : ((string)v).Trim().ToLowerInvariant() is "1" or "true" ? true : ((string)v).Trim().ToLowerInvariant() is "0" or "false" ? false : throw new FormatException(),
            Ty.Float => v is long l ? (double)l : v is double d ? d : double.Parse((string)v, CultureInfo.InvariantCulture),
            Ty.Decimal => v is long l ? (decimal)l : v is double d ? (decimal)d : decimal.Parse((string)v, NumberStyles.Float, CultureInfo.InvariantCulture),
            Ty.DateTime => v is string s ? Functions.ParseDate(s) ?? throw new FormatException() : throw new FormatException(),
            Ty.VarBinary => v is byte[] ? v : Encoding.UTF8.GetBytes(Functions.Text(v)),
            _ => Functions.Text(v),
        };
    }
}
