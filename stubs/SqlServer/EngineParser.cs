// SQL Server stand-in (not the real product): T-SQL tokenizer, syntax tree and recursive-descent parser for the statements the engine runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    enum TK { Ident, QIdent, Var, Str, Num, Op, End }

    sealed class Token
    {
        public TK Kind;
        public string Text, Value;      // Value: unquoted name, unescaped string
        public bool Unicode, NotVariable;
        public int Line, Pos, EndPos;
        public bool Is(string kw) => Kind == TK.Ident && string.Equals(Text, kw, StringComparison.OrdinalIgnoreCase);
        public bool IsOp(string op) => Kind == TK.Op && Text == op;
        public bool IsName => Kind == TK.QIdent || Kind == TK.Ident && !Lexer.Reserved.Contains(Text);
    }

    static class Lexer
    {
        public static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ADD", "ALL", "ALTER", "AND", "ANY", "AS", "ASC", "BACKUP", "BEGIN", "BETWEEN", "BREAK", "BY", "CASCADE", "CASE", "CHECK", "CLOSE",
            "CLUSTERED", "COALESCE", "COLLATE", "COLUMN", "COMMIT", "CONSTRAINT", "CONTINUE", "CONVERT", "CREATE", "CROSS", "CURRENT",
            "CURRENT_TIMESTAMP", "CURSOR", "DATABASE", "DBCC", "DEALLOCATE", "DECLARE", "DEFAULT", "DELETE", "DENY", "DESC", "DISTINCT", "DROP",
            "ELSE", "END", "ESCAPE", "EXCEPT", "EXEC", "EXECUTE", "EXISTS", "EXIT", "FETCH", "FOR", "FOREIGN", "FROM", "FULL", "FUNCTION", "GOTO",
            "GRANT", "GROUP", "HAVING", "IDENTITY", "IF", "IN", "INDEX", "INNER", "INSERT", "INTERSECT", "INTO", "IS", "JOIN", "KEY", "LEFT", "LIKE",
            "MERGE", "NONCLUSTERED", "NOT", "NULL", "NULLIF", "OF", "OFF", "ON", "OPEN", "OPTION", "OR", "ORDER", "OUTER", "OVER", "PERCENT", "PIVOT",
            "PRIMARY", "PRINT", "PROC", "PROCEDURE", "RAISERROR", "REFERENCES", "RESTORE", "RETURN", "REVOKE", "RIGHT", "ROLLBACK", "SAVE", "SELECT",
            "SET", "TABLE", "THEN", "TO", "TOP", "TRAN", "TRANSACTION", "TRUNCATE", "UNION", "UNIQUE", "UPDATE", "USE", "VALUES", "VIEW", "WAITFOR",
            "WHEN", "WHERE", "WHILE", "WITH",
        };

        public static readonly HashSet<string> StatementStart = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "DECLARE", "SET", "IF", "ELSE", "WHILE", "BEGIN", "END", "COMMIT", "ROLLBACK", "SAVE", "PRINT",
            "RAISERROR", "THROW", "EXEC", "EXECUTE", "CREATE", "ALTER", "DROP", "WITH", "RETURN", "BREAK", "CONTINUE", "DBCC", "OPEN", "FETCH",
            "CLOSE", "DEALLOCATE", "USE", "TRUNCATE", "GOTO", "MERGE", "WAITFOR", "GRANT", "REVOKE", "DENY", "BACKUP", "RESTORE",
        };

        static bool IdentChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '@' || c == '$';

        public static List<Token> Tokenize(string s)
        {
            var list = new List<Token>();
            int i = 0, line = 1;
            while (i < s.Length)
            {
                char c = s[i];
                char n = i + 1 < s.Length ? s[i + 1] : '\0';
                if (c == '\n') { line++; i++; continue; }
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && n == '-') { while (i < s.Length && s[i] != '\n') i++; continue; }
                if (c == '/' && n == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (i + 1 < s.Length && s[i] == '/' && s[i + 1] == '*') { depth++; i += 2; }
                        else if (i + 1 < s.Length && s[i] == '*' && s[i + 1] == '/') { depth--; i += 2; }
                        else { if (s[i] == '\n') line++; i++; }
                    } while (depth > 0 && i < s.Length);
                    if (depth > 0) throw new TsqlError(113, "Missing end comment mark '*/'.", ErrKind.Compile) { Line = line };
                    continue;
                }
                var t = new Token { Pos = i, Line = line };
                if (c == '\'' || (c == 'N' || c == 'n') && n == '\'')
                {
                    if (c != '\'') { t.Unicode = true; i++; }
                    i++;
                    var sb = new StringBuilder();
                    while (true)
                    {
                        if (i >= s.Length)
                            throw new TsqlError(105, $"Unclosed quotation mark after the character string '{sb}'.", ErrKind.Compile) { Line = t.Line };
                        if (s[i] == '\'')
                        {
                            if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; }
                            i++; break;
                        }
                        if (s[i] == '\n') line++;
                        sb.Append(s[i++]);
                    }
                    t.Kind = TK.Str; t.Value = sb.ToString();
                }
                else if (c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : '"';
                    i++;
                    var sb = new StringBuilder();
                    while (true)
                    {
                        if (i >= s.Length)
                            throw new TsqlError(105, $"Unclosed quotation mark after the character string '{sb}'.", ErrKind.Compile) { Line = t.Line };
                        if (s[i] == close)
                        {
                            if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                            i++; break;
                        }
                        sb.Append(s[i++]);
                    }
                    t.Kind = TK.QIdent; t.Value = sb.ToString();
                }
                else if (c == '@')
                {
                    i++;
                    if (i < s.Length && s[i] == '@') i++;
                    while (i < s.Length && IdentChar(s[i])) i++;
                    t.Kind = TK.Var;
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < s.Length && IdentChar(s[i])) i++;
                    t.Kind = TK.Ident;
                }
                else if (char.IsDigit(c) || c == '.' && char.IsDigit(n))
                {
                    if (c == '0' && (n == 'x' || n == 'X')) { i += 2; while (i < s.Length && Uri.IsHexDigit(s[i])) i++; }
                    else
                    {
                        while (i < s.Length && char.IsDigit(s[i])) i++;
                        if (i < s.Length && s[i] == '.') { i++; while (i < s.Length && char.IsDigit(s[i])) i++; }
                        if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length && (char.IsDigit(s[i + 1]) || (s[i + 1] == '+' || s[i + 1] == '-') && i + 2 < s.Length && char.IsDigit(s[i + 2])))
                        {
                            i += 2;
                            while (i < s.Length && char.IsDigit(s[i])) i++;
                        }
                    }
                    t.Kind = TK.Num;
                }
                else
                {
                    string two = i + 1 < s.Length ? s.Substring(i, 2) : "";
                    if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>") i += 2;
                    else if ("(),.;=<>+-*/%&|^~".IndexOf(c) >= 0) i++;
                    else throw new TsqlError(102, $"Incorrect syntax near '{c}'.", ErrKind.Compile) { Line = line };
                    t.Kind = TK.Op;
                }
                t.EndPos = i;
                t.Text = s.Substring(t.Pos, i - t.Pos);
                if (t.Value == null) t.Value = t.Text;
                list.Add(t);
            }
            list.Add(new Token { Kind = TK.End, Text = "", Value = "", Line = line, Pos = s.Length, EndPos = s.Length });
            return list;
        }
    }

    // ---- syntax tree: expressions ----
    abstract class Expr { }
    sealed class Lit : Expr { public object Value; public bool Unicode; }                  // null, string, long, decimal, double
    sealed class VarRef : Expr { public string Name; }
    sealed class ColRef : Expr { public List<string> Parts; }
    sealed class Star : Expr { public List<string> Qualifier; }
    sealed class Call : Expr { public string Schema, Name, DatePart; public List<Expr> Args = new List<Expr>(); public bool Distinct, StarArg; }
    sealed class CastX : Expr { public Expr Arg, Style; public TType To; }
    sealed class Unary : Expr { public string Op; public Expr Arg; }
    sealed class Binary : Expr { public string Op; public Expr L, R; }
    sealed class IsNullX : Expr { public Expr Arg; public bool Not; }
    sealed class InX : Expr { public Expr Arg; public List<Expr> List; public SelectStmt Sub; public bool Not; }
    sealed class BetweenX : Expr { public Expr Arg, Lo, Hi; public bool Not; }
    sealed class ExistsX : Expr { public SelectStmt Sub; }
    sealed class CaseX : Expr { public Expr Operand, Else; public List<(Expr When, Expr Then)> Whens = new List<(Expr, Expr)>(); }
    sealed class SubqueryX : Expr { public SelectStmt Sub; }
    sealed class XmlX : Expr { public SelectStmt Sub; public TType ValueType; }                 // (SELECT ... FOR XML PATH('')[, TYPE])[.value('.', type)]

    // ---- syntax tree: queries ----
    sealed class SelectStmt
    {
        public List<Cte> Ctes = new List<Cte>();
        public QueryExpr Body;
        public List<OrderItem> OrderBy = new List<OrderItem>();
        public bool ForXml, ForXmlType;
        public string ForXmlPath, ForXmlMode;
    }
    abstract class QueryExpr { }
    sealed class QuerySpec : QueryExpr
    {
        public bool Distinct, TopPercent, TopTies;
        public Expr Top, Where, Having;
        public List<SelItem> Items = new List<SelItem>();
        public List<string> Into;
        public List<TableRef> From = new List<TableRef>();
        public List<Expr> GroupBy = new List<Expr>();
    }
    sealed class SetQuery : QueryExpr { public string Op; public QueryExpr L, R; }
    sealed class ParenQuery : QueryExpr { public SelectStmt Q; }
    sealed class SelItem { public Expr E; public string Alias, Var; }
    sealed class Cte { public string Name; public List<string> Cols; public SelectStmt Q; }
    sealed class OrderItem { public Expr E; public bool Desc; }
    abstract class TableRef { public string Alias; }
    sealed class NamedTable : TableRef { public List<string> Parts; public List<Expr> Args; }
    sealed class DerivedTable : TableRef { public SelectStmt Q; public List<string> Cols; }
    sealed class JoinRef : TableRef { public string Kind; public TableRef L, R; public Expr On; }

    // ---- syntax tree: statements ----
    abstract class Stmt { public int Line; }
    sealed class SelectSt : Stmt { public SelectStmt Q; }
    sealed class InsertSt : Stmt { public List<Cte> Ctes; public NamedTable Target; public List<string> Cols; public List<List<Expr>> Rows; public SelectStmt Source; public bool DefaultValues; }
    sealed class SetClause { public List<string> Col; public string Var; public Expr E; }
    sealed class UpdateSt : Stmt { public List<Cte> Ctes; public NamedTable Target; public Expr Top, Where; public List<SetClause> Sets = new List<SetClause>(); public List<TableRef> From = new List<TableRef>(); }
    sealed class DeleteSt : Stmt { public List<Cte> Ctes; public NamedTable Target; public Expr Top, Where; public List<TableRef> From = new List<TableRef>(); }
    sealed class ColDef { public string Name, Default; public TType Type; public bool? Null; public bool Identity, Pk; public long Seed = 1, Inc = 1; }
    sealed class CreateTableSt : Stmt { public List<string> Name; public List<ColDef> Cols = new List<ColDef>(); public List<string> Pk; public string PkName; public int PkCount; }
    sealed class AlterAddSt : Stmt { public List<string> Name; public CreateTableSt Add = new CreateTableSt(); }
    sealed class DropTableSt : Stmt { public List<List<string>> Names = new List<List<string>>(); public bool IfExists; }
    sealed class TruncateSt : Stmt { public List<string> Name; }
    sealed class DeclareSt : Stmt { public List<(string Name, TType Type, Expr Init)> Vars = new List<(string, TType, Expr)>(); public string TableVar; public CreateTableSt TableDef; }
    sealed class SetVarSt : Stmt { public string Var, Op; public Expr E; }
    sealed class SetOptSt : Stmt { public List<string> Options = new List<string>(); public string Value; public List<string> Target; }
    sealed class IfSt : Stmt { public Expr Cond; public Stmt Then, Else; }
    sealed class WhileSt : Stmt { public Expr Cond; public Stmt Body; }
    sealed class BlockSt : Stmt { public List<Stmt> Body = new List<Stmt>(); }
    sealed class TrySt : Stmt { public List<Stmt> Try = new List<Stmt>(), Catch = new List<Stmt>(); }
    sealed class TranSt : Stmt { public string Verb, Name; }
    sealed class RaiseSt : Stmt { public List<Expr> Args = new List<Expr>(); public bool Throw; }
    sealed class PrintSt : Stmt { public Expr E; }
    sealed class FlowSt : Stmt { public string Kind; }
    sealed class ExecSt : Stmt { public List<string> Proc; public List<(string Name, Expr E)> Args = new List<(string, Expr)>(); public Expr Dynamic; }
    sealed class UseSt : Stmt { public string Db; }
    sealed class CursorSt : Stmt { public string Verb, Cursor; }
    sealed class UnsupportedSt : Stmt { public string What; }

    /// <summary>Parses one batch into statements; any syntax error fails the whole batch, as in SQL Server.</summary>
    sealed class Parser
    {
        readonly List<Token> t;
        readonly string src;
        int p;
        public readonly List<Call> Calls = new List<Call>();
        public readonly List<DeclareSt> Declares = new List<DeclareSt>();
        public List<Token> Tokens => t;

        public Parser(string sql) { src = sql; t = Lexer.Tokenize(sql); }

        Token Peek(int k = 0) => t[Math.Min(p + k, t.Count - 1)];
        Token Next() { Token k = t[p]; if (p < t.Count - 1) p++; return k; }
        bool Kw(string kw) { if (Peek().Is(kw)) { Next(); return true; } return false; }
        bool Op(string op) { if (Peek().IsOp(op)) { Next(); return true; } return false; }
        bool PeekOp(string op) => Peek().IsOp(op);
        void ExpectKw(string kw) { if (!Kw(kw)) throw Syntax(Peek()); }
        void ExpectOp(string op) { if (!Op(op)) throw Syntax(Peek()); }

        TsqlError Syntax(Token k)
        {
            if (k.Kind == TK.End) k = p > 0 ? t[Math.Min(p, t.Count - 1) - 1] : k;
            if (k.Kind == TK.End) return new TsqlError(102, "Incorrect syntax near ''.", ErrKind.Compile) { Line = k.Line };
            bool kw = k.Kind == TK.Ident && Lexer.Reserved.Contains(k.Text);
            return new TsqlError(kw ? 156 : 102, kw ? $"Incorrect syntax near the keyword '{k.Text}'." : $"Incorrect syntax near '{k.Text}'.", ErrKind.Compile) { Line = k.Line, Severity = 15 };
        }

        string Name()
        {
            Token k = Next();
            if (!k.IsName) throw Syntax(k);
            return k.Value;
        }

        bool AtBoundary() => Peek().Kind == TK.End || PeekOp(";") || Peek().Kind == TK.Ident && Lexer.StatementStart.Contains(Peek().Text);

        void SkipSemis() { while (Op(";")) { } }

        void SkipParens()
        {
            ExpectOp("(");
            for (int depth = 1; depth > 0;)
            {
                Token k = Next();
                if (k.Kind == TK.End) throw Syntax(k);
                if (k.IsOp("(")) depth++; else if (k.IsOp(")")) depth--;
            }
        }

        /// <summary>Skips an unsupported statement up to where the next one starts.</summary>
        void SkipStatement()
        {
            int depth = 0;
            while (Peek().Kind != TK.End)
            {
                if (depth == 0 && (PeekOp(";") || AtBoundary())) return;
                Token k = Next();
                if (k.IsOp("(") || k.Is("CASE")) depth++;
                else if ((k.IsOp(")") || k.Is("END")) && depth > 0) depth--;
            }
        }

        public List<Stmt> Batch()
        {
            var list = new List<Stmt>();
            while (true)
            {
                SkipSemis();
                if (Peek().Kind == TK.End) return list;
                list.Add(Statement());
            }
        }

        Stmt Statement()
        {
            SkipSemis();
            int line = Peek().Line;
            Stmt s = StatementCore();
            s.Line = line;
            return s;
        }

        List<Stmt> StatementsUntilEnd()
        {
            var list = new List<Stmt>();
            while (true)
            {
                SkipSemis();
                if (Peek().Is("END")) return list;
                if (Peek().Kind == TK.End) throw Syntax(Peek());
                list.Add(Statement());
            }
        }

        Stmt StatementCore()
        {
            Token k = Peek();
            if (k.IsOp("(") && (Peek(1).Is("SELECT") || Peek(1).IsOp("("))) return new SelectSt { Q = SelectStatement() };
            if (k.Kind != TK.Ident) throw Syntax(k);
            switch (k.Text.ToUpperInvariant())
            {
                case "SELECT": return new SelectSt { Q = SelectStatement() };
                case "WITH":
                {
                    if (!Peek(1).IsName) throw Syntax(k);
                    List<Cte> ctes = Ctes();
                    if (Peek().Is("SELECT") || PeekOp("(")) return new SelectSt { Q = SelectStatement(ctes) };
                    if (Peek().Is("INSERT")) return Insert(ctes);
                    if (Peek().Is("UPDATE")) return Update(ctes);
                    if (Peek().Is("DELETE")) return Delete(ctes);
                    throw Syntax(Peek());
                }
                case "INSERT": return Insert(null);
                case "UPDATE": return Update(null);
                case "DELETE": return Delete(null);
                case "DECLARE": return Declare();
                case "SET": return SetStatement();
                case "IF":
                {
                    Next();
                    var s = new IfSt { Cond = Expr(), Then = Statement() };
                    int save = p;
                    SkipSemis();
                    if (Kw("ELSE")) s.Else = Statement(); else p = save;
                    return s;
                }
                case "WHILE": Next(); return new WhileSt { Cond = Expr(), Body = Statement() };
                case "BEGIN":
                {
                    Next();
                    if (Kw("TRY"))
                    {
                        var s = new TrySt { Try = StatementsUntilEnd() };
                        ExpectKw("END"); ExpectKw("TRY"); SkipSemis(); ExpectKw("BEGIN"); ExpectKw("CATCH");
                        s.Catch = StatementsUntilEnd();
                        ExpectKw("END"); ExpectKw("CATCH");
                        return s;
                    }
                    Kw("DISTRIBUTED");
                    if (Kw("TRAN") || Kw("TRANSACTION"))
                    {
                        var s = new TranSt { Verb = "BEGIN", Name = TranName() };
                        if (Kw("WITH")) { ExpectKw("MARK"); if (Peek().Kind == TK.Str) Next(); }
                        return s;
                    }
                    var b = new BlockSt { Body = StatementsUntilEnd() };
                    ExpectKw("END");
                    return b;
                }
                case "COMMIT": case "ROLLBACK":
                {
                    Next();
                    bool tran = Kw("TRAN") || Kw("TRANSACTION");
                    if (!tran) Kw("WORK");
                    return new TranSt { Verb = k.Text.ToUpperInvariant(), Name = tran ? TranName() : null };
                }
                case "SAVE":
                    Next();
                    if (!Kw("TRAN") && !Kw("TRANSACTION")) throw Syntax(Peek());
                    return new TranSt { Verb = "SAVE", Name = TranName() };
                case "RAISERROR":
                {
                    Next();
                    var s = new RaiseSt();
                    ExpectOp("(");
                    do s.Args.Add(Expr()); while (Op(","));
                    ExpectOp(")");
                    if (Kw("WITH")) do Next(); while (Op(","));
                    return s;
                }
                case "THROW":
                {
                    Next();
                    var s = new RaiseSt { Throw = true };
                    if (!AtBoundary()) { do s.Args.Add(Expr()); while (Op(",")); if (s.Args.Count != 3) throw Syntax(Peek()); }
                    return s;
                }
                case "PRINT": Next(); return new PrintSt { E = Expr() };
                case "RETURN": Next(); if (!AtBoundary()) Expr(); return new FlowSt { Kind = "RETURN" };
                case "BREAK": case "CONTINUE": Next(); return new FlowSt { Kind = k.Text.ToUpperInvariant() };
                case "EXEC": case "EXECUTE": return Exec();
                case "USE": Next(); return new UseSt { Db = Name() };
                case "CREATE": return Create();
                case "ALTER": return Alter();
                case "DROP":
                {
                    Next();
                    if (!Kw("TABLE")) { string what = "DROP " + Next().Text.ToUpperInvariant(); SkipStatement(); return new UnsupportedSt { What = what }; }
                    var s = new DropTableSt();
                    if (Peek().Is("IF") && Peek(1).Is("EXISTS")) { Next(); Next(); s.IfExists = true; }
                    do s.Names.Add(MultiPart()); while (Op(","));
                    return s;
                }
                case "TRUNCATE": Next(); ExpectKw("TABLE"); return new TruncateSt { Name = MultiPart() };
                case "DBCC":
                {
                    Next();
                    string what = "DBCC " + Next().Text.ToUpperInvariant();
                    if (PeekOp("(")) SkipParens();
                    if (Kw("WITH")) do Next(); while (Op(","));
                    return new UnsupportedSt { What = what };
                }
                case "OPEN": case "CLOSE": case "DEALLOCATE":
                    Next(); Kw("GLOBAL");
                    return new CursorSt { Verb = k.Text.ToUpperInvariant(), Cursor = Name() };
                case "FETCH":
                {
                    Next();
                    if (Kw("ABSOLUTE") || Kw("RELATIVE")) Expr();
                    else if (!Kw("NEXT") && !Kw("PRIOR") && !Kw("FIRST")) Kw("LAST");
                    Kw("FROM"); Kw("GLOBAL");
                    var s = new CursorSt { Verb = "FETCH", Cursor = Name() };
                    if (Kw("INTO")) do { if (Peek().Kind != TK.Var) throw Syntax(Peek()); Next(); } while (Op(","));
                    return s;
                }
                case "GOTO": case "MERGE": case "WAITFOR": case "GRANT": case "REVOKE": case "DENY": case "BACKUP": case "RESTORE":
                    Next(); SkipStatement();
                    return new UnsupportedSt { What = k.Text.ToUpperInvariant() };
            }
            throw Syntax(k);
        }

        string TranName()
        {
            Token k = Peek();
            if (k.Kind == TK.Var || k.IsName) { Next(); return k.Value; }
            return null;
        }

        Stmt Exec()
        {
            Next();
            var s = new ExecSt();
            if (PeekOp("("))
            {
                Next();
                s.Dynamic = Expr();
                ExpectOp(")");
                return s;
            }
            if (Peek().Kind == TK.Var && Peek(1).IsOp("=")) { Next(); Next(); }
            s.Proc = MultiPart();
            if (!AtBoundary())
                do
                {
                    string name = null;
                    if (Peek().Kind == TK.Var && Peek(1).IsOp("=")) { Token v = Next(); v.NotVariable = true; name = v.Text; Next(); }
                    Expr e = Kw("DEFAULT") ? null : Expr();
                    if (!Kw("OUTPUT")) Kw("OUT");
                    s.Args.Add((name, e));
                } while (Op(","));
            return s;
        }

        Stmt Declare()
        {
            Next();
            if (Peek().Kind == TK.Ident && !Lexer.Reserved.Contains(Peek().Text) && (Peek(1).Is("CURSOR") || Peek(1).Is("INSENSITIVE") || Peek(1).Is("SCROLL")))
            {
                string name = Next().Value;
                while (!Kw("CURSOR")) Next();
                while (!Peek().Is("FOR")) { if (Peek().Kind == TK.End) throw Syntax(Peek()); Next(); }
                Next();
                SelectStatement();
                if (Kw("FOR")) { if (Kw("UPDATE")) { if (Kw("OF")) do Name(); while (Op(",")); } else { ExpectKw("READ"); Next(); } }
                return new CursorSt { Verb = "DECLARE", Cursor = name };
            }
            var d = new DeclareSt();
            do
            {
                Token v = Next();
                if (v.Kind != TK.Var || v.Text.StartsWith("@@")) throw Syntax(v);
                v.NotVariable = true;
                Kw("AS");
                if (Kw("TABLE"))
                {
                    if (d.Vars.Count > 0 || d.TableVar != null) throw Syntax(Peek());
                    d.TableVar = v.Text;
                    d.TableDef = new CreateTableSt { Name = new List<string> { v.Text } };
                    ExpectOp("(");
                    TableElements(d.TableDef);
                    ExpectOp(")");
                    break;
                }
                TType type = TypeName(false);
                d.Vars.Add((v.Text, type, Op("=") ? Expr() : null));
            } while (Op(","));
            Declares.Add(d);
            return d;
        }

        Stmt SetStatement()
        {
            Next();
            if (Peek().Kind == TK.Var)
            {
                var s = new SetVarSt { Var = Next().Text, Op = "=" };
                if (Peek().Kind == TK.Op && "+-*/".Contains(Peek().Text) && Peek(1).IsOp("=")) { s.Op = Next().Text; }
                ExpectOp("=");
                s.E = Expr();
                return s;
            }
            var o = new SetOptSt();
            o.Options.Add(Next().Text.ToUpperInvariant());
            while (Op(",")) o.Options.Add(Next().Text.ToUpperInvariant());
            switch (o.Options[0])
            {
                case "TRANSACTION":
                    ExpectKw("ISOLATION"); ExpectKw("LEVEL");
                    o.Value = Next().Text;
                    if (Peek().Is("COMMITTED") || Peek().Is("UNCOMMITTED") || Peek().Is("READ")) Next();
                    break;
                case "IDENTITY_INSERT":
                    o.Target = MultiPart();
                    o.Value = Next().Text.ToUpperInvariant();
                    break;
                default:
                    Token v = Next();
                    if (v.Kind == TK.End || v.IsOp(";")) throw Syntax(v);
                    o.Value = v.Value.ToUpperInvariant();
                    break;
            }
            return o;
        }

        Stmt Create()
        {
            Next();
            if (!Kw("TABLE"))
            {
                string what = "CREATE " + Peek().Text.ToUpperInvariant();
                if (Peek().Is("PROC") || Peek().Is("PROCEDURE") || Peek().Is("FUNCTION") || Peek().Is("VIEW") || Peek().Is("TRIGGER"))
                    while (Peek().Kind != TK.End) Next();
                else { Next(); SkipStatement(); }
                return new UnsupportedSt { What = what };
            }
            var s = new CreateTableSt { Name = MultiPart() };
            ExpectOp("(");
            TableElements(s);
            ExpectOp(")");
            while (true)
            {
                if (Kw("ON") || Kw("TEXTIMAGE_ON") || Kw("FILESTREAM_ON")) { Name(); if (PeekOp("(")) SkipParens(); }
                else if (Peek().Is("WITH") && Peek(1).IsOp("(")) { Next(); SkipParens(); }
                else break;
            }
            return s;
        }

        Stmt Alter()
        {
            Next();
            if (!Kw("TABLE")) { string what = "ALTER " + Next().Text.ToUpperInvariant(); SkipStatement(); return new UnsupportedSt { What = what }; }
            var s = new AlterAddSt { Name = MultiPart() };
            if (!Kw("ADD")) { string what = "ALTER TABLE " + Next().Text.ToUpperInvariant(); SkipStatement(); return new UnsupportedSt { What = what }; }
            TableElements(s.Add);
            return s;
        }

        void TableElements(CreateTableSt s)
        {
            do
            {
                if (PeekOp(")")) break;
                string cname = Kw("CONSTRAINT") ? Name() : null;
                if (Kw("PRIMARY"))
                {
                    ExpectKw("KEY");
                    if (!Kw("CLUSTERED")) Kw("NONCLUSTERED");
                    s.Pk = ColumnList(true);
                    s.PkName = cname;
                    s.PkCount++;
                    WithOn();
                }
                else if (Kw("UNIQUE")) { if (!Kw("CLUSTERED")) Kw("NONCLUSTERED"); ColumnList(true); WithOn(); }
                else if (Kw("FOREIGN")) { ExpectKw("KEY"); ColumnList(false); References(); }
                else if (Kw("CHECK")) SkipParens();
                else if (cname != null) throw Syntax(Peek());
                else s.Cols.Add(ColumnDef(s));
            } while (Op(","));
        }

        List<string> ColumnList(bool ordered)
        {
            var cols = new List<string>();
            ExpectOp("(");
            do { cols.Add(Name()); if (ordered && !Kw("ASC")) Kw("DESC"); } while (Op(","));
            ExpectOp(")");
            return cols;
        }

        void WithOn()
        {
            if (Peek().Is("WITH") && Peek(1).IsOp("(")) { Next(); SkipParens(); }
            if (Kw("ON")) { Name(); if (PeekOp("(")) SkipParens(); }
        }

        void References()
        {
            ExpectKw("REFERENCES");
            MultiPart();
            if (PeekOp("(")) ColumnList(false);
            while (Kw("ON")) { Next(); if (Kw("NO")) Next(); else if (Kw("SET")) Next(); else Next(); }
        }

        ColDef ColumnDef(CreateTableSt s)
        {
            var c = new ColDef { Name = Name(), Type = TypeName(false) };
            while (true)
            {
                if (Kw("NULL")) c.Null = true;
                else if (Kw("NOT")) { if (Kw("FOR")) ExpectKw("REPLICATION"); else { ExpectKw("NULL"); c.Null = false; } }
                else if (Kw("IDENTITY"))
                {
                    c.Identity = true;
                    if (Op("(")) { c.Seed = SignedInt(); ExpectOp(","); c.Inc = SignedInt(); ExpectOp(")"); }
                }
                else if (Kw("CONSTRAINT")) Name();
                else if (Kw("DEFAULT"))
                {
                    int start = Peek().Pos;
                    Unary();
                    c.Default = src.Substring(start, t[p - 1].EndPos - start);
                }
                else if (Kw("PRIMARY")) { ExpectKw("KEY"); if (!Kw("CLUSTERED")) Kw("NONCLUSTERED"); c.Pk = true; s.PkCount++; WithOn(); }
                else if (Kw("UNIQUE")) { if (!Kw("CLUSTERED")) Kw("NONCLUSTERED"); WithOn(); }
                else if (Kw("COLLATE")) Name();
                else if (Kw("ROWGUIDCOL") || Kw("SPARSE")) { }
                else if (Kw("CHECK")) SkipParens();
                else if (Peek().Is("REFERENCES")) References();
                else if (Kw("FOREIGN")) { ExpectKw("KEY"); References(); }
                else return c;
            }
        }

        long SignedInt()
        {
            bool neg = Op("-");
            Token k = Next();
            if (k.Kind != TK.Num || !long.TryParse(k.Text, NumberStyles.None, CultureInfo.InvariantCulture, out long v)) throw Syntax(k);
            return neg ? -v : v;
        }

        TType TypeName(bool castDefault)
        {
            Token k = Next();
            if (k.Kind != TK.Ident && k.Kind != TK.QIdent) throw Syntax(k);
            string name = k.Value;
            if (name.Equals("double", StringComparison.OrdinalIgnoreCase) && Kw("PRECISION")) name = "float";
            int size = -2, scale = 0;
            if (Op("("))
            {
                if (Kw("max")) size = -1;
                else { Token n = Next(); if (n.Kind != TK.Num) throw Syntax(n); size = int.Parse(n.Text, CultureInfo.InvariantCulture); }
                if (Op(",")) { Token n = Next(); if (n.Kind != TK.Num) throw Syntax(n); scale = int.Parse(n.Text, CultureInfo.InvariantCulture); }
                ExpectOp(")");
            }
            TType ty = TType.Of(name, size == -2 ? -1 : size, scale);
            if (ty == null) throw new TsqlError(2715, $"Column, parameter, or variable #1: Cannot find data type {name}.", ErrKind.Compile) { Line = k.Line };
            if (size == -2 && (ty.Name == "varchar" || ty.Name == "nvarchar" || ty.Name == "char" || ty.Name == "nchar")) ty.Size = castDefault ? 30 : 1;
            return ty;
        }

        List<string> MultiPart()
        {
            var parts = new List<string>();
            Token k = Next();
            if (k.Kind == TK.Var) { parts.Add(k.Text); return parts; }
            if (!k.IsName) throw Syntax(k);
            parts.Add(k.Value);
            while (PeekOp("."))
            {
                Next();
                if (PeekOp(".")) { parts.Add(""); continue; }
                Token n = Next();
                if (n.Kind != TK.Ident && n.Kind != TK.QIdent) throw Syntax(n);
                parts.Add(n.Value);
            }
            return parts;
        }

        NamedTable Target() => new NamedTable { Parts = MultiPart() };

        Stmt Insert(List<Cte> ctes)
        {
            Next();
            Kw("INTO");
            var s = new InsertSt { Ctes = ctes, Target = Target() };
            if (PeekOp("(") && !Peek(1).Is("SELECT") && !Peek(1).Is("WITH"))
            {
                Next();
                s.Cols = new List<string>();
                do s.Cols.Add(Name()); while (Op(","));
                ExpectOp(")");
            }
            if (Kw("VALUES"))
            {
                s.Rows = new List<List<Expr>>();
                do
                {
                    ExpectOp("(");
                    var row = new List<Expr>();
                    do row.Add(Kw("DEFAULT") ? null : Expr()); while (Op(","));
                    ExpectOp(")");
                    s.Rows.Add(row);
                } while (Op(","));
            }
            else if (Kw("DEFAULT")) { ExpectKw("VALUES"); s.DefaultValues = true; }
            else if (Peek().Is("SELECT") || Peek().Is("WITH") || PeekOp("(")) s.Source = SelectStatement();
            else if (Peek().Is("EXEC") || Peek().Is("EXECUTE")) { SkipStatement(); return new UnsupportedSt { What = "INSERT EXEC" }; }
            else throw Syntax(Peek());
            return s;
        }

        Expr TopClause()
        {
            if (!Kw("TOP")) return null;
            if (Op("(")) { Expr e = Expr(); ExpectOp(")"); return e; }
            return Primary();
        }

        void SkipHints() { if (Peek().Is("WITH") && Peek(1).IsOp("(")) { Next(); SkipParens(); } }

        Stmt Update(List<Cte> ctes)
        {
            Next();
            var s = new UpdateSt { Ctes = ctes, Top = TopClause(), Target = Target() };
            SkipHints();
            ExpectKw("SET");
            do
            {
                var c = new SetClause();
                if (Peek().Kind == TK.Var) { c.Var = Next().Text; ExpectOp("="); }
                else
                {
                    c.Col = MultiPart();
                    if (Peek().Kind == TK.Op && "+-*/".Contains(Peek().Text) && Peek(1).IsOp("="))
                    {
                        string op = Next().Text;
                        Next();
                        c.E = new Binary { Op = op, L = new ColRef { Parts = c.Col }, R = Expr() };
                        s.Sets.Add(c);
                        continue;
                    }
                    ExpectOp("=");
                }
                c.E = Expr();
                s.Sets.Add(c);
            } while (Op(","));
            if (Kw("FROM")) s.From = FromList();
            if (Kw("WHERE")) s.Where = Expr();
            if (Kw("OPTION")) SkipParens();
            return s;
        }

        Stmt Delete(List<Cte> ctes)
        {
            Next();
            var s = new DeleteSt { Ctes = ctes, Top = TopClause() };
            Kw("FROM");
            s.Target = Target();
            SkipHints();
            if (Kw("FROM")) s.From = FromList();
            if (Kw("WHERE")) s.Where = Expr();
            if (Kw("OPTION")) SkipParens();
            return s;
        }

        List<Cte> Ctes()
        {
            ExpectKw("WITH");
            var list = new List<Cte>();
            do
            {
                var c = new Cte { Name = Name() };
                if (PeekOp("(")) c.Cols = ColumnList(false);
                ExpectKw("AS");
                ExpectOp("(");
                c.Q = SelectStatement();
                ExpectOp(")");
                list.Add(c);
            } while (Op(","));
            return list;
        }

        public SelectStmt SelectStatement(List<Cte> ctes = null)
        {
            var q = new SelectStmt();
            if (ctes != null) q.Ctes = ctes;
            else if (Peek().Is("WITH")) q.Ctes = Ctes();
            q.Body = QueryExpression();
            if (Kw("ORDER"))
            {
                ExpectKw("BY");
                do
                {
                    var o = new OrderItem { E = Expr() };
                    if (Kw("DESC")) o.Desc = true; else Kw("ASC");
                    q.OrderBy.Add(o);
                } while (Op(","));
            }
            if (Peek().Is("FOR") && Peek(1).Is("XML"))
            {
                Next(); Next();
                q.ForXml = true;
                q.ForXmlMode = Next().Text.ToUpperInvariant();
                q.ForXmlPath = "row";
                if (Op("(")) { Token n = Next(); if (n.Kind != TK.Str) throw Syntax(n); q.ForXmlPath = n.Value; ExpectOp(")"); }
                while (Op(","))
                {
                    if (Kw("TYPE")) q.ForXmlType = true;
                    else { Next(); if (PeekOp("(")) SkipParens(); }
                }
            }
            if (Kw("OPTION")) SkipParens();
            return q;
        }

        QueryExpr QueryExpression()
        {
            QueryExpr l = QueryTerm();
            while (true)
            {
                string op;
                if (Kw("UNION")) op = Kw("ALL") ? "UNION ALL" : "UNION";
                else if (Kw("EXCEPT")) op = "EXCEPT";
                else if (Kw("INTERSECT")) op = "INTERSECT";
                else return l;
                l = new SetQuery { Op = op, L = l, R = QueryTerm() };
            }
        }

        QueryExpr QueryTerm()
        {
            if (Op("(")) { var q = SelectStatement(); ExpectOp(")"); return new ParenQuery { Q = q }; }
            return QuerySpecification();
        }

        QuerySpec QuerySpecification()
        {
            ExpectKw("SELECT");
            var s = new QuerySpec();
            if (Kw("DISTINCT")) s.Distinct = true; else Kw("ALL");
            s.Top = TopClause();
            if (s.Top != null)
            {
                if (Kw("PERCENT")) s.TopPercent = true;
                if (Kw("WITH")) { ExpectKw("TIES"); s.TopTies = true; }
            }
            do s.Items.Add(SelectItem()); while (Op(","));
            if (Kw("INTO")) s.Into = MultiPart();
            if (Kw("FROM")) s.From = FromList();
            if (Kw("WHERE")) s.Where = Expr();
            if (Kw("GROUP")) { ExpectKw("BY"); do s.GroupBy.Add(Expr()); while (Op(",")); }
            if (Kw("HAVING")) s.Having = Expr();
            return s;
        }

        SelItem SelectItem()
        {
            Token a = Peek(), b = Peek(1);
            if (a.Kind == TK.Var && b.IsOp("=")) { Next(); Next(); return new SelItem { Var = a.Text, E = Expr() }; }
            if (a.IsOp("*")) { Next(); return new SelItem { E = new Star() }; }
            if ((a.IsName || a.Kind == TK.Str) && b.IsOp("=")) { Next(); Next(); return new SelItem { Alias = a.Value, E = Expr() }; }
            var it = new SelItem { E = Expr() };
            if (Kw("AS"))
            {
                Token n = Next();
                if (!n.IsName && n.Kind != TK.Str) throw Syntax(n);
                it.Alias = n.Value;
            }
            else if (Peek().IsName || Peek().Kind == TK.Str) it.Alias = Next().Value;
            return it;
        }

        List<TableRef> FromList()
        {
            var list = new List<TableRef>();
            do list.Add(Joined()); while (Op(","));
            return list;
        }

        TableRef Joined()
        {
            TableRef l = TablePrimary();
            while (true)
            {
                string kind;
                if (Kw("JOIN")) kind = "INNER";
                else if (Peek().Is("INNER") && Peek(1).Is("JOIN")) { Next(); Next(); kind = "INNER"; }
                else if (Peek().Is("LEFT") || Peek().Is("RIGHT") || Peek().Is("FULL"))
                {
                    kind = Next().Text.ToUpperInvariant();
                    Kw("OUTER");
                    ExpectKw("JOIN");
                }
                else if (Peek().Is("CROSS") && Peek(1).Is("JOIN")) { Next(); Next(); kind = "CROSS"; }
                else if ((Peek().Is("CROSS") || Peek().Is("OUTER")) && Peek(1).Is("APPLY")) throw TsqlError.Unsupported("APPLY");
                else return l;
                TableRef r = TablePrimary();
                Expr on = null;
                if (kind != "CROSS") { ExpectKw("ON"); on = Expr(); }
                l = new JoinRef { Kind = kind, L = l, R = r, On = on };
            }
        }

        TableRef TablePrimary()
        {
            TableRef r;
            if (Op("("))
            {
                if (Peek().Is("SELECT") || Peek().Is("WITH")) { var q = SelectStatement(); ExpectOp(")"); r = new DerivedTable { Q = q }; }
                else { r = Joined(); ExpectOp(")"); return r; }
            }
            else
            {
                var n = new NamedTable { Parts = MultiPart() };
                if (PeekOp("("))
                {
                    Next();
                    n.Args = new List<Expr>();
                    if (!PeekOp(")")) do n.Args.Add(Expr()); while (Op(","));
                    ExpectOp(")");
                }
                r = n;
            }
            if (Kw("AS")) r.Alias = Name();
            else if (Peek().IsName) r.Alias = Next().Value;
            if (r is DerivedTable d && PeekOp("(")) d.Cols = ColumnList(false);
            SkipHints();
            return r;
        }

        // ---- expressions ----
        public Expr Expr() => Or();

        Expr Or()
        {
            Expr l = And();
            while (Kw("OR")) l = new Binary { Op = "OR", L = l, R = And() };
            return l;
        }

        Expr And()
        {
            Expr l = NotX();
            while (Kw("AND")) l = new Binary { Op = "AND", L = l, R = NotX() };
            return l;
        }

        Expr NotX() => Kw("NOT") ? new Unary { Op = "NOT", Arg = NotX() } : Predicate();

        Expr Predicate()
        {
            if (Kw("EXISTS")) { ExpectOp("("); var q = SelectStatement(); ExpectOp(")"); return new ExistsX { Sub = q }; }
            Expr l = Additive();
            Token k = Peek();
            if (k.Kind == TK.Op && (k.Text == "=" || k.Text == "<>" || k.Text == "!=" || k.Text == "<" || k.Text == ">" || k.Text == "<=" || k.Text == ">=" || k.Text == "!<" || k.Text == "!>"))
            {
                Next();
                if (Peek().Is("ANY") || Peek().Is("ALL") || Peek().Is("SOME")) throw TsqlError.Unsupported(Peek().Text.ToUpperInvariant());
                string op = k.Text == "!=" ? "<>" : k.Text == "!<" ? ">=" : k.Text == "!>" ? "<=" : k.Text;
                return new Binary { Op = op, L = l, R = Additive() };
            }
            if (Kw("IS")) { bool not = Kw("NOT"); ExpectKw("NULL"); return new IsNullX { Arg = l, Not = not }; }
            int save = p;
            bool neg = Kw("NOT");
            if (Kw("LIKE"))
            {
                Expr r = Additive();
                if (Kw("ESCAPE")) throw TsqlError.Unsupported("ESCAPE");
                return new Binary { Op = neg ? "NOT LIKE" : "LIKE", L = l, R = r };
            }
            if (Kw("IN"))
            {
                ExpectOp("(");
                var x = new InX { Arg = l, Not = neg };
                if (Peek().Is("SELECT") || Peek().Is("WITH")) x.Sub = SelectStatement();
                else { x.List = new List<Expr>(); do x.List.Add(Expr()); while (Op(",")); }
                ExpectOp(")");
                return x;
            }
            if (Kw("BETWEEN"))
            {
                Expr lo = Additive();
                ExpectKw("AND");
                return new BetweenX { Arg = l, Lo = lo, Hi = Additive(), Not = neg };
            }
            p = save;
            return l;
        }

        Expr Additive()
        {
            Expr l = Multiplicative();
            while (Peek().Kind == TK.Op && (PeekOp("+") || PeekOp("-") || PeekOp("&") || PeekOp("|") || PeekOp("^")) && !Peek(1).IsOp("="))
                l = new Binary { Op = Next().Text, L = l, R = Multiplicative() };
            return l;
        }

        Expr Multiplicative()
        {
            Expr l = Unary();
            while ((PeekOp("*") || PeekOp("/") || PeekOp("%")) && !Peek(1).IsOp("="))
                l = new Binary { Op = Next().Text, L = l, R = Unary() };
            return l;
        }

        Expr Unary()
        {
            if (PeekOp("-") || PeekOp("+") || PeekOp("~"))
            {
                string op = Next().Text;
                Expr a = Unary();
                if (op == "+") return a;
                if (op == "-" && a is Lit lit && lit.Value is long l) return new Lit { Value = -l };
                if (op == "-" && a is Lit lit2 && lit2.Value is decimal m) return new Lit { Value = -m };
                if (op == "-" && a is Lit lit3 && lit3.Value is double d) return new Lit { Value = -d };
                return new Unary { Op = op, Arg = a };
            }
            return Primary();
        }

        static Expr Number(string text)
        {
            var inv = CultureInfo.InvariantCulture;
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) return new Lit { Value = Convert.ToInt64(text.Substring(2).Length == 0 ? "0" : text.Substring(2), 16) };
            if (text.IndexOfAny(new[] { 'e', 'E' }) >= 0) return new Lit { Value = double.Parse(text, NumberStyles.Float, inv) };
            if (text.Contains('.')) return new Lit { Value = decimal.Parse(text, NumberStyles.Float, inv) };
            if (long.TryParse(text, NumberStyles.None, inv, out long l)) return new Lit { Value = l };
            return new Lit { Value = decimal.Parse(text, NumberStyles.Float, inv) };
        }

        Expr Primary()
        {
            Token k = Peek();
            switch (k.Kind)
            {
                case TK.Num: Next(); return Number(k.Text);
                case TK.Str: Next(); return new Lit { Value = k.Value, Unicode = k.Unicode };
                case TK.Var: Next(); return new VarRef { Name = k.Text };
                case TK.Op when k.Text == "(":
                {
                    Next();
                    if (Peek().Is("SELECT") || Peek().Is("WITH"))
                    {
                        var q = SelectStatement();
                        ExpectOp(")");
                        if (PeekOp(".") && Peek(1).Is("value") && Peek(2).IsOp("("))
                        {
                            Next(); Next(); Next();
                            if (Next().Kind != TK.Str) throw Syntax(t[p - 1]);
                            ExpectOp(",");
                            Token ty = Next();
                            if (ty.Kind != TK.Str) throw Syntax(ty);
                            ExpectOp(")");
                            TType vt = TType.Parse(ty.Value);
                            if (vt == null) throw new TsqlError(2715, $"Column, parameter, or variable #1: Cannot find data type {ty.Value}.", ErrKind.Compile) { Line = ty.Line };
                            return new XmlX { Sub = q, ValueType = vt };
                        }
                        return q.ForXml ? new XmlX { Sub = q } : (Expr)new SubqueryX { Sub = q };
                    }
                    Expr e = Expr();
                    ExpectOp(")");
                    return e;
                }
                case TK.Ident: case TK.QIdent: return NameOrCall();
            }
            throw Syntax(k);
        }

        Expr NameOrCall()
        {
            Token k = Peek();
            if (k.Kind == TK.Ident)
            {
                string u = k.Text.ToUpperInvariant();
                bool call = Peek(1).IsOp("(");
                if (u == "NULL") { Next(); return new Lit(); }
                if (u == "CASE") return Case();
                if (u == "CURRENT_TIMESTAMP") { Next(); return new Call { Name = "GETDATE" }; }
                if ((u == "CAST" || u == "TRY_CAST") && call)
                {
                    Next(); Next();
                    Expr a = Expr();
                    ExpectKw("AS");
                    var c = new CastX { Arg = a, To = TypeName(true) };
                    ExpectOp(")");
                    return c;
                }
                if ((u == "CONVERT" || u == "TRY_CONVERT") && call)
                {
                    Next(); Next();
                    var c = new CastX { To = TypeName(true) };
                    ExpectOp(",");
                    c.Arg = Expr();
                    if (Op(",")) c.Style = Expr();
                    ExpectOp(")");
                    return c;
                }
                if (Lexer.Reserved.Contains(k.Text) && !(call && (u == "LEFT" || u == "RIGHT" || u == "NULLIF" || u == "COALESCE"))) throw Syntax(k);
            }
            var parts = new List<string> { Next().Value };
            while (PeekOp("."))
            {
                Next();
                if (Op("*")) return new Star { Qualifier = parts };
                if (PeekOp(".")) { parts.Add(""); continue; }
                Token n = Next();
                if (n.Kind != TK.Ident && n.Kind != TK.QIdent) throw Syntax(n);
                parts.Add(n.Value);
            }
            if (PeekOp("(")) return CallArgs(parts);
            return new ColRef { Parts = parts };
        }

        Expr CallArgs(List<string> parts)
        {
            var c = new Call { Name = parts[parts.Count - 1], Schema = parts.Count > 1 ? parts[parts.Count - 2] : null };
            Next();
            string u = c.Name.ToUpperInvariant();
            if (c.Schema == null && (u == "DATEADD" || u == "DATEDIFF" || u == "DATEPART" || u == "DATENAME"))
            {
                Token dp = Next();
                if (dp.Kind != TK.Ident && dp.Kind != TK.Str) throw Syntax(dp);
                c.DatePart = dp.Value.ToLowerInvariant();
                ExpectOp(",");
            }
            if (Op("*")) c.StarArg = true;
            else if (!PeekOp(")"))
            {
                if (Kw("DISTINCT")) c.Distinct = true; else Kw("ALL");
                do c.Args.Add(Expr()); while (Op(","));
            }
            ExpectOp(")");
            if (Peek().Is("OVER")) throw TsqlError.Unsupported("OVER");
            Calls.Add(c);
            return c;
        }

        Expr Case()
        {
            Next();
            var c = new CaseX();
            if (!Peek().Is("WHEN")) c.Operand = Expr();
            while (Kw("WHEN"))
            {
                Expr w = Expr();
                ExpectKw("THEN");
                c.Whens.Add((w, Expr()));
            }
            if (c.Whens.Count == 0) throw Syntax(Peek());
            if (Kw("ELSE")) c.Else = Expr();
            ExpectKw("END");
            return c;
        }
    }
}
