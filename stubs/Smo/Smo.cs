// Stand-in for SQL Server Management Objects (SMO): the served SMO packages take a Microsoft.Data.SqlClient
// connection and need Windows' native SNI, so this scripts each user table (CREATE TABLE with its columns and
// primary key) from what it reads through the System.Data.SqlClient connection it is given.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Sdk.Sfc;

namespace Microsoft.SqlServer.Management.Common
{
    public class ServerConnection
    {
        public ServerConnection(SqlConnection sqlConnection) { SqlConnectionObject = sqlConnection; }

        public SqlConnection SqlConnectionObject { get; }

        internal DataTable Query(string sql, string table = null)
        {
            using (SqlCommand cmd = new SqlCommand(sql, SqlConnectionObject))
            {
                cmd.Parameters.AddWithValue("@t", (object)table ?? "");
                DataTable dt = new DataTable();
                if (SqlConnectionObject.State != ConnectionState.Open) SqlConnectionObject.Open();
                new SqlDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }
    }
}

namespace Microsoft.SqlServer.Management.Sdk.Sfc
{
    public class Urn
    {
        public Urn(string value) { Value = value; }

        public string Value { get; }

        public override string ToString() { return Value; }
    }
}

namespace Microsoft.SqlServer.Management.Smo
{
    public class Server
    {
        public Server(ServerConnection serverConnection) { ConnectionContext = serverConnection; Databases = new DatabaseCollection(this); }

        public ServerConnection ConnectionContext { get; }

        public DatabaseCollection Databases { get; }
    }

    public class DatabaseCollection
    {
        private readonly Server server;

        internal DatabaseCollection(Server server) { this.server = server; }

        public Database this[string name] => new Database(server, name);
    }

    public class Database
    {
        private TableCollection tables;

        internal Database(Server server, string name) { Parent = server; Name = name; }

        public Server Parent { get; }

        public string Name { get; }

        public TableCollection Tables
        {
            get
            {
                if (tables == null)
                {
                    tables = new TableCollection();
                    DataTable dt = Parent.ConnectionContext.Query("SELECT TABLE_NAME FROM [" + Name + "].INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE' ORDER BY TABLE_NAME");
                    foreach (DataRow row in dt.Rows)
                        tables.Add(new Table(this, row[0].ToString()));
                }
                return tables;
            }
        }
    }

    public class TableCollection : IEnumerable
    {
        private readonly List<Table> items = new List<Table>();

        public int Count => items.Count;

        internal void Add(Table table) { items.Add(table); }

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class Table
    {
        internal Table(Database database, string name) { Parent = database; Name = name; }

        public Database Parent { get; }

        public string Name { get; }

        public bool IsSystemObject => false;

        public Urn Urn => new Urn("Server/Database[@Name='" + Parent.Name + "']/Table[@Name='" + Name + "' and @Schema='dbo']");
    }

    public class ScriptingOptions
    {
        public bool ScriptDrops { get; set; }
        public bool WithDependencies { get; set; }
        public bool PrimaryObject { get; set; } = true;
        public bool DriAllKeys { get; set; }
    }

    public class Scripter
    {
        public Scripter(Server server) { Server = server; }

        public Server Server { get; }

        public ScriptingOptions Options { get; } = new ScriptingOptions();

        public StringCollection Script(Urn[] urns)
        {
            StringCollection scripts = new StringCollection();
            foreach (Urn urn in urns)
            {
                MatchCollection names = Regex.Matches(urn.Value, @"@Name='([^']*)'");
                string database = names[0].Groups[1].Value, table = names[1].Groups[1].Value;
                if (Options.ScriptDrops)
                {
                    scripts.Add("DROP TABLE [dbo].[" + table + "]");
                    continue;
                }
                DataTable columns = Server.ConnectionContext.Query("SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, IS_NULLABLE FROM [" + database + "].INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @t ORDER BY ORDINAL_POSITION", table);
                StringBuilder sb = new StringBuilder("CREATE TABLE [dbo].[" + table + "](");
                for (int i = 0; i < columns.Rows.Count; i++)
                {
                    DataRow col = columns.Rows[i];
                    string length = col["CHARACTER_MAXIMUM_LENGTH"] == System.DBNull.Value ? "" : "(" + (col["CHARACTER_MAXIMUM_LENGTH"].ToString() == "-1" ? "max" : col["CHARACTER_MAXIMUM_LENGTH"].ToString()) + ")";
                    sb.Append((i > 0 ? "," : "") + "\r\n\t[" + col["COLUMN_NAME"] + "] [" + col["DATA_TYPE"] + "]" + length + (col["IS_NULLABLE"].ToString() == "YES" ? " NULL" : " NOT NULL"));
                }
                if (Options.DriAllKeys)
                {
                    DataTable keys = Server.ConnectionContext.Query("SELECT ku.COLUMN_NAME FROM [" + database + "].INFORMATION_SCHEMA.TABLE_CONSTRAINTS tc JOIN [" + database + "].INFORMATION_SCHEMA.KEY_COLUMN_USAGE ku ON ku.CONSTRAINT_NAME = tc.CONSTRAINT_NAME WHERE tc.CONSTRAINT_TYPE = 'PRIMARY KEY' AND tc.TABLE_NAME = @t ORDER BY ku.ORDINAL_POSITION", table);
                    List<string> keyColumns = new List<string>();
                    foreach (DataRow key in keys.Rows)
                        keyColumns.Add("[" + key[0] + "] ASC");
                    if (keyColumns.Count > 0)
                        sb.Append(",\r\nPRIMARY KEY CLUSTERED \r\n(\r\n\t" + string.Join(",\r\n\t", keyColumns) + "\r\n)");
                }
                scripts.Add(sb.Append("\r\n)").ToString());
            }
            return scripts;
        }
    }
}
