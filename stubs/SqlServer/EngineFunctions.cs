// SQL Server stand-in (not the real product): T-SQL built-in functions (CONVERT, CHARINDEX, PATINDEX, LIKE, DATEADD ...) registered as SQLite functions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Functions
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Dictionary<string, Regex> Patterns = new Dictionary<string, Regex>();

        public static void Register(SqliteConnection db, Engine eng)
        {
            void F(string name, Func<object[], object> f) => db.CreateFunction<object>(name, args =>
            {
                try
                {
                    object r = f(args.Select(a => a is DBNull ? null : a).ToArray());
                    return r ?? DBNull.Value;
                }
                catch (TsqlError e) { eng.PendingError = e; throw; }
            }, false);

            F("tsql_conv", a => Values.Convert(a[1], TType.Parse((string)a[0]), TType.Parse(a[3] as string), Convert.ToInt32(a[2] ?? 0L), Convert.ToInt64(a[4] ?? 0L) != 0));
            F("tsql_notnull", a => a[0] ?? throw new TsqlError(515, $"Cannot insert the value NULL into column '{a[1]}', table '{a[2]}'; column does not allow nulls. {a[3]} fails."));
            F("tsql_divisor", a => a[0] != null && Convert.ToDouble(a[0], Inv) == 0 ? throw new TsqlError(8134, "Divide by zero error encountered.", ErrKind.Batch) : a[0]);
            F("tsql_now", a => Values.DateText(eng.Now));
            F("tsql_utcnow", a => Values.DateText(eng.Now.ToUniversalTime()));
            F("tsql_newid", a => Guid.NewGuid().ToString().ToUpperInvariant());
            F("tsql_like", a => a[0] == null || a[1] == null ? null : (object)(Pattern(Text(a[1]), true).IsMatch(Text(a[0])) ? 1L : 0L));
            F("tsql_patindex", a =>
            {
                if (a[0] == null || a[1] == null) return null;
                Match m = Pattern(Text(a[0]), false).Match(Text(a[1]));
                return m.Success ? m.Groups[1].Index + 1L : 0L;
            });
            F("tsql_charindex", a =>
            {
                if (a[0] == null || a[1] == null) return null;
                string find = Text(a[0]), s = Text(a[1]);
                int start = a.Length > 2 && a[2] != null ? Math.Max(1, (int)Convert.ToInt64(a[2], Inv)) : 1;
                if (find.Length == 0 || start > s.Length) return 0L;
                return s.IndexOf(find, start - 1, StringComparison.OrdinalIgnoreCase) + 1L;
            });
            F("tsql_len", a => a[0] == null ? null : (object)(long)Text(a[0]).TrimEnd(' ').Length);
            F("tsql_substring", a =>
            {
                if (a[0] == null || a[1] == null || a[2] == null) return null;
                string s = Text(a[0]);
                long start = Convert.ToInt64(a[1], Inv), len = Convert.ToInt64(a[2], Inv);
                if (len < 0) throw new TsqlError(537, "Invalid length parameter passed to the LEFT or SUBSTRING function.", ErrKind.Batch);
                long from = Math.Max(start, 1), to = Math.Min(start + len, s.Length + 1L);
                return to <= from ? "" : s.Substring((int)from - 1, (int)(to - from));
            });
            F("tsql_left", a =>
            {
                if (a[0] == null || a[1] == null) return null;
                string s = Text(a[0]);
                long n = Convert.ToInt64(a[1], Inv);
                if (n < 0) throw new TsqlError(537, "Invalid length parameter passed to the LEFT or SUBSTRING function.", ErrKind.Batch);
                return s.Substring(0, (int)Math.Min(n, s.Length));
            });
            F("tsql_right", a =>
            {
                if (a[0] == null || a[1] == null) return null;
                string s = Text(a[0]);
                long n = Convert.ToInt64(a[1], Inv);
                if (n < 0) throw new TsqlError(536, "Invalid length parameter passed to the RIGHT function.", ErrKind.Batch);
                return s.Substring(s.Length - (int)Math.Min(n, s.Length));
            });
            F("tsql_upper", a => a[0] == null ? null : Text(a[0]).ToUpperInvariant());
            F("tsql_lower", a => a[0] == null ? null : Text(a[0]).ToLowerInvariant());
            F("tsql_replace", a =>
            {
                if (a[0] == null || a[1] == null || a[2] == null) return null;
                string s = Text(a[0]), find = Text(a[1]);
                return find.Length == 0 ? s : Regex.Replace(s, Regex.Escape(find), Text(a[2]).Replace("$", "$$"), RegexOptions.IgnoreCase);
            });
            F("tsql_quotename", a =>
            {
                if (a[0] == null) return null;
                string s = Text(a[0]);
                string q = a.Length > 1 && a[1] != null ? Text(a[1]) : "[";
                if (s.Length > 128) return null;
                switch (q)
                {
                    case "[": case "]": return "[" + s.Replace("]", "]]") + "]";
                    case "'": return "'" + s.Replace("'", "''") + "'";
                    case "\"": return "\"" + s.Replace("\"", "\"\"") + "\"";
                    case "(": case ")": return "(" + s + ")";
                    case "<": case ">": return "<" + s + ">";
                    case "{": case "}": return "{" + s + "}";
                    case "`": return "`" + s + "`";
                    default: return null;
                }
            });
            F("tsql_stuff", a =>
            {
                if (a[0] == null || a[1] == null || a[2] == null) return null;
                string s = Text(a[0]);
                long start = Convert.ToInt64(a[1], Inv), len = Convert.ToInt64(a[2], Inv);
                if (start < 1 || start > s.Length || len < 0) return null;
                int cut = (int)Math.Min(len, s.Length - start + 1);
                return s.Substring(0, (int)start - 1) + (a[3] == null ? "" : Text(a[3])) + s.Substring((int)start - 1 + cut);
            });
            F("tsql_replicate", a =>
            {
                if (a[0] == null || a[1] == null) return null;
                long n = Convert.ToInt64(a[1], Inv);
                return n < 0 ? null : new StringBuilder().Insert(0, Text(a[0]), (int)Math.Min(n, 100000)).ToString();
            });
            F("tsql_reverse", a => a[0] == null ? null : new string(Text(a[0]).Reverse().ToArray()));
            F("tsql_xmlesc", a => a[0] == null ? null : Text(a[0]).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\r", "&#x0D;"));
            F("tsql_isnumeric", a => a[0] != null && double.TryParse(Text(a[0]).Trim(), NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowCurrencySymbol, Inv, out _) ? 1L : 0L);
            F("tsql_isdate", a => a[0] != null && Values.TryDate(Text(a[0]), out DateTime d) && d.Year >= 1753 ? 1L : 0L);
            F("tsql_floor", a => a[0] == null ? null : a[0] is long ? a[0] : Math.Floor(Convert.ToDouble(a[0], Inv)));
            F("tsql_ceiling", a => a[0] == null ? null : a[0] is long ? a[0] : Math.Ceiling(Convert.ToDouble(a[0], Inv)));
            F("tsql_dateadd", a =>
            {
                if (a[1] == null || a[2] == null) return null;
                if (!Values.TryDate(a[2], out DateTime d)) throw new TsqlError(241, "Conversion failed when converting date and/or time from character string.", ErrKind.Batch);
                long n = (long)Math.Truncate(Convert.ToDouble(a[1], Inv));
                try
                {
                    switch (Part((string)a[0]))
                    {
                        case "year": d = d.AddYears((int)n); break;
                        case "quarter": d = d.AddMonths((int)n * 3); break;
                        case "month": d = d.AddMonths((int)n); break;
                        case "day": d = d.AddDays(n); break;
                        case "week": d = d.AddDays(n * 7); break;
                        case "hour": d = d.AddHours(n); break;
                        case "minute": d = d.AddMinutes(n); break;
                        case "second": d = d.AddSeconds(n); break;
                        case "millisecond": d = d.AddMilliseconds(n); break;
                        default: throw new TsqlError(155, $"'{a[0]}' is not a recognized dateadd option.", ErrKind.Compile);
                    }
                }
                catch (ArgumentOutOfRangeException) { throw new TsqlError(517, "Adding a value to a 'datetime' column caused an overflow.", ErrKind.Batch); }
                return Values.DateText(d);
            });
            F("tsql_datediff", a =>
            {
                if (a[1] == null || a[2] == null) return null;
                if (!Values.TryDate(a[1], out DateTime x) || !Values.TryDate(a[2], out DateTime y))
                    throw new TsqlError(241, "Conversion failed when converting date and/or time from character string.", ErrKind.Batch);
                switch (Part((string)a[0]))
                {
                    case "year": return (long)(y.Year - x.Year);
                    case "quarter": return (long)((y.Year - x.Year) * 4 + (y.Month - 1) / 3 - (x.Month - 1) / 3);
                    case "month": return (long)((y.Year - x.Year) * 12 + y.Month - x.Month);
                    case "day": return (long)(y.Date - x.Date).TotalDays;
                    case "week": return (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).TotalDays / 7);
                    case "hour": return (long)(Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour;
                    case "minute": return (long)(Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute;
                    case "second": return (long)(Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond;
                    case "millisecond": return (long)(y - x).TotalMilliseconds;
                    default: throw new TsqlError(155, $"'{a[0]}' is not a recognized datediff option.", ErrKind.Compile);
                }
            });
            F("tsql_datepart", a =>
            {
                if (a[1] == null) return null;
                if (!Values.TryDate(a[1], out DateTime d)) throw new TsqlError(241, "Conversion failed when converting date and/or time from character string.", ErrKind.Batch);
                switch (Part((string)a[0]))
                {
                    case "year": return (long)d.Year;
                    case "quarter": return (long)((d.Month - 1) / 3 + 1);
                    case "month": return (long)d.Month;
                    case "dayofyear": return (long)d.DayOfYear;
                    case "day": return (long)d.Day;
                    case "week": return (long)((d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1);
                    case "weekday": return (long)d.DayOfWeek + 1;
                    case "hour": return (long)d.Hour;
                    case "minute": return (long)d.Minute;
                    case "second": return (long)d.Second;
                    case "millisecond": return (long)d.Millisecond;
                    default: throw new TsqlError(155, $"'{a[0]}' is not a recognized datepart option.", ErrKind.Compile);
                }
            });
            F("tsql_datename", a =>
            {
                if (a[1] == null) return null;
                if (!Values.TryDate(a[1], out DateTime d)) throw new TsqlError(241, "Conversion failed when converting date and/or time from character string.", ErrKind.Batch);
                string part = Part((string)a[0]);
                return part == "month" ? d.ToString("MMMM", Inv) : part == "weekday" ? d.ToString("dddd", Inv)
                    : Convert.ToString(part == "year" ? d.Year : part == "day" ? d.Day : part == "hour" ? d.Hour : part == "minute" ? d.Minute : part == "second" ? d.Second : d.DayOfYear, Inv);
            });
            F("tsql_object_id", a => a[0] == null ? null : eng.ObjectId(Text(a[0])));
            F("tsql_object_name", a => a[0] == null ? null : eng.ObjectName(Convert.ToInt64(a[0], Inv)));
            F("tsql_db_name", a => a[0] == null ? null : eng.DbName(Convert.ToInt64(a[0], Inv)));
            F("tsql_db_id", a => a[0] == null ? null : (object)(long)eng.DbId(Text(a[0])));
        }

        static long Trunc(DateTime d, long unit) => d.Ticks - d.Ticks % unit;

        static string Text(object v) => v is string s ? s : Values.ToText(v, null, 0);

        static string Part(string p)
        {
            switch (p.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "quarter": case "qq": case "q": return "quarter";
                case "month": case "mm": case "m": return "month";
                case "dayofyear": case "dy": case "y": return "dayofyear";
                case "day": case "dd": case "d": return "day";
                case "week": case "wk": case "ww": return "week";
                case "weekday": case "dw": case "w": return "weekday";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                case "millisecond": case "ms": return "millisecond";
                default: return p;
            }
        }

        /// <summary>A LIKE/PATINDEX pattern (% _ [set] [^set]) as a case-insensitive regex; PATINDEX captures where the match starts.</summary>
        static Regex Pattern(string pattern, bool like)
        {
            string key = (like ? "L" : "P") + pattern;
            if (Patterns.TryGetValue(key, out Regex cached)) return cached;
            string core = pattern;
            bool anyStart = false, anyEnd = false;
            if (!like)
            {
                while (core.StartsWith("%")) { core = core.Substring(1); anyStart = true; }
                while (core.EndsWith("%") && !core.EndsWith("[%]")) { core = core.Substring(0, core.Length - 1); anyEnd = true; }
            }
            var sb = new StringBuilder();
            for (int i = 0; i < core.Length; i++)
            {
                char c = core[i];
                if (c == '%') sb.Append(".*");
                else if (c == '_') sb.Append('.');
                else if (c == '[')
                {
                    int close = core.IndexOf(']', i + 2);
                    if (close < 0) { sb.Append(@"\["); continue; }
                    string set = core.Substring(i + 1, close - i - 1);
                    bool neg = set.StartsWith("^");
                    if (neg) set = set.Substring(1);
                    sb.Append('[').Append(neg ? "^" : "").Append(Regex.Escape(set).Replace(@"\-", "-").Replace("]", @"\]")).Append(']');
                    i = close;
                }
                else sb.Append(Regex.Escape(c.ToString()));
            }
            string rx = like ? "^" + sb + "$" : (anyStart ? "" : "^") + "(" + sb + ")" + (anyEnd ? "" : "$");
            var r = new Regex(rx, RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
            if (Patterns.Count > 1000) Patterns.Clear();
            Patterns[key] = r;
            return r;
        }
    }
}
