// SQL Server stand-in (not the real product): translates parsed T-SQL queries and DML into SQLite SQL with bound parameters, typing every expression as SQL Server would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    sealed class OutCol { public string Name; public TType Type; }

    sealed class Source { public string Alias, Sql; public TableInfo Table; public List<OutCol> Cols; }

    sealed class Scope
    {
        public Scope Parent;
        public List<Source> Sources = new List<Source>();
        public Dictionary<string, List<OutCol>> Ctes;
    }

    struct X
    {
        public string S; public TType T;
        public X(string s, TType t) { S = s; T = t; }
    }

    sealed class InsertPlan { public string Sql, KeySql; public TableInfo Table; public List<ColInfo> KeyCols; }

    sealed class Translator
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        public static readonly HashSet<string> KnownFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ISNULL", "COALESCE", "NULLIF", "COUNT", "COUNT_BIG", "SUM", "AVG", "MIN", "MAX", "GETDATE", "SYSDATETIME", "GETUTCDATE", "SYSUTCDATETIME",
            "NEWID", "LEN", "DATALENGTH", "CHARINDEX", "PATINDEX", "SUBSTRING", "LEFT", "RIGHT", "LTRIM", "RTRIM", "TRIM", "UPPER", "LOWER", "REPLACE",
            "QUOTENAME", "STUFF", "REPLICATE", "SPACE", "REVERSE", "CONCAT", "DATEADD", "DATEDIFF", "DATEPART", "DATENAME", "YEAR", "MONTH", "DAY",
            "ABS", "ROUND", "FLOOR", "CEILING", "ISNUMERIC", "ISDATE", "DB_NAME", "DB_ID", "OBJECT_ID", "OBJECT_NAME", "ERROR_MESSAGE", "ERROR_NUMBER",
            "ERROR_SEVERITY", "ERROR_STATE", "ERROR_LINE", "ERROR_PROCEDURE", "XACT_STATE", "SCOPE_IDENTITY", "SUSER_SNAME", "SUSER_NAME", "USER_NAME",
            "HOST_NAME", "APP_NAME",
        };
        static readonly HashSet<string> Aggregates = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "COUNT", "COUNT_BIG", "SUM", "AVG", "MIN", "MAX" };

        readonly Batch b;
        readonly Engine eng;
        public readonly List<object> Params = new List<object>();
        readonly Dictionary<TableRef, Source> sourceOf = new Dictionary<TableRef, Source>();

        public Translator(Batch batch) { b = batch; eng = batch.Engine; }

        string P(object v) { Params.Add(v); return "$p" + Params.Count; }
        public static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
        static string Str(string s) => "'" + s.Replace("'", "''") + "'";
        static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        static TsqlError Err(int n, string m, ErrKind k = ErrKind.Statement) => new TsqlError(n, m, k);

        // ---------------- queries ----------------

        /// <summary>A SELECT statement as SQLite SQL with its result columns; 'names' forces the output column aliases.</summary>
        public (string Sql, List<OutCol> Cols) Select(SelectStmt q, Scope outer, IList<string> names = null)
        {
            var sc = new Scope { Parent = outer };
            var sb = new StringBuilder();
            if (q.Ctes.Count > 0)
            {
                sc.Ctes = new Dictionary<string, List<OutCol>>(StringComparer.OrdinalIgnoreCase);
                var defs = new List<string>();
                foreach (Cte cte in q.Ctes)
                {
                    QueryExpr anchor = cte.Q.Body;
                    while (anchor is SetQuery sq) anchor = sq.L;
                    var (_, acols) = Select(new SelectStmt { Body = anchor }, sc);
                    if (cte.Cols != null && cte.Cols.Count != acols.Count)
                        throw Err(8158, $"'{cte.Name}' has {(acols.Count > cte.Cols.Count ? "more" : "fewer")} columns than were specified in the column list.", ErrKind.Compile);
                    var cols = new List<OutCol>();
                    for (int i = 0; i < acols.Count; i++)
                    {
                        string n = cte.Cols != null ? cte.Cols[i] : acols[i].Name;
                        if (n.Length == 0) throw Err(8155, $"No column name was specified for column {i + 1} of '{cte.Name}'.", ErrKind.Compile);
                        cols.Add(new OutCol { Name = n, Type = acols[i].Type });
                    }
                    sc.Ctes[cte.Name] = cols;
                    var (csql, full) = Select(cte.Q, sc, cols.Select(c => c.Name).ToList());
                    for (int i = 0; i < cols.Count && i < full.Count; i++) cols[i].Type = TType.Higher(cols[i].Type, full[i].Type);
                    defs.Add(Q(cte.Name) + "(" + string.Join(", ", cols.Select(c => Q(c.Name))) + ") AS (" + csql + ")");
                }
                sb.Append("WITH RECURSIVE ").Append(string.Join(", ", defs)).Append(' ');
            }
            var (body, outCols) = Body(q.Body, sc, names, q.OrderBy);
            sb.Append(body);
            return (sb.ToString(), outCols);
        }

        (string, List<OutCol>) Body(QueryExpr e, Scope sc, IList<string> names, List<OrderItem> orderBy)
        {
            switch (e)
            {
                case QuerySpec s: return Spec(s, sc, names, orderBy);
                case ParenQuery pq when orderBy.Count == 0: return Select(pq.Q, sc, names);
                default:
                {
                    var (sql, cols) = Compound(e, sc, names);
                    if (orderBy.Count > 0)
                        sql += " ORDER BY " + string.Join(", ", orderBy.Select(o => CompoundOrder(o, cols, names) + (o.Desc ? " DESC" : "")));
                    return (sql, cols);
                }
            }
        }

        (string, List<OutCol>) Compound(QueryExpr e, Scope sc, IList<string> names)
        {
            if (!(e is SetQuery u))
            {
                var (sql, cols) = e is ParenQuery pq ? Select(pq.Q, sc, names) : Spec((QuerySpec)e, sc, names, null);
                bool wrap = e is ParenQuery || ((QuerySpec)e).Top != null;
                return (wrap ? "SELECT * FROM (" + sql + ")" : sql, cols);
            }
            var (ls, lc) = Compound(u.L, sc, names);
            var (rs, rc) = u.R is SetQuery ? Wrap(Compound(u.R, sc, null)) : Compound(u.R, sc, null);
            if (lc.Count != rc.Count)
                throw Err(205, "All queries combined using a UNION, INTERSECT or EXCEPT operator must have an equal number of expressions in their target lists.", ErrKind.Compile);
            var outCols = lc.Select((c, i) => new OutCol { Name = c.Name, Type = TType.Higher(c.Type, rc[i].Type) }).ToList();
            return (ls + " " + u.Op + " " + rs, outCols);
        }

        static (string, List<OutCol>) Wrap((string Sql, List<OutCol> Cols) q) => ("SELECT * FROM (" + q.Sql + ")", q.Cols);

        string CompoundOrder(OrderItem o, List<OutCol> cols, IList<string> names)
        {
            if (o.E is Lit l && l.Value is long n && n >= 1 && n <= cols.Count) return n.ToString(Inv);
            if (o.E is ColRef c)
            {
                string col = c.Parts[c.Parts.Count - 1];
                int i = cols.FindIndex(x => Eq(x.Name, col));
                if (i >= 0) return Q(names != null && i < names.Count ? names[i] : OutAlias(cols[i], i)) + (cols[i].Type?.IsString == true ? " COLLATE NOCASE" : "");
            }
            throw Err(104, "ORDER BY items must appear in the select list if the statement contains a UNION, INTERSECT or EXCEPT operator.", ErrKind.Compile);
        }

        static string OutAlias(OutCol c, int i) => c.Name.Length > 0 ? c.Name : "__c" + i;

        (string, List<OutCol>) Spec(QuerySpec s, Scope outer, IList<string> names, List<OrderItem> orderBy)
        {
            var sc = new Scope { Parent = outer };
            foreach (TableRef r in s.From) Collect(r, sc);
            if (s.Into != null) throw TsqlError.Unsupported("SELECT INTO");
            string from = s.From.Count > 0 ? " FROM " + string.Join(", ", s.From.Select(r => Emit(r, sc))) : "";
            var items = new List<string>();
            var cols = new List<OutCol>();
            string Alias(string name) => names != null && cols.Count < names.Count ? names[cols.Count] : name.Length > 0 ? name : "__c" + cols.Count;
            foreach (SelItem it in s.Items)
            {
                if (it.E is Star st)
                {
                    foreach (var (src, c) in Expand(st, sc))
                    {
                        items.Add(Q(src.Alias) + "." + Q(c.Name) + " AS " + Q(Alias(c.Name)));
                        cols.Add(new OutCol { Name = c.Name, Type = c.Type });
                    }
                    continue;
                }
                X x = Gen(it.E, sc);
                string name = it.Alias ?? (it.E is ColRef cr ? cr.Parts[cr.Parts.Count - 1] : "");
                items.Add(x.S + " AS " + Q(Alias(name)));
                cols.Add(new OutCol { Name = name, Type = x.T });
            }
            var sb = new StringBuilder("SELECT ");
            if (s.Distinct) sb.Append("DISTINCT ");
            sb.Append(string.Join(", ", items)).Append(from);
            if (s.Where != null) sb.Append(" WHERE ").Append(Gen(s.Where, sc).S);
            if (s.GroupBy.Count > 0) sb.Append(" GROUP BY ").Append(string.Join(", ", s.GroupBy.Select(g => Gen(g, sc).S)));
            if (s.Having != null) sb.Append(" HAVING ").Append(Gen(s.Having, sc).S);
            if (orderBy != null && orderBy.Count > 0)
            {
                var parts = new List<string>();
                foreach (OrderItem o in orderBy)
                {
                    string term = null;
                    TType type = null;
                    if (o.E is Lit l && l.Value is long n && n >= 1 && n <= cols.Count) term = n.ToString(Inv);
                    else if (o.E is ColRef c && c.Parts.Count == 1)
                    {
                        int i = cols.FindIndex(x => Eq(x.Name, c.Parts[0]));
                        if (i >= 0) { term = Q(names != null && i < names.Count ? names[i] : OutAlias(cols[i], i)); type = cols[i].Type; }
                    }
                    if (term == null) { X x = Gen(o.E, sc); term = x.S; type = x.T; }
                    if (type?.IsString == true) term += " COLLATE NOCASE";
                    parts.Add(term + (o.Desc ? " DESC" : ""));
                }
                sb.Append(" ORDER BY ").Append(string.Join(", ", parts));
            }
            if (s.Top != null)
            {
                if (s.TopPercent) throw TsqlError.Unsupported("TOP PERCENT");
                if (s.TopTies) throw TsqlError.Unsupported("TOP WITH TIES");
                sb.Append(" LIMIT ").Append(Gen(s.Top, sc).S);
            }
            return (sb.ToString(), cols);
        }

        IEnumerable<(Source, OutCol)> Expand(Star st, Scope sc)
        {
            if (st.Qualifier == null)
            {
                if (sc.Sources.Count == 0) throw Err(263, "Must specify table to select from.", ErrKind.Compile);
                return sc.Sources.SelectMany(src => src.Cols.Select(c => (src, c)));
            }
            string q = st.Qualifier[st.Qualifier.Count - 1];
            Source s = sc.Sources.FirstOrDefault(x => Eq(x.Alias, q));
            if (s == null) throw Err(4104, $"The multi-part identifier \"{string.Join(".", st.Qualifier)}\" could not be bound.", ErrKind.Compile);
            return s.Cols.Select(c => (s, c));
        }

        // ---------------- FROM ----------------

        void Collect(TableRef r, Scope sc)
        {
            Source src;
            switch (r)
            {
                case JoinRef j: Collect(j.L, sc); Collect(j.R, sc); return;
                case DerivedTable d:
                {
                    if (d.Alias == null) throw Err(102, "Incorrect syntax near ')'.", ErrKind.Compile);
                    var (sql, cols) = Select(d.Q, sc.Parent, d.Cols);
                    if (d.Cols != null)
                    {
                        if (d.Cols.Count != cols.Count) throw Err(8158, $"'{d.Alias}' has more columns than were specified in the column list.", ErrKind.Compile);
                        cols = cols.Select((c, i) => new OutCol { Name = d.Cols[i], Type = c.Type }).ToList();
                    }
                    int unnamed = cols.FindIndex(c => c.Name.Length == 0);
                    if (unnamed >= 0) throw Err(8155, $"No column name was specified for column {unnamed + 1} of '{d.Alias}'.", ErrKind.Compile);
                    src = new Source { Alias = d.Alias, Sql = "(" + sql + ") AS " + Q(d.Alias), Cols = cols };
                    break;
                }
                default: src = Resolve((NamedTable)r, sc); break;
            }
            if (sc.Sources.Any(x => Eq(x.Alias, src.Alias)))
                throw Err(1013, $"The objects \"{src.Alias}\" and \"{src.Alias}\" in the FROM clause have the same exposed names. Use correlation names to distinguish them.", ErrKind.Compile);
            sc.Sources.Add(src);
            sourceOf[r] = src;
        }

        string Emit(TableRef r, Scope sc)
        {
            if (!(r is JoinRef j)) return sourceOf[r].Sql;
            string right = j.R is JoinRef ? "(" + Emit(j.R, sc) + ")" : Emit(j.R, sc);
            return Emit(j.L, sc) + " " + (j.Kind == "CROSS" ? "CROSS" : j.Kind) + " JOIN " + right + (j.On != null ? " ON " + Gen(j.On, sc).S : "");
        }

        /// <summary>A named table source: catalog table, table variable, CTE, or a system view.</summary>
        Source Resolve(NamedTable n, Scope sc)
        {
            var parts = n.Parts;
            string name = parts[parts.Count - 1];
            string schema = parts.Count >= 2 ? parts[parts.Count - 2] : null;
            string dbName = parts.Count >= 3 ? parts[parts.Count - 3] : null;
            string written = string.Join(".", parts);
            string alias = n.Alias ?? name;
            if (n.Args != null) throw new TsqlError(208, $"Invalid object name '{written}'.");
            if (name.StartsWith("@"))
            {
                if (!b.TableVars.TryGetValue(name, out TableInfo tv)) throw Err(1087, $"Must declare the table variable \"{name}\".", ErrKind.Compile);
                return TableSource(tv, alias);
            }
            if (Eq(schema, "sys")) return SystemView(name, alias) ?? throw new TsqlError(208, $"Invalid object name '{written}'.");
            if (Eq(schema, "INFORMATION_SCHEMA"))
                return InfoView(name, alias, Engine.CanonDb(string.IsNullOrEmpty(dbName) ? b.Session.Database : dbName)) ?? throw new TsqlError(208, $"Invalid object name '{written}'.");
            if (string.IsNullOrEmpty(schema) && dbName == null)
                for (Scope s = sc; s != null; s = s.Parent)
                    if (s.Ctes != null && s.Ctes.TryGetValue(name, out List<OutCol> cols))
                        return new Source { Alias = alias, Sql = Q(name) + " AS " + Q(alias), Cols = cols };
            TableInfo ti = eng.Table(name) ?? throw TsqlError.InvalidObject(written);
            return TableSource(ti, alias);
        }

        static Source TableSource(TableInfo ti, string alias) =>
            new Source { Alias = alias, Table = ti, Sql = ti.SqlName + " AS " + Q(alias), Cols = ti.Cols.Select(c => new OutCol { Name = c.Name, Type = c.Type }).ToList() };

        static Source View(string alias, string sql, params (string Name, TType Type)[] cols) =>
            new Source { Alias = alias, Sql = "(" + sql + ") AS " + Q(alias), Cols = cols.Select(c => new OutCol { Name = c.Name, Type = c.Type }).ToList() };

        static Source SystemView(string name, string alias)
        {
            switch (name.ToLowerInvariant())
            {
                case "objects": case "tables":
                    return View(alias, "SELECT id + 1000000 AS object_id, name, 1 AS schema_id, 'U' AS type, 'USER_TABLE' AS type_desc, 0 AS is_ms_shipped FROM __ss_tables",
                        ("object_id", TType.Int), ("name", TType.SysName), ("schema_id", TType.Int), ("type", TType.Of("char", 2)), ("type_desc", TType.Of("nvarchar", 60)), ("is_ms_shipped", TType.Bit));
                case "columns":
                    return View(alias, "SELECT table_id + 1000000 AS object_id, name, ord AS column_id, nullable AS is_nullable, ident AS is_identity FROM __ss_columns",
                        ("object_id", TType.Int), ("name", TType.SysName), ("column_id", TType.Int), ("is_nullable", TType.Bit), ("is_identity", TType.Bit));
                case "schemas":
                    return View(alias, "SELECT 1 AS schema_id, 'dbo' AS name", ("schema_id", TType.Int), ("name", TType.SysName));
            }
            return null;
        }

        Source InfoView(string name, string alias, string dbName)
        {
            string d = P(dbName);
            TType nm = TType.SysName;
            switch (name.ToUpperInvariant())
            {
                case "TABLES":
                    return View(alias, $"SELECT db AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE FROM __ss_tables WHERE db = {d} COLLATE NOCASE",
                        ("TABLE_CATALOG", nm), ("TABLE_SCHEMA", nm), ("TABLE_NAME", nm), ("TABLE_TYPE", TType.Of("varchar", 10)));
                case "COLUMNS":
                    return View(alias, "SELECT t.db AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, t.name AS TABLE_NAME, c.name AS COLUMN_NAME, c.ord AS ORDINAL_POSITION, "
                        + "c.dflt AS COLUMN_DEFAULT, CASE WHEN c.nullable THEN 'YES' ELSE 'NO' END AS IS_NULLABLE, c.base AS DATA_TYPE, "
                        + "CASE WHEN c.base IN ('varchar','nvarchar','char','nchar') THEN c.size WHEN c.base IN ('text','ntext','xml') THEN -1 END AS CHARACTER_MAXIMUM_LENGTH, "
                        + "CASE WHEN c.prec > 0 THEN c.prec END AS NUMERIC_PRECISION, CASE WHEN c.base IN ('decimal','numeric','money','smallmoney','int','bigint','smallint','tinyint') THEN c.scale END AS NUMERIC_SCALE "
                        + $"FROM __ss_columns c JOIN __ss_tables t ON t.id = c.table_id WHERE t.db = {d} COLLATE NOCASE",
                        ("TABLE_CATALOG", nm), ("TABLE_SCHEMA", nm), ("TABLE_NAME", nm), ("COLUMN_NAME", nm), ("ORDINAL_POSITION", TType.Int),
                        ("COLUMN_DEFAULT", TType.Of("nvarchar", 4000)), ("IS_NULLABLE", TType.Of("varchar", 3)), ("DATA_TYPE", nm),
                        ("CHARACTER_MAXIMUM_LENGTH", TType.Int), ("NUMERIC_PRECISION", TType.Of("tinyint")), ("NUMERIC_SCALE", TType.Int));
                case "TABLE_CONSTRAINTS":
                    return View(alias, "SELECT db AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, pk_name AS CONSTRAINT_NAME, db AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, "
                        + $"name AS TABLE_NAME, 'PRIMARY KEY' AS CONSTRAINT_TYPE FROM __ss_tables WHERE pk_name IS NOT NULL AND db = {d} COLLATE NOCASE",
                        ("CONSTRAINT_CATALOG", nm), ("CONSTRAINT_SCHEMA", nm), ("CONSTRAINT_NAME", nm), ("TABLE_CATALOG", nm), ("TABLE_SCHEMA", nm),
                        ("TABLE_NAME", nm), ("CONSTRAINT_TYPE", TType.Of("varchar", 11)));
                case "KEY_COLUMN_USAGE":
                    return View(alias, "SELECT t.db AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, t.pk_name AS CONSTRAINT_NAME, t.db AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, "
                        + "t.name AS TABLE_NAME, c.name AS COLUMN_NAME, c.pk_ord AS ORDINAL_POSITION FROM __ss_columns c JOIN __ss_tables t ON t.id = c.table_id "
                        + $"WHERE c.pk_ord > 0 AND t.pk_name IS NOT NULL AND t.db = {d} COLLATE NOCASE",
                        ("CONSTRAINT_CATALOG", nm), ("CONSTRAINT_SCHEMA", nm), ("CONSTRAINT_NAME", nm), ("TABLE_CATALOG", nm), ("TABLE_SCHEMA", nm),
                        ("TABLE_NAME", nm), ("COLUMN_NAME", nm), ("ORDINAL_POSITION", TType.Int));
            }
            return null;
        }

        X Column(ColRef c, Scope sc)
        {
            var parts = c.Parts;
            string col = parts[parts.Count - 1];
            string qual = parts.Count >= 2 ? parts[parts.Count - 2] : null;
            for (Scope s = sc; s != null; s = s.Parent)
            {
                Source hit = null;
                OutCol hc = null;
                int count = 0;
                bool qualFound = false;
                foreach (Source src in s.Sources)
                {
                    if (qual != null && !Eq(src.Alias, qual)) continue;
                    qualFound = true;
                    OutCol oc = src.Cols.FirstOrDefault(x => Eq(x.Name, col));
                    if (oc != null) { count++; hit = src; hc = oc; }
                }
                if (count > 1) throw Err(209, $"Ambiguous column name '{col}'.", ErrKind.Compile);
                if (count == 1) return new X(Q(hit.Alias) + "." + Q(hc.Name), hc.Type);
                if (qual != null && qualFound) throw TsqlError.InvalidColumn(col);
            }
            if (qual != null) throw Err(4104, $"The multi-part identifier \"{string.Join(".", parts)}\" could not be bound.", ErrKind.Compile);
            throw TsqlError.InvalidColumn(col);
        }

        // ---------------- expressions ----------------

        public X Gen(Expr e, Scope sc)
        {
            switch (e)
            {
                case Lit l: return Literal(l);
                case VarRef v: return Var(v.Name);
                case ColRef c: return Column(c, sc);
                case Star _: throw Err(102, "Incorrect syntax near '*'.", ErrKind.Compile);
                case CastX c:
                {
                    X a = Gen(c.Arg, sc);
                    int style = c.Style is Lit sl && sl.Value is long st ? (int)st : 0;
                    return new X(Conv(a, c.To, false, style), c.To);
                }
                case Unary u:
                {
                    if (u.Op == "NOT") return new X("(NOT " + Gen(u.Arg, sc).S + ")", TType.Bit);
                    X a = Gen(u.Arg, sc);
                    if (a.T?.IsString == true) throw Err(8117, $"Operand data type {a.T.Name} is invalid for {(u.Op == "-" ? "minus" : "~")} operator.");
                    return new X("(" + u.Op + a.S + ")", a.T);
                }
                case Binary bx: return Bin(bx, sc);
                case IsNullX n: return new X("(" + Gen(n.Arg, sc).S + (n.Not ? " IS NOT NULL)" : " IS NULL)"), TType.Bit);
                case InX i: return In(i, sc);
                case BetweenX bt:
                {
                    X a = Gen(bt.Arg, sc), lo = Gen(bt.Lo, sc), hi = Gen(bt.Hi, sc);
                    TType t = TType.Higher(TType.Higher(a.T, lo.T), hi.T);
                    bool str = t?.IsString == true;
                    a = To(a, t); lo = To(lo, t); hi = To(hi, t);
                    return new X("(" + a.S + (str ? " COLLATE NOCASE" : "") + (bt.Not ? " NOT" : "") + " BETWEEN " + lo.S + " AND " + hi.S + ")", TType.Bit);
                }
                case ExistsX ex: return new X("EXISTS (" + Select(ex.Sub, sc).Sql + ")", TType.Bit);
                case CaseX cx: return Case(cx, sc);
                case SubqueryX sq:
                {
                    var (sql, cols) = Select(sq.Sub, sc);
                    if (cols.Count != 1) throw Err(116, "Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.", ErrKind.Compile);
                    return new X("(" + sql + ")", cols[0].Type);
                }
                case XmlX xx: return Xml(xx, sc);
                case Call call: return Func(call, sc);
            }
            throw new InvalidOperationException("unexpected expression " + e.GetType().Name);
        }

        static X Literal(Lit l)
        {
            switch (l.Value)
            {
                case null: return new X("NULL", null);
                case string s: return new X(Str(s), TType.Of(l.Unicode ? "nvarchar" : "varchar", Math.Max(1, s.Length)));
                case long n: return new X(n.ToString(Inv), n >= int.MinValue && n <= int.MaxValue ? TType.Int : TType.BigInt);
                case decimal m:
                {
                    string text = m.ToString(Inv);
                    int scale = text.Contains('.') ? text.Length - text.IndexOf('.') - 1 : 0;
                    int prec = Math.Max(1, text.TrimStart('-').Replace(".", "").TrimStart('0').Length);
                    return new X(text, TType.Of("decimal", Math.Max(prec, scale), scale));
                }
                case double d: return new X(d.ToString("R", Inv), TType.Float);
            }
            throw new InvalidOperationException();
        }

        X Var(string name)
        {
            if (name.StartsWith("@@"))
            {
                switch (name.ToUpperInvariant())
                {
                    case "@@ROWCOUNT": return new X(P((long)b.RowCount), TType.Int);
                    case "@@ERROR": return new X(P((long)b.LastError), TType.Int);
                    case "@@TRANCOUNT": return new X(P((long)eng.TranCount), TType.Int);
                    case "@@FETCH_STATUS": return new X(P((long)b.FetchStatus), TType.Int);
                    case "@@IDENTITY": return new X(P(b.LastIdentity), TType.Of("numeric", 38, 0));
                    case "@@SPID": return new X(P(51L), TType.SmallInt);
                    case "@@VERSION": return new X(P("Microsoft SQL Server 2019 - 15.0 (SQL Server stand-in over SQLite)"), TType.Of("nvarchar", 300));
                    case "@@SERVERNAME": return new X(P("localhost"), TType.SysName);
                    case "@@DATEFIRST": return new X(P(7L), TType.Of("tinyint"));
                    case "@@LANGUAGE": return new X(P("us_english"), TType.SysName);
                    case "@@NESTLEVEL": case "@@PROCID": return new X(P(0L), TType.Int);
                    case "@@MAX_PRECISION": return new X(P(38L), TType.Of("tinyint"));
                }
            }
            else if (b.Vars.TryGetValue(name, out Variable v)) return new X(P(v.Value), v.Type);
            throw Err(137, $"Must declare the scalar variable \"{name}\".", ErrKind.Compile);
        }

        /// <summary>SQL for converting x to type 'to' (assign: into a column, where a too long string is an error).</summary>
        public static string Conv(X x, TType to, bool assign, int style = 0)
        {
            if (x.S == "NULL" || to == null) return x.S;
            TType f = x.T;
            if (f != null && style == 0)
            {
                bool same = f.Canon == to.Canon && (!to.IsString || to.Size < 0 || f.Size >= 0 && f.Size <= to.Size)
                    && (to.Canon != "decimal" || f.Scale == to.Scale);
                bool widen = f.IsInt && to.IsInt && f.Rank <= to.Rank;
                if (same || widen) return x.S;
            }
            return $"tsql_conv('{to}', {x.S}, {style}, '{f?.ToString() ?? ""}', {(assign ? 1 : 0)})";
        }

        /// <summary>x converted to type t when their kinds differ (string against number, date or guid), as an implicit conversion.</summary>
        static X To(X x, TType t)
        {
            if (t == null || x.T == null || x.T.Canon == t.Canon) return x;
            if (x.T.IsString != t.IsString || x.T.IsTemporal && t.IsTemporal || t.IsTemporal && x.T.IsNumeric)
                return new X(Conv(x, t, false), t);
            return x;
        }

        X Compare(X l, string op, X r)
        {
            TType t = TType.Higher(l.T, r.T);
            l = To(l, t);
            r = To(r, t);
            bool str = (l.T?.IsString ?? true) && (r.T?.IsString ?? true) && (l.T != null || r.T != null);
            return new X("(" + l.S + (str ? " COLLATE NOCASE " : " ") + op + " " + r.S + ")", TType.Bit);
        }

        X In(InX i, Scope sc)
        {
            X a = Gen(i.Arg, sc);
            string not = i.Not ? " NOT" : "";
            if (i.Sub != null)
            {
                var (sql, cols) = Select(i.Sub, sc);
                if (cols.Count != 1) throw Err(116, "Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.", ErrKind.Compile);
                TType st = TType.Higher(a.T, cols[0].Type);
                a = To(a, st);
                return new X("(" + a.S + (a.T?.IsString == true ? " COLLATE NOCASE" : "") + not + " IN (" + sql + "))", TType.Bit);
            }
            List<X> list = i.List.Select(x => Gen(x, sc)).ToList();
            TType t = list.Aggregate(a.T, (acc, x) => TType.Higher(acc, x.T));
            a = To(a, t);
            return new X("(" + a.S + (t?.IsString == true ? " COLLATE NOCASE" : "") + not + " IN (" + string.Join(", ", list.Select(x => To(x, t).S)) + "))", TType.Bit);
        }

        X Case(CaseX c, Scope sc)
        {
            X op = c.Operand != null ? Gen(c.Operand, sc) : default;
            var whens = new List<(string, X)>();
            foreach (var (w, th) in c.Whens)
            {
                string cond = c.Operand != null ? Compare(op, "=", Gen(w, sc)).S : Gen(w, sc).S;
                whens.Add((cond, Gen(th, sc)));
            }
            X? els = c.Else != null ? Gen(c.Else, sc) : (X?)null;
            TType t = whens.Aggregate(els?.T, (acc, w) => TType.Higher(acc, w.Item2.T));
            var sb = new StringBuilder("CASE");
            foreach (var (cond, th) in whens) sb.Append(" WHEN ").Append(cond).Append(" THEN ").Append(To(th, t).S);
            if (els != null) sb.Append(" ELSE ").Append(To(els.Value, t).S);
            return new X(sb.Append(" END").ToString(), t);
        }

        static TType StringResult(TType a, TType b)
        {
            bool n = a?.Canon == "nvarchar" || b?.Canon == "nvarchar";
            int size = a == null || b == null || a.Size < 0 || b.Size < 0 ? -1 : a.Size + b.Size;
            if (size > (n ? 4000 : 8000)) size = -1;
            return TType.Of(n ? "nvarchar" : "varchar", size);
        }

        X Bin(Binary bx, Scope sc)
        {
            switch (bx.Op)
            {
                case "AND": case "OR": return new X("(" + Gen(bx.L, sc).S + " " + bx.Op + " " + Gen(bx.R, sc).S + ")", TType.Bit);
                case "LIKE": case "NOT LIKE":
                {
                    string s = "tsql_like(" + Text(Gen(bx.L, sc)) + ", " + Text(Gen(bx.R, sc)) + ")";
                    return new X(bx.Op == "LIKE" ? s : "(NOT " + s + ")", TType.Bit);
                }
                case "=": case "<>": case "<": case ">": case "<=": case ">=": return Compare(Gen(bx.L, sc), bx.Op, Gen(bx.R, sc));
            }
            X a = Gen(bx.L, sc), c = Gen(bx.R, sc);
            bool aStr = a.T?.IsString == true, cStr = c.T?.IsString == true;
            if (bx.Op == "+" && (aStr || cStr) && (aStr || a.T == null) && (cStr || c.T == null))
                return new X("(" + a.S + " || " + c.S + ")", StringResult(a.T, c.T));
            if ((bx.Op == "+" || bx.Op == "-") && a.T?.IsTemporal == true && (c.T?.IsNumeric == true || c.T == null))
            {
                string n = bx.Op == "-" ? "(-" + c.S + ")" : c.S;
                string d = "tsql_dateadd('day', " + n + ", " + a.S + ")";
                return new X(a.T.Canon == "date" ? Conv(new X(d, TType.DateTime), a.T, false) : d, a.T);
            }
            if (bx.Op == "+" && c.T?.IsTemporal == true && a.T?.IsNumeric == true) return new X("tsql_dateadd('day', " + a.S + ", " + c.S + ")", c.T);
            if (bx.Op == "-" && a.T?.IsTemporal == true && c.T?.IsTemporal == true)
                return new X("tsql_conv('datetime', tsql_datediff('day', " + c.S + ", " + a.S + "), 0, 'int', 0)", TType.DateTime);
            TType t = TType.Higher(a.T, c.T);
            if (t?.IsString == true || t?.Canon == "uniqueidentifier")
                throw Err(8117, $"Operand data type {t.Name} is invalid for {OpName(bx.Op)} operator.");
            if (t != null && t.IsTemporal) throw Err(8117, $"Operand data type {t.Name} is invalid for {OpName(bx.Op)} operator.");
            a = To(a, t);
            c = To(c, t);
            if (t?.Canon == "bit") t = TType.Int;
            switch (bx.Op)
            {
                case "/": return new X("(" + a.S + " / tsql_divisor(" + c.S + "))", t ?? TType.Int);
                case "%": return new X("(" + a.S + " % tsql_divisor(" + c.S + "))", t ?? TType.Int);
                case "^": return new X("((" + a.S + " | " + c.S + ") - (" + a.S + " & " + c.S + "))", t ?? TType.Int);
                default: return new X("(" + a.S + " " + bx.Op + " " + c.S + ")", t ?? TType.Int);
            }
        }

        static string OpName(string op) => op == "+" ? "add" : op == "-" ? "subtract" : op == "*" ? "multiply" : op == "/" ? "divide" : op == "%" ? "modulo" : "boolean " + op;

        /// <summary>A value as text for string functions (dates formatted as SQL Server does).</summary>
        static string Text(X x) => x.T == null || x.T.IsString ? x.S : Conv(x, TType.VarcharMax, false);

        static TType TextType(X x) => x.T?.Canon == "nvarchar" ? TType.NVarcharMax : TType.VarcharMax;

        X Xml(XmlX xx, Scope sc)
        {
            SelectStmt q = xx.Sub;
            if (q.ForXmlMode != "PATH" || q.ForXmlPath.Length > 0) throw TsqlError.Unsupported("FOR XML " + q.ForXmlMode);
            var (sql, cols) = Select(q, sc, new[] { "x" });
            if (cols.Count != 1) throw TsqlError.Unsupported("FOR XML PATH with more than one column");
            string name = cols[0].Name;
            string v = xx.ValueType != null ? "\"x\"" : name.Length == 0 ? "tsql_xmlesc(\"x\")" : $"'<{name}>' || tsql_xmlesc(\"x\") || '</{name}>'";
            string agg = "(SELECT group_concat(" + v + ", '') FROM (" + sql + "))";
            if (xx.ValueType == null) return new X(agg, TType.NVarcharMax);
            return new X(Conv(new X(agg, TType.NVarcharMax), xx.ValueType, false), xx.ValueType);
        }

        X Func(Call c, Scope sc)
        {
            string u = c.Name.ToUpperInvariant();
            if (c.Schema != null || !KnownFunctions.Contains(u))
                throw c.Schema != null
                    ? Err(4121, $"Cannot find either column \"{c.Schema}\" or the user-defined function or aggregate \"{c.Schema}.{c.Name}\", or the name is ambiguous.", ErrKind.Compile)
                    : Err(195, $"'{c.Name}' is not a recognized built-in function name.", ErrKind.Compile);
            if ((c.StarArg && u != "COUNT" && u != "COUNT_BIG") || (c.Distinct && !Aggregates.Contains(u)))
                throw Err(102, "Incorrect syntax near '*'.", ErrKind.Compile);
            List<X> a = c.Args.Select(x => Gen(x, sc)).ToList();
            void N(int min, int max)
            {
                if (c.StarArg && min <= 1) return;
                if (a.Count < min || a.Count > max)
                    throw Err(174, $"The {c.Name.ToLowerInvariant()} function requires {min} argument(s).", ErrKind.Compile);
            }
            string Args() => string.Join(", ", a.Select(x => x.S));
            string Fn(string name) => name + "(" + Args() + ")";
            string dist = c.Distinct ? "DISTINCT " : "";
            switch (u)
            {
                case "ISNULL": N(2, 2); return new X("ifnull(" + a[0].S + ", " + To(a[1], a[0].T).S + ")", a[0].T ?? a[1].T);
                case "COALESCE":
                {
                    N(2, 254);
                    TType t = a.Aggregate((TType)null, (acc, x) => TType.Higher(acc, x.T));
                    return new X("coalesce(" + string.Join(", ", a.Select(x => To(x, t).S)) + ")", t);
                }
                case "NULLIF": N(2, 2); return new X("nullif(" + a[0].S + ", " + To(a[1], a[0].T).S + ")", a[0].T);
                case "COUNT": N(1, 1); return new X(c.StarArg ? "count(*)" : "count(" + dist + a[0].S + ")", TType.Int);
                case "COUNT_BIG": N(1, 1); return new X(c.StarArg ? "count(*)" : "count(" + dist + a[0].S + ")", TType.BigInt);
                case "SUM":
                {
                    N(1, 1);
                    TType t = a[0].T == null ? TType.Int : a[0].T.IsInt && a[0].T.Name != "bigint" ? TType.Int : a[0].T.Canon == "decimal" ? TType.Of("decimal", 38, a[0].T.Scale) : a[0].T;
                    return new X("sum(" + dist + a[0].S + ")", t);
                }
                case "AVG":
                    N(1, 1);
                    if (a[0].T?.IsInt == true) return new X("CAST(avg(" + dist + a[0].S + ") AS INTEGER)", a[0].T.Name == "bigint" ? TType.BigInt : TType.Int);
                    return new X("avg(" + dist + a[0].S + ")", a[0].T?.Canon == "decimal" ? TType.Of("decimal", 38, Math.Max((int)a[0].T.Scale, 6)) : a[0].T ?? TType.Int);
                case "MIN": case "MAX": N(1, 1); return new X(u.ToLowerInvariant() + "(" + dist + a[0].S + ")", a[0].T);
                case "GETDATE": case "SYSDATETIME": N(0, 0); return new X("tsql_now()", TType.DateTime);
                case "GETUTCDATE": case "SYSUTCDATETIME": N(0, 0); return new X("tsql_utcnow()", TType.DateTime);
                case "NEWID": N(0, 0); return new X("tsql_newid()", TType.Guid);
                case "LEN": N(1, 1); return new X("tsql_len(" + Text(a[0]) + ")", TType.Int);
                case "DATALENGTH":
                    N(1, 1);
                    return new X(a[0].T?.Canon == "nvarchar" ? "(2 * length(" + a[0].S + "))" : "length(CAST(" + a[0].S + " AS BLOB))", TType.Int);
                case "CHARINDEX": N(2, 3); return new X("tsql_charindex(" + string.Join(", ", a.Select((x, i) => i < 2 ? Text(x) : x.S)) + ")", TType.Int);
                case "PATINDEX": N(2, 2); return new X("tsql_patindex(" + Text(a[0]) + ", " + Text(a[1]) + ")", TType.Int);
                case "SUBSTRING": N(3, 3); return new X("tsql_substring(" + Text(a[0]) + ", " + a[1].S + ", " + a[2].S + ")", TextType(a[0]));
                case "LEFT": case "RIGHT": N(2, 2); return new X("tsql_" + u.ToLowerInvariant() + "(" + Text(a[0]) + ", " + a[1].S + ")", TextType(a[0]));
                case "LTRIM": case "RTRIM": case "TRIM": case "UPPER": case "LOWER":
                {
                    N(1, 1);
                    TType t = a[0].T?.IsString == true ? a[0].T : TType.VarcharMax;
                    string fn = u == "LTRIM" ? "ltrim" : u == "RTRIM" ? "rtrim" : u == "TRIM" ? "trim" : "tsql_" + u.ToLowerInvariant();
                    return new X(fn + "(" + Text(a[0]) + (u.EndsWith("TRIM") ? ", ' '" : "") + ")", t);
                }
                case "REPLACE": N(3, 3); return new X("tsql_replace(" + string.Join(", ", a.Select(Text)) + ")", TextType(a[0]));
                case "QUOTENAME": N(1, 2); return new X("tsql_quotename(" + string.Join(", ", a.Select(Text)) + ")", TType.Of("nvarchar", 258));
                case "STUFF": N(4, 4); return new X("tsql_stuff(" + Text(a[0]) + ", " + a[1].S + ", " + a[2].S + ", " + Text(a[3]) + ")", TextType(a[0]));
                case "REPLICATE": N(2, 2); return new X("tsql_replicate(" + Text(a[0]) + ", " + a[1].S + ")", TextType(a[0]));
                case "SPACE": N(1, 1); return new X("tsql_replicate(' ', " + a[0].S + ")", TType.VarcharMax);
                case "REVERSE": N(1, 1); return new X("tsql_reverse(" + Text(a[0]) + ")", TextType(a[0]));
                case "CONCAT":
                    N(2, 254);
                    return new X("(" + string.Join(" || ", a.Select(x => "ifnull(" + Text(x) + ", '')")) + ")", a.Any(x => x.T?.Canon == "nvarchar") ? TType.NVarcharMax : TType.VarcharMax);
                case "DATEADD":
                {
                    N(2, 2);
                    TType t = a[1].T?.IsTemporal == true ? a[1].T : TType.DateTime;
                    string d = "tsql_dateadd(" + Str(c.DatePart) + ", " + a[0].S + ", " + a[1].S + ")";
                    return new X(t.Canon == "date" ? Conv(new X(d, TType.DateTime), t, false) : d, t);
                }
                case "DATEDIFF": N(2, 2); return new X("tsql_datediff(" + Str(c.DatePart) + ", " + Args() + ")", TType.Int);
                case "DATEPART": N(1, 1); return new X("tsql_datepart(" + Str(c.DatePart) + ", " + Args() + ")", TType.Int);
                case "DATENAME": N(1, 1); return new X("tsql_datename(" + Str(c.DatePart) + ", " + Args() + ")", TType.Of("nvarchar", 30));
                case "YEAR": case "MONTH": case "DAY": N(1, 1); return new X("tsql_datepart(" + Str(u.ToLowerInvariant()) + ", " + Args() + ")", TType.Int);
                case "ABS": N(1, 1); return new X(Fn("abs"), a[0].T);
                case "ROUND": N(2, 3); return new X(a[0].T?.IsInt == true ? "CAST(round(" + a[0].S + ", " + a[1].S + ") AS INTEGER)" : "round(" + a[0].S + ", " + a[1].S + ")", a[0].T);
                case "FLOOR": case "CEILING": N(1, 1); return new X(Fn("tsql_" + u.ToLowerInvariant()), a[0].T);
                case "ISNUMERIC": N(1, 1); return new X("tsql_isnumeric(" + Text(a[0]) + ")", TType.Int);
                case "ISDATE": N(1, 1); return new X("tsql_isdate(" + Text(a[0]) + ")", TType.Int);
                case "DB_NAME": N(0, 1); return new X(a.Count == 0 ? P(Engine.CanonDb(b.Session.Database)) : Fn("tsql_db_name"), TType.SysName);
                case "DB_ID": N(0, 1); return new X(a.Count == 0 ? P((long)eng.DbId(b.Session.Database)) : Fn("tsql_db_id"), TType.SmallInt);
                case "OBJECT_ID": N(1, 2); return new X("tsql_object_id(" + Text(a[0]) + ")", TType.Int);
                case "OBJECT_NAME": N(1, 2); return new X("tsql_object_name(" + a[0].S + ")", TType.SysName);
                case "ERROR_MESSAGE": N(0, 0); return new X(P(b.CurrentError?.Message), TType.Of("nvarchar", 4000));
                case "ERROR_NUMBER": N(0, 0); return new X(P(b.CurrentError == null ? null : (object)(long)b.CurrentError.Number), TType.Int);
                case "ERROR_SEVERITY": N(0, 0); return new X(P(b.CurrentError == null ? null : (object)(long)b.CurrentError.Severity), TType.Int);
                case "ERROR_STATE": N(0, 0); return new X(P(b.CurrentError == null ? null : (object)(long)b.CurrentError.State), TType.Int);
                case "ERROR_LINE": N(0, 0); return new X(P(b.CurrentError == null ? null : (object)(long)Math.Max(1, b.CurrentError.Line)), TType.Int);
                case "ERROR_PROCEDURE": N(0, 0); return new X("NULL", TType.Of("nvarchar", 128));
                case "XACT_STATE": N(0, 0); return new X(P((long)eng.XactState), TType.SmallInt);
                case "SCOPE_IDENTITY": N(0, 0); return new X(P(b.LastIdentity), TType.Of("numeric", 38, 0));
                case "SUSER_SNAME": case "SUSER_NAME": N(0, 1); return new X(P("sa"), TType.SysName);
                case "USER_NAME": N(0, 1); return new X(P("dbo"), TType.SysName);
                case "HOST_NAME": N(0, 0); return new X(P(Environment.MachineName), TType.SysName);
                case "APP_NAME": N(0, 0); return new X(P(""), TType.SysName);
            }
            throw Err(195, $"'{c.Name}' is not a recognized built-in function name.", ErrKind.Compile);
        }

        // ---------------- DML ----------------

        TableInfo Target(NamedTable n)
        {
            string name = n.Parts[n.Parts.Count - 1];
            if (name.StartsWith("@"))
                return b.TableVars.TryGetValue(name, out TableInfo tv) ? tv : throw Err(1087, $"Must declare the table variable \"{name}\".", ErrKind.Compile);
            if (n.Parts.Count >= 2 && (Eq(n.Parts[n.Parts.Count - 2], "sys") || Eq(n.Parts[n.Parts.Count - 2], "INFORMATION_SCHEMA")))
                throw Err(259, "Ad hoc updates to system catalogs are not allowed.");
            return eng.Table(name) ?? throw TsqlError.InvalidObject(string.Join(".", n.Parts));
        }

        static string NotNull(string sql, ColInfo col, TableInfo ti, string verb) =>
            col.Nullable ? sql : $"tsql_notnull({sql}, {Str(col.Name)}, {Str(ti.FullName)}, {Str(verb)})";

        string DefaultValue(ColInfo col, TableInfo ti, string verb)
        {
            if (col.Default != null)
            {
                Expr e = new Parser(col.Default).Expr();
                return NotNull(Conv(Gen(e, new Scope()), col.Type, true), col, ti, verb);
            }
            return NotNull("NULL", col, ti, verb);
        }

        public InsertPlan Insert(InsertSt s)
        {
            TableInfo ti = Target(s.Target);
            var cols = new List<ColInfo>();
            if (s.Cols != null)
                foreach (string n in s.Cols)
                {
                    ColInfo col = ti.Find(n) ?? throw TsqlError.InvalidColumn(n);
                    if (cols.Contains(col))
                        throw Err(264, $"The column name '{col.Name}' is specified more than once in the SET clause or column list of an INSERT. A column cannot be assigned more than one value in the same clause. Modify the clause to make sure that a column is updated only once. If this statement updates or inserts columns into a view, column aliasing can conceal the duplication in your code.", ErrKind.Compile);
                    cols.Add(col);
                }
            else cols.AddRange(ti.Cols.Where(c => !c.Identity));
            bool identityInsert = b.State.IdentityInsert.Contains(ti.Name);
            ColInfo ident = cols.FirstOrDefault(c => c.Identity);
            if (ident != null && !identityInsert)
                throw Err(544, $"Cannot insert explicit value for identity column in table '{ti.Name}' when IDENTITY_INSERT is set to OFF.");
            // columns the statement leaves out get their default, an identity value, or NULL (an error for NOT NULL)
            var extraCols = new List<ColInfo>();
            var extraVals = new List<string>();
            foreach (ColInfo col in ti.Cols.Where(c => !cols.Contains(c)))
            {
                if (col.Identity)
                {
                    if (identityInsert) throw Err(545, $"Explicit value must be specified for identity column in table '{ti.Name}' either when IDENTITY_INSERT is set to ON or when a replication user is inserting into a NOT FOR REPLICATION identity column.");
                    if (col.RowId) continue;
                    extraCols.Add(col);
                    extraVals.Add($"(SELECT ifnull(max({Q(col.Name)}), {col.Seed - col.Inc}) + {col.Inc} FROM {ti.SqlName})");
                    continue;
                }
                if (col.Default == null && col.Nullable) continue;
                extraCols.Add(col);
                extraVals.Add(DefaultValue(col, ti, "INSERT"));
            }
            var allCols = cols.Concat(extraCols).ToList();
            string src;
            if (s.Rows != null)
            {
                var rows = new List<string>();
                foreach (List<Expr> row in s.Rows)
                {
                    if (row.Count < cols.Count)
                        throw Err(109, "There are more columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.", ErrKind.Compile);
                    if (row.Count > cols.Count)
                        throw Err(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.", ErrKind.Compile);
                    var vals = new List<string>();
                    for (int i = 0; i < cols.Count; i++)
                        vals.Add(row[i] == null ? DefaultValue(cols[i], ti, "INSERT") : NotNull(Conv(Gen(row[i], new Scope()), cols[i].Type, true), cols[i], ti, "INSERT"));
                    vals.AddRange(extraVals);
                    rows.Add("SELECT " + string.Join(", ", vals.Select((v, i) => v + " AS " + Q("c" + i))));
                }
                src = string.Join(" UNION ALL ", rows);
            }
            else if (s.DefaultValues)
            {
                if (cols.Count > 0) { allCols = extraCols; }
                src = allCols.Count == 0 ? null : "SELECT " + string.Join(", ", extraVals.Select((v, i) => v + " AS " + Q("c" + i)));
                cols.Clear();
            }
            else
            {
                SelectStmt q = s.Source;
                if (s.Ctes != null && s.Ctes.Count > 0) q = new SelectStmt { Ctes = s.Ctes, Body = q.Body, OrderBy = q.OrderBy };
                var names = Enumerable.Range(0, cols.Count).Select(i => "s" + i).ToList();
                var (ssql, scols) = Select(q, null, names);
                if (scols.Count < cols.Count)
                    throw Err(120, "The select list for the INSERT statement contains fewer items than the insert list. The number of SELECT values must match the number of INSERT columns.", ErrKind.Compile);
                if (scols.Count > cols.Count)
                    throw Err(121, "The select list for the INSERT statement contains more items than the insert list. The number of SELECT values must match the number of INSERT columns.", ErrKind.Compile);
                var vals = cols.Select((col, i) => NotNull(Conv(new X(Q("s" + i), scols[i].Type), col.Type, true), col, ti, "INSERT")).Concat(extraVals);
                src = "SELECT " + string.Join(", ", vals.Select((v, i) => v + " AS " + Q("c" + i))) + " FROM (" + ssql + ")";
            }
            var plan = new InsertPlan { Table = ti };
            plan.Sql = src == null
                ? "INSERT INTO " + ti.SqlName + " DEFAULT VALUES"
                : "INSERT INTO " + ti.SqlName + " (" + string.Join(", ", allCols.Select(c => Q(c.Name))) + ") " + src;
            var keys = ti.Cols.Where(c => c.PkOrd > 0).OrderBy(c => c.PkOrd).ToList();
            if (src != null && keys.Count > 0 && keys.All(allCols.Contains))
            {
                plan.KeyCols = keys;
                plan.KeySql = "SELECT " + string.Join(", ", keys.Select(k => Q("c" + allCols.IndexOf(k)))) + " FROM (" + src + ")";
            }
            return plan;
        }

        /// <summary>Flattens a FROM list into (source, join kind, ON) in order; the first has no kind, comma joins are CROSS.</summary>
        void Flatten(TableRef r, List<(TableRef R, string Kind, Expr On)> list, string kind)
        {
            if (r is JoinRef j)
            {
                Flatten(j.L, list, kind);
                if (j.R is JoinRef) throw TsqlError.Unsupported("nested joins in UPDATE or DELETE");
                list.Add((j.R, j.Kind, j.On));
            }
            else list.Add((r, kind, null));
        }

        /// <summary>The FROM clause of an UPDATE/DELETE: finds the target among the sources (or adds it).</summary>
        Source FromTarget(NamedTable target, List<TableRef> from, Scope sc)
        {
            foreach (TableRef r in from) Collect(r, sc);
            string name = target.Parts[target.Parts.Count - 1];
            var cand = sc.Sources.Where(x => Eq(x.Alias, name)).ToList();
            if (cand.Count == 0 && target.Parts.Count > 1) cand = sc.Sources.Where(x => x.Table != null && Eq(x.Table.Name, name)).ToList();
            if (cand.Count > 1) throw Err(8154, $"The table '{name}' is ambiguous.", ErrKind.Compile);
            if (cand.Count == 1)
            {
                if (cand[0].Table == null) throw TsqlError.Unsupported("UPDATE or DELETE of a derived table");
                return cand[0];
            }
            TableInfo ti = Target(target);
            Source src = TableSource(ti, name);
            sc.Sources.Add(src);
            return src;
        }

        public string Update(UpdateSt s, out TableInfo ti)
        {
            if (s.Top != null) throw TsqlError.Unsupported("UPDATE TOP");
            var sc = new Scope();
            Source target;
            string fromSql = "";
            var where = new List<string>();
            if (s.From.Count > 0)
            {
                target = FromTarget(s.Target, s.From, sc);
                var flat = new List<(TableRef R, string Kind, Expr On)>();
                for (int i = 0; i < s.From.Count; i++) Flatten(s.From[i], flat, i == 0 ? null : "CROSS");
                int at = flat.FindIndex(f => sourceOf[f.R] == target);
                if (at >= 0)
                {
                    if (flat[at].Kind != null && flat[at].Kind != "INNER" && flat[at].Kind != "CROSS") throw TsqlError.Unsupported("UPDATE of an outer-joined table");
                    if (flat[at].On != null) where.Add(Gen(flat[at].On, sc).S);
                    flat.RemoveAt(at);
                    if (at == 0 && flat.Count > 0)
                    {
                        if (flat[0].Kind != "INNER" && flat[0].Kind != "CROSS") throw TsqlError.Unsupported("UPDATE with an outer join on its target");
                        if (flat[0].On != null) where.Add(Gen(flat[0].On, sc).S);
                        flat[0] = (flat[0].R, null, null);
                    }
                }
                var fb = new StringBuilder();
                foreach (var (r, kind, on) in flat)
                {
                    if (kind == null) fb.Append(sourceOf[r].Sql);
                    else if (kind == "INNER" || kind == "CROSS")
                    {
                        fb.Append(", ").Append(sourceOf[r].Sql);
                        if (on != null) where.Add(Gen(on, sc).S);
                    }
                    else fb.Append(' ').Append(kind).Append(" JOIN ").Append(sourceOf[r].Sql).Append(" ON ").Append(Gen(on, sc).S);
                }
                if (fb.Length > 0) fromSql = " FROM " + fb;
            }
            else
            {
                ti = Target(s.Target);
                target = TableSource(ti, s.Target.Parts[s.Target.Parts.Count - 1]);
                sc.Sources.Add(target);
            }
            ti = target.Table;
            var sets = new List<string>();
            var seen = new HashSet<ColInfo>();
            foreach (SetClause c in s.Sets)
            {
                if (c.Var != null) throw TsqlError.Unsupported("UPDATE ... SET @variable");
                string cn = c.Col[c.Col.Count - 1];
                ColInfo col = ti.Find(cn) ?? throw TsqlError.InvalidColumn(cn);
                if (col.Identity) throw Err(8102, $"Cannot update identity column '{col.Name}'.");
                if (!seen.Add(col))
                    throw Err(264, $"The column name '{col.Name}' is specified more than once in the SET clause or column list of an INSERT. A column cannot be assigned more than one value in the same clause. Modify the clause to make sure that a column is updated only once. If this statement updates or inserts columns into a view, column aliasing can conceal the duplication in your code.", ErrKind.Compile);
                sets.Add(Q(col.Name) + " = " + NotNull(Conv(Gen(c.E, sc), col.Type, true), col, ti, "UPDATE"));
            }
            if (s.Where != null) where.Add(Gen(s.Where, sc).S);
            return "UPDATE " + ti.SqlName + " AS " + Q(target.Alias) + " SET " + string.Join(", ", sets) + fromSql
                + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "");
        }

        public string Delete(DeleteSt s, out TableInfo ti)
        {
            var sc = new Scope();
            if (s.From.Count == 0 && s.Top == null)
            {
                ti = Target(s.Target);
                string alias = s.Target.Parts[s.Target.Parts.Count - 1];
                sc.Sources.Add(TableSource(ti, alias));
                return "DELETE FROM " + ti.SqlName + " AS " + Q(alias) + (s.Where != null ? " WHERE " + Gen(s.Where, sc).S : "");
            }
            Source target;
            string from;
            if (s.From.Count > 0)
            {
                target = FromTarget(s.Target, s.From, sc);
                from = string.Join(", ", s.From.Select(r => Emit(r, sc)));
                if (!s.From.Any(r => Contains(r, target))) from = target.Sql + ", " + from;
            }
            else
            {
                TableInfo t0 = Target(s.Target);
                target = TableSource(t0, s.Target.Parts[s.Target.Parts.Count - 1]);
                sc.Sources.Add(target);
                from = target.Sql;
            }
            ti = target.Table;
            return "DELETE FROM " + ti.SqlName + " WHERE rowid IN (SELECT " + Q(target.Alias) + ".rowid FROM " + from
                + (s.Where != null ? " WHERE " + Gen(s.Where, sc).S : "") + (s.Top != null ? " LIMIT " + Gen(s.Top, sc).S : "") + ")";
        }

        bool Contains(TableRef r, Source s) => r is JoinRef j ? Contains(j.L, s) || Contains(j.R, s) : sourceOf.TryGetValue(r, out Source x) && x == s;
    }
}
