using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Reflection;
using SybeNix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JotSynchronizer.Tests
{
    /// <summary>
    /// The sample installation (002_SybeNix/src/Database/JotSample.sql) in the SQL Server stand-in that .ci/run starts,
    /// with its folders and AmosConnect mailbox under a temp folder and this machine as the email computer.
    /// </summary>
    static class JotDatabase
    {
        public const string JotShip = "Data Source=127.0.0.1,1433;Initial Catalog=JOTSHIP;User ID=sa;Password=Jot@Sync1";
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "JotSynchronizer.Tests");
        public static readonly string Mailbox = Path.Combine(Root, "Mailbox");

        public static string Sync(string folder)
        {
            return Path.Combine(Root, "Sync", folder);
        }

        public static void Reset(int isOffice)
        {
            ConfigurationManager.AppSettings.Get("IsOffice");
            // Mono keeps the loaded configuration in ConfigurationManager's client config system
            object configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Configuration config = (Configuration)configSystem.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(configSystem);
            config.AppSettings.Settings["IsOffice"].Value = isOffice.ToString();
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            foreach (string folder in new[] { "Import", "Export", "SentOut", "Log" })
                Directory.CreateDirectory(Sync(folder));
            Directory.CreateDirectory(Mailbox);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            Environment.SetEnvironmentVariable("AMOSCONNECT_MAILBOX", Mailbox);
            foreach (string database in new[] { "JOTSHIP", "Jot_Synch" })
                foreach (DataRow table in Query("SELECT TABLE_NAME FROM " + database + ".INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'").Rows)
                    Execute("DELETE FROM " + database + ".dbo." + table[0]);
            string sample = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JotSample.sql"));
            Execute(sample.Replace("/tmp/JotApps", Root).Replace("EMAILPC", Environment.MachineName));
            SynchConfigSettings.JOTConnection = JotShip;
        }

        public static void Execute(string sql)
        {
            SqlHelper.ExecuteNonQuery(JotShip, CommandType.Text, sql);
        }

        public static DataTable Query(string sql)
        {
            return SqlHelper.ExecuteDataset(JotShip, CommandType.Text, sql).Tables[0];
        }

        /// <summary>A packet-status row of vessel 1, sent the given days ago, executed or not.</summary>
        public static void PacketStatus(string packetName, int daysAgo, int executed)
        {
            Execute("INSERT INTO JOT_SYNC_PACKET_STATUS (PACKET_NAME, SEND_STATUS, EXECUTE_STATUS, VESSEL_CODE, SEND_DATE, EXECUTE_DATE) VALUES ('" + packetName + "', 1, " + executed + ", '1', DATEADD(day, -" + daysAgo + ", GETDATE()), " + (executed == 1 ? "GETDATE()" : "NULL") + ")");
        }

        /// <summary>A pending TBL_DTL_DATA_SYNCH row for vessel 1.</summary>
        public static void PendingRow(int id, string tableName, string pkNames, string pkValues, string details)
        {
            Execute("INSERT INTO TBL_DTL_DATA_SYNCH (ID, TABLE_NAME, PK_FieldNames, PK_FieldValues, Data_Details, VESSEL_ID, CREATED_BY, DATE_CREATED, ACTIVE_STATUS) VALUES (" + id + ", '" + tableName + "', '" + pkNames + "', '" + pkValues + "', '" + details + "', 1, 1, GETDATE(), 1)");
        }
    }
}
