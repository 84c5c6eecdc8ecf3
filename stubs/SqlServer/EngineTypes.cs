// SQL Server stand-in (not the real product): T-SQL data types, value conversion as SQL Server does it, and the errors the engine raises.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>How an error ends things: the statement only, the whole batch (catchable by TRY), or the batch before CATCH can see it.</summary>
    enum ErrKind { Statement, Batch, Compile }

    sealed class TsqlError : Exception
    {
        public readonly int Number;
        public byte Severity = 16, State = 1;
        public ErrKind Kind;
        public int Line;
        public bool Raised;   // by RAISERROR: XACT_ABORT does not end the batch for it

        public TsqlError(int number, string message, ErrKind kind = ErrKind.Statement) : base(message) { Number = number; Kind = kind; }

        public SqlError ToSqlError() => new SqlError { Number = Number, Severity = Severity, State = State, Message = Message, Line = Math.Max(1, Line) };

        public static TsqlError InvalidObject(string name) => new TsqlError(208, $"Invalid object name '{name}'.", ErrKind.Compile);
        public static TsqlError InvalidColumn(string name) => new TsqlError(207, $"Invalid column name '{name}'.", ErrKind.Compile);
        public static TsqlError Unsupported(string what) => new TsqlError(40517, $"Keyword or statement option '{what}' is not supported in this version of SQL Server.");
    }

    /// <summary>A T-SQL type as declared (name in lower case, length or precision and scale).</summary>
    sealed class TType
    {
        public string Name;
        public int Size = -1;   // characters, -1 for max
        public byte Prec, Scale;

        static readonly Dictionary<string, string> Canons = new Dictionary<string, string>
        {
            ["int"] = "int", ["bigint"] = "bigint", ["smallint"] = "smallint", ["tinyint"] = "tinyint", ["bit"] = "bit",
            ["decimal"] = "decimal", ["numeric"] = "decimal", ["money"] = "decimal", ["smallmoney"] = "decimal",
            ["float"] = "float", ["real"] = "float",
            ["datetime"] = "datetime", ["smalldatetime"] = "datetime", ["datetime2"] = "datetime", ["datetimeoffset"] = "datetime", ["date"] = "date",
            ["varchar"] = "varchar", ["char"] = "varchar", ["text"] = "varchar", ["time"] = "varchar",
            ["nvarchar"] = "nvarchar", ["nchar"] = "nvarchar", ["ntext"] = "nvarchar", ["sysname"] = "nvarchar", ["xml"] = "nvarchar",
            ["uniqueidentifier"] = "uniqueidentifier",
        };
        static readonly Dictionary<string, int> Ranks = new Dictionary<string, int>
        {
            ["datetimeoffset"] = 34, ["datetime2"] = 33, ["datetime"] = 32, ["smalldatetime"] = 31, ["date"] = 30, ["time"] = 29,
            ["float"] = 28, ["real"] = 27, ["decimal"] = 26, ["numeric"] = 26, ["money"] = 25, ["smallmoney"] = 24,
            ["bigint"] = 23, ["int"] = 22, ["smallint"] = 21, ["tinyint"] = 20, ["bit"] = 19, ["ntext"] = 18, ["text"] = 17,
            ["uniqueidentifier"] = 16, ["nvarchar"] = 15, ["nchar"] = 14, ["sysname"] = 15, ["xml"] = 15, ["varchar"] = 13, ["char"] = 12,
        };

        public static readonly TType Int = Of("int"), BigInt = Of("bigint"), SmallInt = Of("smallint"), Bit = Of("bit"), Float = Of("float"),
            DateTime = Of("datetime"), Date = Of("date"), Guid = Of("uniqueidentifier"), VarcharMax = Of("varchar", -1), NVarcharMax = Of("nvarchar", -1),
            SysName = Of("nvarchar", 128);

        public string Canon => Canons[Name];
        public bool IsString => Canon == "varchar" || Canon == "nvarchar";
        public bool IsInt => Canon == "int" || Canon == "bigint" || Canon == "smallint" || Canon == "tinyint";
        public bool IsNumeric => IsInt || Canon == "decimal" || Canon == "float" || Canon == "bit";
        public bool IsTemporal => Canon == "datetime" || Canon == "date";
        public int Rank => Ranks[Name];
        bool HasLength => Name == "varchar" || Name == "nvarchar" || Name == "char" || Name == "nchar";

        public static bool Known(string name) => Canons.ContainsKey(name.ToLowerInvariant());

        /// <summary>A type by name; size is the length for character types, precision for decimal ones.</summary>
        public static TType Of(string name, int size = -1, int scale = 0)
        {
            name = name.ToLowerInvariant();
            if (!Canons.ContainsKey(name)) return null;
            var t = new TType { Name = name };
            switch (name)
            {
                case "decimal": case "numeric": t.Prec = (byte)(size < 0 ? 18 : size); t.Scale = (byte)scale; break;
                case "money": t.Prec = 19; t.Scale = 4; break;
                case "smallmoney": t.Prec = 10; t.Scale = 4; break;
                case "int": t.Prec = 10; break;
                case "bigint": t.Prec = 19; break;
                case "smallint": t.Prec = 5; break;
                case "tinyint": t.Prec = 3; break;
                case "float": t.Prec = 53; break;
                case "real": t.Prec = 24; break;
                case "sysname": t.Size = 128; break;
                case "varchar": case "nvarchar": case "char": case "nchar": t.Size = size; break;
            }
            return t;
        }

        /// <summary>Parses "varchar(50)", "decimal(18,2)", "nvarchar(max)", "int"; null for an unknown type.</summary>
        public static TType Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            var m = Regex.Match(text.Trim(), @"^\[?([A-Za-z_0-9]+)\]?\s*(?:\(\s*(max|\d+)\s*(?:,\s*(\d+)\s*)?\))?$", RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            int size = !m.Groups[2].Success ? -2 : m.Groups[2].Value.Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(m.Groups[2].Value);
            var t = Of(m.Groups[1].Value, size == -2 ? -1 : size, m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0);
            if (t != null && size == -2 && t.HasLength) t.Size = 1;   // varchar without a length is varchar(1) in a declaration
            return t;
        }

        public override string ToString()
        {
            if (HasLength) return Name + "(" + (Size < 0 ? "max" : Size.ToString(CultureInfo.InvariantCulture)) + ")";
            if (Name == "decimal" || Name == "numeric") return $"{Name}({Prec},{Scale})";
            return Name;
        }

        /// <summary>The type of greater precedence of two (either may be null for an untyped NULL); strings get the longer length.</summary>
        public static TType Higher(TType a, TType b)
        {
            if (a == null || b == null) return a ?? b;
            TType h = b.Rank > a.Rank ? b : a;
            if (a.IsString && b.IsString && h.Size >= 0)
            {
                int size = a.Size < 0 || b.Size < 0 ? -1 : Math.Max(a.Size, b.Size);
                if (size != h.Size) h = Of(h.Name, size);
            }
            return h;
        }

        public Column ToColumn(string name)
        {
            var c = new Column { Name = name, Type = Canon };
            if (IsString) c.Size = Name == "text" || Name == "ntext" || Name == "xml" || Name == "time" ? -1 : Size;
            if (Canon == "decimal") { c.Precision = Prec; c.Scale = Scale; }
            return c;
        }

        /// <summary>SQLite storage affinity for a column of this type.</summary>
        public string Affinity => IsInt || Canon == "bit" ? "INTEGER" : Canon == "decimal" || Canon == "float" ? "REAL" : "TEXT COLLATE NOCASE";
    }

    /// <summary>Values as stored in SQLite (long, double, string, null) and their conversion to and from .NET and between T-SQL types.</summary>
    static class Values
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly DateTime Day0 = new DateTime(1900, 1, 1);
        static readonly string[] DateFormats =
        {
            "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss.ff", "yyyy-MM-dd HH:mm:ss.f", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
            "yyyy-MM-ddTHH:mm:ss.fff", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd hh:mm:ss tt", "yyyy-MM-dd h:mm:ss tt", "yyyy-MM-dd hh:mm tt",
            "yyyy/MMM/dd HH:mm", "yyyy/MMM/dd HH:mm:ss", "yyyy/MMM/dd", "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd HH:mm", "yyyy/MM/dd",
            "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm", "MMM d yyyy h:mmtt", "MMM d yyyy h:mm tt", "MMM d yyyy", "d MMM yyyy", "d MMM yyyy HH:mm:ss",
            "MM/dd/yyyy HH:mm:ss", "M/d/yyyy h:mm:ss tt", "M/d/yyyy H:mm:ss", "M/d/yyyy H:mm", "M/d/yyyy",
        };

        public static bool IsNull(object v) => v == null || v is DBNull;

        public static string DateText(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);

        public static bool TryDate(object v, out DateTime d)
        {
            d = default;
            if (v is long n) { d = Day0.AddDays(n); return true; }
            if (v is double x) { d = Day0.AddDays(x); return true; }
            string s = Regex.Replace(System.Convert.ToString(v, Inv).Trim(), @"\s+", " ");
            return DateTime.TryParseExact(s, DateFormats, Inv, DateTimeStyles.None, out d)
                || DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d);
        }

        /// <summary>A .NET value (parameter or row value) in storage form.</summary>
        public static object FromClr(object v)
        {
            switch (v)
            {
                case null: case DBNull _: return null;
                case bool b: return b ? 1L : 0L;
                case byte _: case sbyte _: case short _: case ushort _: case int _: case uint _: case long _: return System.Convert.ToInt64(v, Inv);
                case decimal m: return (double)m;
                case float f: return (double)f;
                case double d: return d;
                case DateTime dt: return DateText(dt);
                case DateTimeOffset dto: return DateText(dto.DateTime);
                case Guid g: return g.ToString().ToUpperInvariant();
                case TimeSpan ts: return ts.ToString();
                case byte[] bytes: return bytes;
                default: return System.Convert.ToString(v, Inv);
            }
        }

        /// <summary>The T-SQL type of a parameter value that came without one.</summary>
        public static TType TypeOfClr(object v)
        {
            switch (v)
            {
                case bool _: return TType.Bit;
                case byte _: case short _: case int _: return TType.Int;
                case long _: return TType.BigInt;
                case decimal _: return TType.Of("decimal", 38, 10);
                case float _: case double _: return TType.Float;
                case DateTime _: return TType.DateTime;
                case Guid _: return TType.Guid;
                default: return TType.NVarcharMax;
            }
        }

        /// <summary>A stored value as the .NET value of a result column of type t.</summary>
        public static object ToClr(object v, TType t)
        {
            if (IsNull(v)) return null;
            switch (t?.Canon)
            {
                case "int": return (int)ToLong(v);
                case "bigint": return ToLong(v);
                case "smallint": return (short)ToLong(v);
                case "tinyint": return (byte)ToLong(v);
                case "bit": return v is string bs ? bs == "1" || bs.Equals("true", StringComparison.OrdinalIgnoreCase) : System.Convert.ToDouble(v, Inv) != 0;
                case "decimal": return Math.Round(v is string ds ? decimal.Parse(ds, NumberStyles.Float, Inv) : System.Convert.ToDecimal(v, Inv), t.Scale, MidpointRounding.AwayFromZero);
                case "float": return System.Convert.ToDouble(v, Inv);
                case "datetime": return TryDate(v, out DateTime d) ? d : (object)null;
                case "date": return TryDate(v, out DateTime dd) ? dd.Date : (object)null;
                case "uniqueidentifier": return System.Guid.TryParse(System.Convert.ToString(v, Inv), out Guid g) ? g : (object)null;
                case null: return v is byte[] ? v : v is long l ? (object)l : v is double x ? (object)x : System.Convert.ToString(v, Inv);
                default: return v is double dv ? dv.ToString("R", Inv) : System.Convert.ToString(v, Inv);
            }
        }

        static long ToLong(object v) => v is long l ? l : v is double d ? (long)Math.Truncate(d) : long.Parse(System.Convert.ToString(v, Inv).Trim(), Inv);

        /// <summary>The result type a stored value suggests when nothing else is known.</summary>
        public static TType TypeOfStored(object v) => v is long ? TType.Int : v is double ? TType.Float : TType.VarcharMax;

        static TsqlError ConvFailed(object v, TType from, string to) =>
            new TsqlError(245, $"Conversion failed when converting the {(from?.Canon == "nvarchar" ? "nvarchar" : "varchar")} value '{v}' to data type {to}.", ErrKind.Batch);

        /// <summary>
        /// Converts a stored value to type 'to' as SQL Server does. 'from' is the source's T-SQL type when known; 'style' is CONVERT's style;
        /// 'assign' means storing into a column, where a too long string is an error rather than cut.
        /// </summary>
        public static object Convert(object v, TType to, TType from, int style, bool assign)
        {
            if (IsNull(v) || to == null) return IsNull(v) ? null : v;
            bool fromText = v is string;
            switch (to.Canon)
            {
                case "int": case "bigint": case "smallint": case "tinyint":
                {
                    long n;
                    if (v is long l) n = l;
                    else if (v is double d) n = (long)Math.Truncate(d);
                    else
                    {
                        string s = System.Convert.ToString(v, Inv).Trim();
                        if (s.Length == 0) n = 0;
                        else if (!Regex.IsMatch(s, @"^[+-]?\d+$") || !long.TryParse(s, NumberStyles.AllowLeadingSign, Inv, out n)) throw ConvFailed(v, from, to.Name);
                    }
                    long min = to.Canon == "int" ? int.MinValue : to.Canon == "smallint" ? short.MinValue : to.Canon == "tinyint" ? 0 : long.MinValue;
                    long max = to.Canon == "int" ? int.MaxValue : to.Canon == "smallint" ? short.MaxValue : to.Canon == "tinyint" ? 255 : long.MaxValue;
                    if (n < min || n > max) throw new TsqlError(8115, $"Arithmetic overflow error converting expression to data type {to.Name}.", ErrKind.Batch);
                    return n;
                }
                case "bit":
                {
                    if (v is long l) return l != 0 ? 1L : 0L;
                    if (v is double d) return d != 0 ? 1L : 0L;
                    string s = System.Convert.ToString(v, Inv).Trim();
                    if (s.Equals("true", StringComparison.OrdinalIgnoreCase)) return 1L;
                    if (s.Equals("false", StringComparison.OrdinalIgnoreCase) || s.Length == 0) return 0L;
                    if (double.TryParse(s, NumberStyles.Float, Inv, out double bd)) return bd != 0 ? 1L : 0L;
                    throw ConvFailed(v, from, "bit");
                }
                case "decimal": case "float":
                {
                    double d;
                    if (v is long l) d = l;
                    else if (v is double x) d = x;
                    else
                    {
                        string s = System.Convert.ToString(v, Inv).Trim();
                        if (s.Length == 0 && to.Canon == "float") d = 0;
                        else if (!double.TryParse(s, NumberStyles.Float, Inv, out d))
                            throw new TsqlError(8114, $"Error converting data type {(from?.Canon == "nvarchar" ? "nvarchar" : "varchar")} to {(to.Canon == "float" ? "float" : "numeric")}.", ErrKind.Batch);
                    }
                    if (to.Canon == "decimal") d = Math.Round(d, to.Scale, MidpointRounding.AwayFromZero);
                    return d;
                }
                case "datetime": case "date":
                {
                    if (!TryDate(v, out DateTime dt))
                        throw new TsqlError(241, "Conversion failed when converting date and/or time from character string.", ErrKind.Batch);
                    if (dt.Year < 1753 && to.Name == "datetime")
                        throw new TsqlError(242, $"The conversion of a {(from?.Canon == "nvarchar" ? "nvarchar" : "varchar")} data type to a datetime data type resulted in an out-of-range value.", ErrKind.Batch);
                    return to.Canon == "date" ? dt.ToString("yyyy-MM-dd", Inv) : DateText(dt);
                }
                case "uniqueidentifier":
                {
                    if (!System.Guid.TryParse(System.Convert.ToString(v, Inv).Trim(), out Guid g))
                        throw new TsqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.", ErrKind.Batch);
                    return g.ToString().ToUpperInvariant();
                }
                default:
                {
                    string s = ToText(v, from, style);
                    if (to.Size >= 0 && s.Length > to.Size && !(to.Name == "text" || to.Name == "ntext"))
                    {
                        if (assign) throw new TsqlError(8152, "String or binary data would be truncated.");
                        s = s.Substring(0, to.Size);
                    }
                    return s;
                }
            }
        }

        /// <summary>A value as text, formatted by its source type and CONVERT style the way SQL Server does.</summary>
        public static string ToText(object v, TType from, int style)
        {
            if (v is string s0 && from?.IsTemporal != true) return s0;
            if (from?.IsTemporal == true && TryDate(v, out DateTime d))
            {
                if (from.Canon == "date" && style == 0) return d.ToString("yyyy-MM-dd", Inv);
                switch (style)
                {
                    case 20: case 120: return d.ToString("yyyy-MM-dd HH:mm:ss", Inv);
                    case 21: case 25: case 121: return d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
                    case 23: return d.ToString("yyyy-MM-dd", Inv);
                    case 101: return d.ToString("MM/dd/yyyy", Inv);
                    case 103: return d.ToString("dd/MM/yyyy", Inv);
                    case 104: return d.ToString("dd.MM.yyyy", Inv);
                    case 105: return d.ToString("dd-MM-yyyy", Inv);
                    case 106: return d.ToString("dd MMM yyyy", Inv);
                    case 108: return d.ToString("HH:mm:ss", Inv);
                    case 110: return d.ToString("MM-dd-yyyy", Inv);
                    case 111: return d.ToString("yyyy/MM/dd", Inv);
                    case 112: return d.ToString("yyyyMMdd", Inv);
                    case 126: case 127: return d.ToString("yyyy-MM-ddTHH:mm:ss.fff", Inv);
                    default:   // 0 / 100: mon dd yyyy hh:miAM
                        int h = d.Hour % 12 == 0 ? 12 : d.Hour % 12;
                        return d.ToString("MMM", Inv) + " " + d.Day.ToString(Inv).PadLeft(2) + " " + d.Year.ToString(Inv) + " "
                            + h.ToString(Inv).PadLeft(2) + ":" + d.ToString("mm", Inv) + (d.Hour < 12 ? "AM" : "PM");
                }
            }
            if (v is double x)
            {
                if (from != null && from.Canon == "decimal") return x.ToString("F" + from.Scale, Inv);
                return x.ToString(Math.Abs(x) >= 1e6 ? "0.#####e+000" : "0.#####", Inv);
            }
            if (v is byte[] bytes) return System.Text.Encoding.UTF8.GetString(bytes);
            return System.Convert.ToString(v, Inv);
        }

        /// <summary>A stored value as a SQL literal (for SQLite DEFAULT clauses).</summary>
        public static string Literal(object v) =>
            IsNull(v) ? "NULL" : v is long l ? l.ToString(Inv) : v is double d ? d.ToString("R", Inv) : "'" + System.Convert.ToString(v, Inv).Replace("'", "''") + "'";
    }
}
