// SQL Server stand-in (not the real product): the T-SQL engine — runs batches statement by statement over one SQLite file, with SQL Server's control flow, transactions, catalog and errors.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    sealed class ColInfo
    {
        public string Name, Default;
        public TType Type;
        public bool Nullable = true, Identity, RowId;
        public long Seed = 1, Inc = 1;
        public int PkOrd;
    }

    sealed class TableInfo
    {
        public long Id;
        public string Name, Db, PkName, SqlName;
        public List<ColInfo> Cols = new List<ColInfo>();
        public ColInfo Find(string n) => Cols.FirstOrDefault(c => string.Equals(c.Name, n, StringComparison.OrdinalIgnoreCase));
        public string FullName => (Db ?? "tempdb") + ".dbo." + Name;
    }

    sealed class Variable { public TType Type; public object Value; }

    sealed class SessionState
    {
        public bool NoCount, XactAbort, FmtOnly;
        public HashSet<string> IdentityInsert = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>What one running batch knows: its variables, table variables, output, and the error a CATCH block is handling.</summary>
    sealed class Batch
    {
        public Engine Engine;
        public Session Session;
        public SessionState State;
        public List<object> Out;
        public Dictionary<string, Variable> Vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, TableInfo> TableVars = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
        public int TryDepth, RowCount, LastError, FetchStatus = -1;
        public object LastIdentity;
        public TsqlError CurrentError;
    }

    sealed class BatchAbort : Exception { }

    sealed class FlowSignal : Exception { public readonly string Kind; public FlowSignal(string kind) { Kind = kind; } }

    public class Engine : IEngine
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly string[] SystemDbs = { "master", "tempdb", "model", "msdb" };
        static readonly HashSet<string> SysVars = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "@@ROWCOUNT", "@@ERROR", "@@TRANCOUNT", "@@FETCH_STATUS", "@@IDENTITY", "@@SPID", "@@VERSION", "@@SERVERNAME", "@@DATEFIRST",
            "@@LANGUAGE", "@@NESTLEVEL", "@@PROCID", "@@MAX_PRECISION",
        };
        static readonly HashSet<string> IgnoredOptions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ANSI_NULLS", "QUOTED_IDENTIFIER", "ANSI_WARNINGS", "ANSI_PADDING", "ARITHABORT", "ARITHIGNORE", "CONCAT_NULL_YIELDS_NULL", "NUMERIC_ROUNDABORT",
            "DATEFORMAT", "LANGUAGE", "DATEFIRST", "TRANSACTION", "LOCK_TIMEOUT", "DEADLOCK_PRIORITY", "TEXTSIZE", "ROWCOUNT", "STATISTICS",
            "NO_BROWSETABLE", "CURSOR_CLOSE_ON_COMMIT", "ANSI_NULL_DFLT_ON", "ANSI_NULL_DFLT_OFF", "ANSI_DEFAULTS", "IMPLICIT_TRANSACTIONS",
            "QUERY_GOVERNOR_COST_LIMIT", "CONTEXT_INFO", "NOEXEC", "PARSEONLY", "SHOWPLAN_ALL", "SHOWPLAN_TEXT", "SHOWPLAN_XML", "XACT_ABORT", "NOCOUNT", "FMTONLY",
        };

        readonly SqliteConnection db;
        readonly Dictionary<string, TableInfo> tables = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);
        readonly ConditionalWeakTable<Session, SessionState> states = new ConditionalWeakTable<Session, SessionState>();
        readonly List<string> savepoints = new List<string>();
        Session txOwner;
        int tempCounter;

        internal TsqlError PendingError;
        internal DateTime Now = DateTime.Now;
        internal int TranCount;
        internal bool Doomed;
        internal int XactState => TranCount == 0 ? 0 : Doomed ? -1 : 1;

        public Engine(string dataFile)
        {
            db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dataFile, Pooling = false }.ToString());
            db.Open();
            Functions.Register(db, this);
            Run("PRAGMA synchronous=NORMAL");
            Run("CREATE TABLE IF NOT EXISTS __ss_tables(id INTEGER PRIMARY KEY, name TEXT COLLATE NOCASE UNIQUE, db TEXT COLLATE NOCASE, pk_name TEXT COLLATE NOCASE)");
            Run("CREATE TABLE IF NOT EXISTS __ss_columns(table_id INTEGER, ord INTEGER, name TEXT COLLATE NOCASE, type TEXT, base TEXT COLLATE NOCASE, size INTEGER, "
                + "prec INTEGER, scale INTEGER, nullable INTEGER, ident INTEGER, seed INTEGER, inc INTEGER, rowid_alias INTEGER, pk_ord INTEGER, dflt TEXT)");
            LoadCatalog();
        }

        // ---------------- IEngine ----------------

        public IEnumerable<object> Execute(Session session, string sql, IList<Parameter> parameters)
        {
            var b = NewBatch(session, new List<object>());
            foreach (Parameter p in parameters ?? new List<Parameter>())
            {
                string name = p.Name.StartsWith("@") ? p.Name : "@" + p.Name;
                if (p.Table != null) { b.Out.Add(TsqlError.Unsupported("table-valued parameter").ToSqlError()); return b.Out; }
                TType t = TType.Parse(p.Type) ?? Values.TypeOfClr(p.Value);
                b.Vars[name] = new Variable { Type = t, Value = Values.Convert(Values.FromClr(p.Value), t, Values.TypeOfClr(p.Value), 0, false) };
            }
            RunBatch(b, sql);
            return b.Out;
        }

        public IEnumerable<object> ExecuteProcedure(Session session, string name, IList<Parameter> parameters)
        {
            string bare = Regex.Replace(name ?? "", @"[\[\]]", "");
            string last = bare.Substring(bare.LastIndexOf('.') + 1);
            if (last.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && parameters != null && parameters.Count > 0 && parameters[0].Value is string sql)
                return Execute(session, sql, parameters.Skip(2).ToList());
            if (last.Equals("sp_reset_connection", StringComparison.OrdinalIgnoreCase)) return new List<object>();
            return new List<object> { new SqlError { Number = 2812, Severity = 16, State = 62, Message = $"Could not find stored procedure '{bare}'." } };
        }

        Batch NewBatch(Session session, List<object> output)
        {
            if (!states.TryGetValue(session, out SessionState st)) { st = new SessionState(); states.Add(session, st); }
            return new Batch { Engine = this, Session = session, State = st, Out = output };
        }

        void RunBatch(Batch b, string sql)
        {
            // One store serves every connection: a transaction left open by another (or a reset) session is abandoned.
            if (TranCount > 0 && txOwner != null && !ReferenceEquals(txOwner, b.Session)) Rollback();
            try
            {
                List<Stmt> stmts;
                try
                {
                    var parser = new Parser(sql);
                    stmts = parser.Batch();
                    Precheck(parser, b);
                }
                catch (TsqlError e) { b.Out.Add(e.ToSqlError()); return; }
                try { RunList(b, stmts); }
                catch (BatchAbort) { }
                catch (FlowSignal) { }
            }
            finally
            {
                if (Doomed && TranCount > 0)
                {
                    Rollback();
                    b.Out.Add(new SqlError { Number = 3998, Severity = 16, State = 1, Message = "Uncommittable transaction is detected at the end of the batch. The transaction is rolled back." });
                }
                foreach (TableInfo tv in b.TableVars.Values) TryRun("DROP TABLE IF EXISTS " + tv.SqlName);
            }
        }

        /// <summary>What SQL Server finds when compiling a batch: undeclared or twice declared variables, unknown functions.</summary>
        void Precheck(Parser parser, Batch b)
        {
            var declared = new HashSet<string>(b.Vars.Keys, StringComparer.OrdinalIgnoreCase);
            foreach (DeclareSt d in parser.Declares)
            {
                foreach (var v in d.Vars)
                {
                    if (!declared.Add(v.Name)) throw Duplicate(v.Name, d.Line);
                    b.Vars[v.Name] = new Variable { Type = v.Type };
                }
                if (d.TableVar != null && !declared.Add(d.TableVar)) throw Duplicate(d.TableVar, d.Line);
            }
            foreach (Token tk in parser.Tokens)
                if (tk.Kind == TK.Var && !tk.NotVariable && (tk.Text.StartsWith("@@") ? !SysVars.Contains(tk.Text) : !declared.Contains(tk.Text)))
                    throw new TsqlError(137, $"Must declare the scalar variable \"{tk.Text}\".", ErrKind.Compile) { Line = tk.Line, Severity = 15, State = 2 };
            foreach (Call c in parser.Calls)
            {
                if (c.Schema != null)
                    throw new TsqlError(4121, $"Cannot find either column \"{c.Schema}\" or the user-defined function or aggregate \"{c.Schema}.{c.Name}\", or the name is ambiguous.", ErrKind.Compile);
                if (!Translator.KnownFunctions.Contains(c.Name))
                    throw new TsqlError(195, $"'{c.Name}' is not a recognized built-in function name.", ErrKind.Compile) { Severity = 15, State = 10 };
            }
        }

        static TsqlError Duplicate(string name, int line) =>
            new TsqlError(134, $"The variable name '{name}' has already been declared. Variable names must be unique within a query batch or stored procedure.", ErrKind.Compile) { Line = line, Severity = 15 };

        // ---------------- control flow ----------------

        void RunList(Batch b, List<Stmt> list) { foreach (Stmt s in list) RunStmt(b, s); }

        void RunStmt(Batch b, Stmt s)
        {
            Now = DateTime.Now;
            try
            {
                Dispatch(b, s);
                if (!(s is IfSt || s is WhileSt || s is BlockSt || s is TrySt)) b.LastError = 0;
            }
            catch (TsqlError e)
            {
                if (e.Line == 0) e.Line = s.Line;
                b.LastError = e.Number;
                if (e.Kind == ErrKind.Compile)
                {
                    // like a deferred compile error: not seen by CATCH at this level, ends the batch
                    b.Out.Add(e.ToSqlError());
                    if (b.State.XactAbort && TranCount > 0) Rollback();
                    throw new BatchAbort();
                }
                if (b.TryDepth > 0) throw;
                b.Out.Add(e.ToSqlError());
                if (e.Kind == ErrKind.Batch || b.State.XactAbort && !e.Raised)
                {
                    if (b.State.XactAbort && TranCount > 0) Rollback();
                    throw new BatchAbort();
                }
            }
        }

        void Dispatch(Batch b, Stmt s)
        {
            switch (s)
            {
                case SelectSt q: RunSelect(b, q.Q); break;
                case InsertSt i: Writable(); RunInsert(b, i); break;
                case UpdateSt u:
                {
                    Writable();
                    var tr = new Translator(b);
                    string sql = tr.Update(u, out _);
                    if (!b.State.FmtOnly) Count(b, NonQuery(sql, tr.Params));
                    break;
                }
                case DeleteSt d:
                {
                    Writable();
                    var tr = new Translator(b);
                    string sql = tr.Delete(d, out _);
                    if (!b.State.FmtOnly) Count(b, NonQuery(sql, tr.Params));
                    break;
                }
                case CreateTableSt c: Writable(); CreateTable(b, c); break;
                case AlterAddSt a: Writable(); AlterAdd(b, a); break;
                case DropTableSt d: Writable(); DropTables(d); break;
                case TruncateSt t:
                {
                    Writable();
                    string name = t.Name[t.Name.Count - 1];
                    TableInfo ti = Table(name) ?? throw new TsqlError(4701, $"Cannot find the object \"{name}\" because it does not exist or you do not have permissions.");
                    Ddl(() => { Run("DELETE FROM " + ti.SqlName); TryRun("DELETE FROM sqlite_sequence WHERE name = " + Values.Literal(ti.Name)); });
                    break;
                }
                case DeclareSt d: Declare(b, d); break;
                case SetVarSt v:
                {
                    Expr e = v.Op == "=" ? v.E : new Binary { Op = v.Op, L = new VarRef { Name = v.Var }, R = v.E };
                    var (value, type) = Eval(b, e);
                    Assign(b, v.Var, value, type);
                    break;
                }
                case SetOptSt o: SetOption(b, o); break;
                case IfSt i:
                    if (Cond(b, i.Cond)) RunStmt(b, i.Then);
                    else if (i.Else != null) RunStmt(b, i.Else);
                    break;
                case WhileSt w:
                    while (Cond(b, w.Cond))
                    {
                        try { RunStmt(b, w.Body); }
                        catch (FlowSignal f) when (f.Kind == "BREAK") { break; }
                        catch (FlowSignal f) when (f.Kind == "CONTINUE") { }
                    }
                    break;
                case BlockSt bl: RunList(b, bl.Body); break;
                case TrySt t: RunTry(b, t); break;
                case TranSt t: Transaction(b, t); break;
                case RaiseSt r: Raise(b, r); break;
                case PrintSt _: break;
                case FlowSt f: throw new FlowSignal(f.Kind);
                case ExecSt e: Exec(b, e); break;
                case UseSt u:
                {
                    string name = CanonDb(u.Db);
                    if (!KnownDb(name)) throw new TsqlError(911, $"Database '{u.Db}' does not exist. Make sure that the name is entered correctly.");
                    b.Session.Database = name;
                    break;
                }
                case CursorSt c:
                    if (c.Verb == "DECLARE") throw TsqlError.Unsupported("DECLARE CURSOR");
                    if (c.Verb == "FETCH") b.FetchStatus = -1;
                    throw new TsqlError(16916, $"A cursor with the name '{c.Cursor}' does not exist.");
                case UnsupportedSt u: throw TsqlError.Unsupported(u.What);
                default: throw new InvalidOperationException("unexpected statement " + s.GetType().Name);
            }
        }

        void RunTry(Batch b, TrySt t)
        {
            int depth = b.TryDepth;
            TsqlError caught = null;
            b.TryDepth++;
            try { RunList(b, t.Try); }
            catch (TsqlError e) { caught = e; }
            finally { b.TryDepth = depth; }
            if (caught == null) return;
            if (b.State.XactAbort && TranCount > 0) Doomed = true;
            TsqlError previous = b.CurrentError;
            b.CurrentError = caught;
            try { RunList(b, t.Catch); }
            finally { b.CurrentError = previous; }
        }

        void Writable()
        {
            if (Doomed) throw new TsqlError(3930, "The current transaction cannot be committed and cannot support operations that write to the log file. Roll back the transaction.");
        }

        void Count(Batch b, long n)
        {
            b.RowCount = (int)n;
            if (!b.State.NoCount) b.Out.Add(new RowCount { Count = n });
        }

        // ---------------- statements ----------------

        void RunSelect(Batch b, SelectStmt q)
        {
            if (q.Body is QuerySpec spec && spec.Items.Any(i => i.Var != null))
            {
                if (spec.Items.Any(i => i.Var == null))
                    throw new TsqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.", ErrKind.Compile) { Severity = 15 };
                var atr = new Translator(b);
                var (asql, acols) = atr.Select(q, null);
                object[] last = null;
                int n = 0;
                Query(asql, atr.Params, row => { last = row; n++; });
                if (last != null) for (int i = 0; i < spec.Items.Count; i++) Assign(b, spec.Items[i].Var, last[i], acols[i].Type);
                b.RowCount = n;
                return;
            }
            var tr = new Translator(b);
            var (sql, cols) = tr.Select(q, null);
            var rs = new ResultSet();
            foreach (OutCol c in cols) rs.Columns.Add((c.Type ?? TType.Int).ToColumn(c.Name));
            if (!b.State.FmtOnly)
                Query(sql, tr.Params, row =>
                {
                    var values = new object[row.Length];
                    for (int i = 0; i < row.Length; i++) values[i] = ToClr(row[i], cols[i].Type);
                    rs.Rows.Add(values);
                });
            b.Out.Add(rs);
            b.RowCount = rs.Rows.Count;
        }

        static object ToClr(object v, TType t)
        {
            try { return Values.ToClr(v, t); }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                throw new TsqlError(245, $"Conversion failed when converting the varchar value '{v}' to data type {t.Name}.", ErrKind.Batch);
            }
        }

        void RunInsert(Batch b, InsertSt s)
        {
            var tr = new Translator(b);
            InsertPlan plan = tr.Insert(s);
            if (b.State.FmtOnly) return;
            long n;
            try { n = NonQuery(plan.Sql, tr.Params); }
            catch (TsqlError e) when (e.Number == 2627 && plan.KeySql != null) { throw DuplicateKey(plan, tr.Params, e); }
            if (n > 0 && plan.Table.Cols.Any(c => c.Identity)) b.LastIdentity = Scalar("SELECT last_insert_rowid()", new List<object>());
            Count(b, n);
        }

        /// <summary>Adds the duplicate key value to a PRIMARY KEY violation, as SQL Server reports it.</summary>
        TsqlError DuplicateKey(InsertPlan plan, List<object> ps, TsqlError e)
        {
            try
            {
                var rows = new List<object[]>();
                Query(plan.KeySql, ps, r => rows.Add(r));
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                string where = string.Join(" AND ", plan.KeyCols.Select((k, i) => Translator.Q(k.Name) + " = $k" + i));
                foreach (object[] r in rows)
                {
                    string key = string.Join(", ", r.Select((v, i) => KeyText(v, plan.KeyCols[i].Type)));
                    bool dup = !seen.Add(key);
                    if (!dup)
                    {
                        using var cmd = db.CreateCommand();
                        cmd.CommandText = "SELECT 1 FROM " + plan.Table.SqlName + " WHERE " + where;
                        for (int i = 0; i < r.Length; i++) cmd.Parameters.AddWithValue("$k" + i, r[i] ?? DBNull.Value);
                        dup = cmd.ExecuteScalar() != null;
                    }
                    if (dup) return new TsqlError(e.Number, e.Message + $" The duplicate key value is ({key}).") { Severity = e.Severity, State = e.State };
                }
            }
            catch (Exception) { }
            return e;
        }

        static string KeyText(object v, TType t)
        {
            object c = Values.ToClr(v, t);
            return c == null ? "<NULL>" : c is DateTime d ? d.ToString(t.Canon == "date" ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss.fff", Inv) : Convert.ToString(c, Inv);
        }

        void Declare(Batch b, DeclareSt d)
        {
            if (d.TableVar != null)
            {
                if (b.TableVars.ContainsKey(d.TableVar)) return;
                TableInfo ti = BuildTable(d.TableDef, d.TableVar);
                ti.SqlName = "temp." + Translator.Q("__tv" + ++tempCounter);
                Run("CREATE TEMP TABLE " + ti.SqlName + " (" + ColumnsDdl(ti) + ")");
                b.TableVars[d.TableVar] = ti;
                return;
            }
            foreach (var v in d.Vars)
            {
                if (v.Init == null) continue;
                var (value, type) = Eval(b, v.Init);
                Assign(b, v.Name, value, type);
            }
        }

        void Assign(Batch b, string name, object value, TType from)
        {
            if (!b.Vars.TryGetValue(name, out Variable v)) throw new TsqlError(137, $"Must declare the scalar variable \"{name}\".", ErrKind.Compile) { Severity = 15 };
            v.Value = Values.Convert(value, v.Type, from, 0, false);
        }

        /// <summary>The value and type of an expression; a bare subquery must return at most one row.</summary>
        (object, TType) Eval(Batch b, Expr e)
        {
            var tr = new Translator(b);
            if (e is SubqueryX sq)
            {
                var (sql, cols) = tr.Select(sq.Sub, null);
                if (cols.Count != 1) throw new TsqlError(116, "Only one expression can be specified in the select list when the subquery is not introduced with EXISTS.", ErrKind.Compile);
                var rows = new List<object[]>();
                Query(sql, tr.Params, r => rows.Add(r));
                if (rows.Count > 1) throw new TsqlError(512, "Subquery returned more than 1 value. This is not permitted when the subquery follows =, !=, <, <= , >, >= or when the subquery is used as an expression.");
                return (rows.Count == 0 ? null : rows[0][0], cols[0].Type);
            }
            X x = tr.Gen(e, new Scope());
            return (Scalar("SELECT " + x.S, tr.Params), x.T);
        }

        bool Cond(Batch b, Expr e)
        {
            var tr = new Translator(b);
            X x = tr.Gen(e, new Scope());
            return Convert.ToInt64(Scalar("SELECT CASE WHEN " + x.S + " THEN 1 ELSE 0 END", tr.Params), Inv) == 1;
        }

        void SetOption(Batch b, SetOptSt o)
        {
            if (o.Options[0] == "IDENTITY_INSERT")
            {
                string name = o.Target[o.Target.Count - 1];
                TableInfo ti = Table(name) ?? throw TsqlError.InvalidObject(string.Join(".", o.Target));
                if (!ti.Cols.Any(c => c.Identity))
                    throw new TsqlError(8106, $"Table '{ti.Name}' does not have the identity property. Cannot perform SET operation.");
                if (o.Value == "ON") b.State.IdentityInsert.Add(ti.Name); else b.State.IdentityInsert.Remove(ti.Name);
                return;
            }
            bool on = o.Value == "ON";
            foreach (string opt in o.Options)
            {
                if (!IgnoredOptions.Contains(opt)) throw new TsqlError(195, $"'{opt}' is not a recognized SET option.", ErrKind.Compile) { Severity = 15 };
                if (opt == "NOCOUNT") b.State.NoCount = on;
                else if (opt == "XACT_ABORT") b.State.XactAbort = on;
                else if (opt == "FMTONLY") b.State.FmtOnly = on;
            }
        }

        void Transaction(Batch b, TranSt t)
        {
            switch (t.Verb)
            {
                case "BEGIN":
                    if (TranCount == 0) { Run("BEGIN"); txOwner = b.Session; savepoints.Clear(); Doomed = false; }
                    TranCount++;
                    break;
                case "COMMIT":
                    if (TranCount == 0) throw new TsqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    if (Doomed) throw new TsqlError(3930, "The current transaction cannot be committed and cannot support operations that write to the log file. Roll back the transaction.");
                    if (--TranCount == 0) { Run("COMMIT"); txOwner = null; savepoints.Clear(); }
                    break;
                case "ROLLBACK":
                {
                    if (TranCount == 0) throw new TsqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    int at = t.Name == null ? -1 : savepoints.FindLastIndex(x => x.Equals(t.Name, StringComparison.OrdinalIgnoreCase));
                    if (at >= 0 && !Doomed)
                    {
                        Run("ROLLBACK TO " + Translator.Q("sp_" + t.Name));
                        savepoints.RemoveRange(at + 1, savepoints.Count - at - 1);
                        LoadCatalog();
                    }
                    else Rollback();
                    break;
                }
                case "SAVE":
                    if (TranCount == 0) throw new TsqlError(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
                    if (Doomed) throw new TsqlError(3931, "The current transaction cannot be committed and cannot be rolled back to a savepoint. Roll back the entire transaction.");
                    Run("SAVEPOINT " + Translator.Q("sp_" + t.Name));
                    savepoints.Add(t.Name ?? "");
                    break;
            }
        }

        internal void Rollback()
        {
            if (TranCount > 0) TryRun("ROLLBACK");
            TranCount = 0;
            Doomed = false;
            txOwner = null;
            savepoints.Clear();
            LoadCatalog();
        }

        void Raise(Batch b, RaiseSt r)
        {
            if (r.Throw)
            {
                if (r.Args.Count == 0)
                {
                    if (b.CurrentError == null)
                        throw new TsqlError(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block. Insert the THROW statement inside a CATCH block, or add error parameters to the THROW statement.", ErrKind.Compile) { Severity = 15 };
                    TsqlError c = b.CurrentError;
                    throw new TsqlError(c.Number, c.Message, ErrKind.Batch) { Severity = c.Severity, State = c.State };
                }
                long number = Convert.ToInt64(Eval(b, r.Args[0]).Item1 ?? 0L, Inv);
                string text = Convert.ToString(Eval(b, r.Args[1]).Item1, Inv);
                long state = Convert.ToInt64(Eval(b, r.Args[2]).Item1 ?? 1L, Inv);
                if (number < 50000) throw new TsqlError(35100, "Error number " + number + " in the THROW statement is outside the valid range. Specify an error number in the valid range of 50000 to 2147483647.");
                throw new TsqlError((int)number, text, ErrKind.Batch) { Severity = 16, State = (byte)Math.Clamp(state, 0, 255) };
            }
            var (msg, msgType) = Eval(b, r.Args[0]);
            long severity = r.Args.Count > 1 ? Convert.ToInt64(Eval(b, r.Args[1]).Item1 ?? 0L, Inv) : 16;
            long st = r.Args.Count > 2 ? Convert.ToInt64(Eval(b, r.Args[2]).Item1 ?? 1L, Inv) : 1;
            var args = r.Args.Skip(3).Select(a => Eval(b, a).Item1).ToList();
            TsqlError err;
            if (msg is long id)
                err = new TsqlError(18054, $"Error {id}, severity {severity}, state {st} was raised, but no message with that error number was found in sys.messages. If error is larger than 50000, make sure the user-defined message is added using sp_addmessage.");
            else
                err = new TsqlError(50000, Format(Convert.ToString(msg, Inv) ?? "", args))
                { Severity = (byte)Math.Clamp(severity, 0, 25), State = (byte)Math.Clamp(st, 0, 255), Raised = true };
            if (err.Severity <= 10) { err.Line = r.Line; b.Out.Add(err.ToSqlError()); return; }
            throw err;
        }

        /// <summary>RAISERROR's printf-style message formatting.</summary>
        static string Format(string msg, List<object> args)
        {
            int next = 0;
            return Regex.Replace(msg, @"%%|%[-+ 0#]*(\d+|\*)?(\.(\d+|\*))?(hh|h|l|ll|I64)?([diouxXs])", m =>
            {
                if (m.Value == "%%") return "%";
                object v = next < args.Count ? args[next++] : null;
                if (v == null) return "(null)";
                string kind = m.Groups[5].Value;
                string s = kind == "x" ? Convert.ToInt64(v, Inv).ToString("x", Inv) : kind == "X" ? Convert.ToInt64(v, Inv).ToString("X", Inv) : Convert.ToString(v, Inv);
                if (m.Groups[1].Success && int.TryParse(m.Groups[1].Value, out int w)) s = m.Value.Contains('-') ? s.PadRight(w) : s.PadLeft(w);
                return s;
            });
        }

        void Exec(Batch b, ExecSt e)
        {
            if (e.Dynamic != null)
            {
                string sql = Convert.ToString(Eval(b, e.Dynamic).Item1, Inv);
                if (sql != null) RunNested(b, sql, new Dictionary<string, Variable>());
                return;
            }
            string name = string.Join(".", e.Proc);
            if (e.Proc[e.Proc.Count - 1].Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && e.Args.Count > 0)
            {
                string sql = Convert.ToString(Eval(b, e.Args[0].E).Item1, Inv);
                var vars = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
                foreach (var (argName, argExpr) in e.Args.Skip(2))
                {
                    if (argName == null) continue;
                    var (value, type) = argExpr == null ? (null, null) : Eval(b, argExpr);
                    vars[argName] = new Variable { Type = type ?? TType.Int, Value = value };
                }
                RunNested(b, sql, vars);
                return;
            }
            throw new TsqlError(2812, $"Could not find stored procedure '{name}'.") { State = 62 };
        }

        /// <summary>Dynamic SQL: its own variables, the caller's session, transaction and TRY context.</summary>
        void RunNested(Batch outer, string sql, Dictionary<string, Variable> vars)
        {
            var b = NewBatch(outer.Session, outer.Out);
            b.TryDepth = outer.TryDepth;
            foreach (var kv in vars) b.Vars[kv.Key] = kv.Value;
            var parser = new Parser(sql);
            List<Stmt> stmts;
            try { stmts = parser.Batch(); Precheck(parser, b); }
            catch (TsqlError e) { e.Kind = ErrKind.Statement; throw; }
            try { RunList(b, stmts); }
            catch (FlowSignal) { }
            finally
            {
                foreach (TableInfo tv in b.TableVars.Values) TryRun("DROP TABLE IF EXISTS " + tv.SqlName);
                outer.RowCount = b.RowCount;
            }
        }

        // ---------------- DDL and catalog ----------------

        internal TableInfo Table(string name) => tables.TryGetValue(name, out TableInfo t) ? t : null;

        internal static string CanonDb(string name)
        {
            if (string.IsNullOrEmpty(name)) return "Jot_Synch";
            if (name.Equals("jot_synch", StringComparison.OrdinalIgnoreCase)) return "Jot_Synch";
            if (name.Equals("jotship", StringComparison.OrdinalIgnoreCase)) return "JOTSHIP";
            string sys = SystemDbs.FirstOrDefault(s => s.Equals(name, StringComparison.OrdinalIgnoreCase));
            return sys ?? name;
        }

        bool KnownDb(string name) => name == "Jot_Synch" || name == "JOTSHIP" || SystemDbs.Contains(name)
            || tables.Values.Any(t => string.Equals(t.Db, name, StringComparison.OrdinalIgnoreCase));

        List<string> Databases()
        {
            var list = new List<string>(SystemDbs) { "Jot_Synch", "JOTSHIP" };
            foreach (TableInfo t in tables.Values) if (t.Db != null && !list.Contains(t.Db, StringComparer.OrdinalIgnoreCase)) list.Add(t.Db);
            return list;
        }

        internal int DbId(string name)
        {
            int i = Databases().FindIndex(d => d.Equals(CanonDb(name), StringComparison.OrdinalIgnoreCase));
            return i < 0 ? 0 : i + 1;
        }

        internal object DbName(long id)
        {
            var list = Databases();
            return id >= 1 && id <= list.Count ? list[(int)id - 1] : null;
        }

        internal object ObjectId(string name)
        {
            var parts = Regex.Matches(name, @"\[((?:[^\]]|\]\])*)\]|""([^""]*)""|([^.\[\]""]+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value.Replace("]]", "]") : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value.Trim()).ToList();
            if (parts.Count == 0) return null;
            if (parts.Count >= 2 && !parts[parts.Count - 2].Equals("dbo", StringComparison.OrdinalIgnoreCase) && parts[parts.Count - 2].Length > 0) return null;
            TableInfo t = Table(parts[parts.Count - 1]);
            return t == null ? null : (object)(t.Id + 1000000);
        }

        internal object ObjectName(long id) => tables.Values.FirstOrDefault(t => t.Id + 1000000 == id)?.Name;

        void LoadCatalog()
        {
            tables.Clear();
            var byId = new Dictionary<long, TableInfo>();
            Query("SELECT id, name, db, pk_name FROM __ss_tables", new List<object>(), r =>
            {
                var t = new TableInfo { Id = (long)r[0], Name = (string)r[1], Db = r[2] as string, PkName = r[3] as string };
                t.SqlName = Translator.Q(t.Name);
                tables[t.Name] = t;
                byId[t.Id] = t;
            });
            Query("SELECT table_id, name, type, nullable, ident, seed, inc, rowid_alias, pk_ord, dflt FROM __ss_columns ORDER BY table_id, ord", new List<object>(), r =>
            {
                if (!byId.TryGetValue((long)r[0], out TableInfo t)) return;
                t.Cols.Add(new ColInfo
                {
                    Name = (string)r[1], Type = TType.Parse((string)r[2]) ?? TType.VarcharMax, Nullable = (long)r[3] != 0, Identity = (long)r[4] != 0,
                    Seed = (long)r[5], Inc = (long)r[6], RowId = (long)r[7] != 0, PkOrd = (int)(long)r[8], Default = r[9] as string,
                });
            });
        }

        /// <summary>Validates a CREATE TABLE (or table variable) definition into catalog form.</summary>
        TableInfo BuildTable(CreateTableSt c, string name)
        {
            var ti = new TableInfo { Name = name };
            foreach (ColDef d in c.Cols)
            {
                if (ti.Find(d.Name) != null)
                    throw new TsqlError(2705, $"Column names in each table must be unique. Column name '{d.Name}' in table '{name}' is specified more than once.");
                if (d.Identity && !(d.Type.IsInt || d.Type.Canon == "decimal" && d.Type.Scale == 0))
                    throw new TsqlError(2749, $"Identity column '{d.Name}' must be of data type int, bigint, smallint, tinyint, or decimal or numeric with a scale of 0, and constrained to be nonnullable.");
                ti.Cols.Add(new ColInfo { Name = d.Name, Type = d.Type, Nullable = d.Null ?? !(d.Identity || d.Pk), Identity = d.Identity, Seed = d.Seed, Inc = d.Inc, Default = d.Default });
            }
            if (ti.Cols.Count(x => x.Identity) > 1)
                throw new TsqlError(2744, $"Multiple identity columns specified for table '{name}'. Only one identity column per table is allowed.");
            if (c.PkCount > 1) throw new TsqlError(8110, $"Cannot add multiple PRIMARY KEY constraints to table '{name}'.");
            List<string> pk = c.Pk ?? c.Cols.Where(d => d.Pk).Select(d => d.Name).ToList();
            for (int i = 0; i < pk.Count; i++)
            {
                ColInfo col = ti.Find(pk[i]) ?? throw new TsqlError(1911, $"Column name '{pk[i]}' does not exist in the target table or view.");
                if (c.Cols.First(d => d.Name.Equals(col.Name, StringComparison.OrdinalIgnoreCase)).Null == true)
                    throw new TsqlError(8111, $"Cannot define PRIMARY KEY constraint on nullable column in table '{name}'.");
                col.Nullable = false;
                col.PkOrd = i + 1;
            }
            if (pk.Count > 0)
            {
                string hash = ((uint)name.ToUpperInvariant().GetHashCode() ^ 0x5F3759DF).ToString("X8", Inv);
                ti.PkName = c.PkName ?? "PK__" + name.Substring(0, Math.Min(8, name.Length)) + "__" + hash + "3214EC27";
            }
            if (pk.Count == 1 && ti.Find(pk[0]) is ColInfo only && only.Identity && only.Type.IsInt) only.RowId = true;
            return ti;
        }

        static string ColumnsDdl(TableInfo ti)
        {
            var parts = ti.Cols.Select(c => Translator.Q(c.Name) + (c.RowId ? " INTEGER PRIMARY KEY AUTOINCREMENT" : " " + c.Type.Affinity)).ToList();
            var pk = ti.Cols.Where(c => c.PkOrd > 0).OrderBy(c => c.PkOrd).ToList();
            if (pk.Count > 0 && !pk.Any(c => c.RowId)) parts.Add("PRIMARY KEY (" + string.Join(", ", pk.Select(c => Translator.Q(c.Name))) + ")");
            return string.Join(", ", parts);
        }

        void CreateTable(Batch b, CreateTableSt c)
        {
            string name = c.Name[c.Name.Count - 1];
            if (name.StartsWith("#")) throw TsqlError.Unsupported("CREATE TABLE #temporary");
            string dbName = c.Name.Count >= 3 && c.Name[c.Name.Count - 3].Length > 0 ? CanonDb(c.Name[c.Name.Count - 3]) : CanonDb(b.Session.Database);
            if (Table(name) != null) throw new TsqlError(2714, $"There is already an object named '{name}' in the database.");
            TableInfo ti = BuildTable(c, name);
            ti.Db = dbName;
            ti.SqlName = Translator.Q(name);
            Ddl(() =>
            {
                Run("CREATE TABLE " + ti.SqlName + " (" + ColumnsDdl(ti) + ")");
                ColInfo rowid = ti.Cols.FirstOrDefault(x => x.RowId);
                if (rowid != null && rowid.Seed != 1) Run("INSERT INTO sqlite_sequence(name, seq) VALUES (" + Values.Literal(name) + ", " + (rowid.Seed - 1) + ")");
                ti.Id = Convert.ToInt64(Scalar("INSERT INTO __ss_tables(name, db, pk_name) VALUES ($p1, $p2, $p3) RETURNING id", new List<object> { name, dbName, ti.PkName }), Inv);
                for (int i = 0; i < ti.Cols.Count; i++) InsertColumn(ti, ti.Cols[i], i + 1);
            });
            tables[name] = ti;
        }

        void InsertColumn(TableInfo ti, ColInfo c, int ord)
        {
            TType t = c.Type;
            Scalar("INSERT INTO __ss_columns(table_id, ord, name, type, base, size, prec, scale, nullable, ident, seed, inc, rowid_alias, pk_ord, dflt) "
                + "VALUES ($p1, $p2, $p3, $p4, $p5, $p6, $p7, $p8, $p9, $p10, $p11, $p12, $p13, $p14, $p15)",
                new List<object> { ti.Id, (long)ord, c.Name, t.ToString(), t.Name, (long)t.Size, (long)t.Prec, (long)t.Scale, c.Nullable ? 1L : 0L, c.Identity ? 1L : 0L,
                    c.Seed, c.Inc, c.RowId ? 1L : 0L, (long)c.PkOrd, c.Default == null ? null : "(" + c.Default + ")" });
        }

        void AlterAdd(Batch b, AlterAddSt a)
        {
            string name = a.Name[a.Name.Count - 1];
            TableInfo ti = Table(name) ?? throw new TsqlError(4902, $"Cannot find the object \"{string.Join(".", a.Name)}\" because it does not exist or you do not have permissions.");
            if (a.Add.PkCount > 0) throw TsqlError.Unsupported("ALTER TABLE ADD PRIMARY KEY");
            var added = new List<ColInfo>();
            foreach (ColDef d in a.Add.Cols)
            {
                if (ti.Find(d.Name) != null || added.Any(x => x.Name.Equals(d.Name, StringComparison.OrdinalIgnoreCase)))
                    throw new TsqlError(2705, $"Column names in each table must be unique. Column name '{d.Name}' in table '{ti.Name}' is specified more than once.");
                if (d.Identity || d.Pk) throw TsqlError.Unsupported("ALTER TABLE ADD with IDENTITY or PRIMARY KEY");
                added.Add(new ColInfo { Name = d.Name, Type = d.Type, Nullable = d.Null ?? true, Default = d.Default });
            }
            bool empty = Scalar("SELECT 1 FROM " + ti.SqlName + " LIMIT 1", new List<object>()) == null;
            var ddl = new List<string>();
            foreach (ColInfo c in added)
            {
                string sql = "ALTER TABLE " + ti.SqlName + " ADD COLUMN " + Translator.Q(c.Name) + " " + c.Type.Affinity;
                if (!c.Nullable)
                {
                    if (c.Default == null && !empty)
                        throw new TsqlError(4901, $"ALTER TABLE only allows columns to be added that can contain nulls, or have a DEFAULT definition specified, or the column being added is an identity or timestamp column, or alternatively if none of the previous conditions are satisfied the table must be empty to allow addition of this column. Column '{c.Name}' cannot be added to non-empty table '{ti.Name}' because it does not satisfy these conditions.");
                    if (c.Default != null)   // existing rows get the default of a NOT NULL column, NULL otherwise
                    {
                        var (v, t) = Eval(b, new Parser(c.Default).Expr());
                        sql += " DEFAULT " + Values.Literal(Values.Convert(v, c.Type, t, 0, true));
                    }
                }
                ddl.Add(sql);
            }
            Ddl(() =>
            {
                foreach (string sql in ddl) Run(sql);
                foreach (ColInfo c in added) { InsertColumn(ti, c, ti.Cols.Count + 1); ti.Cols.Add(c); }
            });
        }

        void DropTables(DropTableSt d)
        {
            foreach (List<string> n in d.Names)
            {
                string name = n[n.Count - 1];
                TableInfo ti = Table(name);
                if (ti == null)
                {
                    if (d.IfExists) continue;
                    throw new TsqlError(3701, $"Cannot drop the table '{string.Join(".", n)}', because it does not exist or you do not have permission.") { Severity = 11, State = 5 };
                }
                Ddl(() =>
                {
                    Run("DROP TABLE " + ti.SqlName);
                    Scalar("DELETE FROM __ss_columns WHERE table_id = $p1", new List<object> { ti.Id });
                    Scalar("DELETE FROM __ss_tables WHERE id = $p1", new List<object> { ti.Id });
                });
                tables.Remove(name);
            }
        }

        /// <summary>Runs several SQLite statements as one unit (inside or outside a transaction).</summary>
        void Ddl(Action a)
        {
            Run("SAVEPOINT __ddl");
            try { a(); Run("RELEASE __ddl"); }
            catch
            {
                TryRun("ROLLBACK TO __ddl");
                TryRun("RELEASE __ddl");
                LoadCatalog();
                throw;
            }
        }

        // ---------------- SQLite access ----------------

        SqliteCommand Command(string sql, List<object> ps)
        {
            var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < ps.Count; i++) cmd.Parameters.AddWithValue("$p" + (i + 1), ps[i] ?? DBNull.Value);
            PendingError = null;
            return cmd;
        }

        void Run(string sql)
        {
            using var cmd = Command(sql, new List<object>());
            try { cmd.ExecuteNonQuery(); }
            catch (SqliteException e) { throw Map(e); }
        }

        void TryRun(string sql)
        {
            try { Run(sql); } catch (TsqlError) { }
        }

        long NonQuery(string sql, List<object> ps)
        {
            using var cmd = Command(sql, ps);
            try { return cmd.ExecuteNonQuery(); }
            catch (SqliteException e) { throw Map(e); }
        }

        object Scalar(string sql, List<object> ps)
        {
            using var cmd = Command(sql, ps);
            try { object v = cmd.ExecuteScalar(); return v is DBNull ? null : v; }
            catch (SqliteException e) { throw Map(e); }
        }

        void Query(string sql, List<object> ps, Action<object[]> row)
        {
            using var cmd = Command(sql, ps);
            try
            {
                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    var values = new object[r.FieldCount];
                    r.GetValues(values);
                    for (int i = 0; i < values.Length; i++) if (values[i] is DBNull) values[i] = null;
                    row(values);
                }
            }
            catch (SqliteException e) { throw Map(e); }
        }

        /// <summary>A SQLite failure as the SQL Server error it stands for.</summary>
        TsqlError Map(SqliteException ex)
        {
            if (PendingError != null) { TsqlError e = PendingError; PendingError = null; return e; }
            Match mm = Regex.Match(ex.Message, @"^SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline);
            string msg = mm.Success ? mm.Groups[1].Value : ex.Message;
            Match m;
            if ((m = Regex.Match(msg, @"^UNIQUE constraint failed: ([^.,\s]+)\.")).Success)
            {
                TableInfo ti = Table(m.Groups[1].Value);
                return new TsqlError(2627, $"Violation of PRIMARY KEY constraint '{ti?.PkName ?? "PK"}'. Cannot insert duplicate key in object 'dbo.{ti?.Name ?? "#table variable"}'.") { Severity = 14 };
            }
            if ((m = Regex.Match(msg, @"^no such table: (.*)$")).Success) return TsqlError.InvalidObject(m.Groups[1].Value.Replace("main.", ""));
            if ((m = Regex.Match(msg, @"^no such column: (?:.*\.)?(.*)$")).Success) return TsqlError.InvalidColumn(m.Groups[1].Value);
            if ((m = Regex.Match(msg, @"^ambiguous column name: (?:.*\.)?(.*)$")).Success) return new TsqlError(209, $"Ambiguous column name '{m.Groups[1].Value}'.", ErrKind.Compile);
            if ((m = Regex.Match(msg, "near \"(.*)\": syntax error")).Success) return new TsqlError(102, $"Incorrect syntax near '{m.Groups[1].Value}'.", ErrKind.Compile) { Severity = 15 };
            if (msg.Contains("ORDER BY term does not match any column"))
                return new TsqlError(104, "ORDER BY items must appear in the select list if the statement contains a UNION, INTERSECT or EXCEPT operator.", ErrKind.Compile) { Severity = 15 };
            return new TsqlError(50000, "SQL Server stand-in: " + msg);
        }
    }
}
