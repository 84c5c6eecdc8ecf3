// SQL Server stand-in: the types that the TDS front end (TdsServer.cs) and the T-SQL engine (Engine*.cs) share.
using System.Collections.Generic;
using System.Data;

namespace SqlServerStandIn
{
    /// <summary>A result column, typed as SQL Server would type it.</summary>
    public sealed class Column
    {
        public string Name;
        public string Type;      // int, bigint, smallint, tinyint, bit, decimal, float, varchar, nvarchar, datetime, date, uniqueidentifier
        public int Size = -1;    // (n)varchar length in characters, -1 for max
        public byte Precision = 18, Scale = 0;
    }

    /// <summary>One result set: values are null, int, long, short, byte, bool, decimal, double, string, DateTime or Guid.</summary>
    public sealed class ResultSet
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>Rows affected by one statement (not yielded while SET NOCOUNT ON).</summary>
    public sealed class RowCount
    {
        public long Count;
    }

    /// <summary>An error raised by a statement, as SQL Server reports it.</summary>
    public sealed class SqlError
    {
        public int Number;
        public byte Severity = 16;
        public byte State = 1;
        public string Message;
        public int Line = 1;
    }

    /// <summary>An RPC or sp_executesql parameter; Table is set for a table-valued one.</summary>
    public sealed class Parameter
    {
        public string Name;      // with its @
        public string Type;      // declared T-SQL type
        public object Value;     // as in ResultSet rows
        public DataTable Table;
    }

    /// <summary>One client connection.</summary>
    public sealed class Session
    {
        public string Database = "Jot_Synch";
    }

    public interface IEngine
    {
        /// <summary>Runs a batch; yields ResultSet, RowCount and SqlError items in order.</summary>
        IEnumerable<object> Execute(Session session, string sql, IList<Parameter> parameters);
        /// <summary>Runs a named procedure called by RPC (an unknown one yields SQL Server's error 2812).</summary>
        IEnumerable<object> ExecuteProcedure(Session session, string name, IList<Parameter> parameters);
    }
}
