using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SybeNix;
using Xunit;

namespace JotSynchronizer.Tests
{
    /// <summary>
    /// The jobs of the window, through the program's own code (the SQL Server and AmosConnect stand-ins serve them).
    /// </summary>
    public class JobTests
    {
        private static object Field(object form, string name)
        {
            return form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static string Text(object form, string label)
        {
            return ((Control)Field(form, label)).Text;
        }

        private static void Call(object form, string method, params object[] args)
        {
            form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        /// <summary>Answers each message box the job shows, and returns their texts (Mono's message box keeps it in msgbox_text).</summary>
        private static List<string> Answering(DialogResult answer, Action job)
        {
            List<string> shown = new List<string>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        shown.Add((string)Field(box, "msgbox_text"));
                        box.DialogResult = answer;
                    }
                };
                timer.Start();
                job();
            }
            return shown;
        }

        /// <summary>Clicks a button of the window on board, answering Yes to the message boxes of its job.</summary>
        private static List<string> ClickOnBoard(string handler)
        {
            JotDatabase.Reset(0);
            using (JotSynchronizer form = new JotSynchronizer())
            {
                form.Show();
                return Answering(DialogResult.Yes, () => Call(form, handler, null, EventArgs.Empty));
            }
        }

        /// <summary>Lets the window's import or export timer reach zero, and returns the countdown it sets again.</summary>
        private static int TimerRunsOut(JotSynchronizer form, string counter, string tick)
        {
            form.GetType().GetField(counter, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, 1);
            Call(form, tick, null, EventArgs.Empty);
            return (int)Field(form, counter);
        }

        private static string InboxMessage(string name, string attachment)
        {
            string message = Path.Combine(JotDatabase.Mailbox, "inbox", name);
            Directory.CreateDirectory(Path.Combine(message, "attachments"));
            File.WriteAllText(Path.Combine(message, "subject"), "JOT Update from  JOT");
            File.WriteAllText(Path.Combine(message, "from"), "Office <office@jot.example>");
            File.WriteAllText(Path.Combine(message, "date"), "2026/12/01 10:00");
            File.WriteAllText(Path.Combine(message, "body"), "Please find the latest Jot ERP update attached herewith.");
            if (attachment != null)
                File.WriteAllText(Path.Combine(message, "attachments", attachment), "packet");
            return message;
        }

        [Fact]
        public void StartOnBoardShowsVesselCountsDatesAndPendingPackets()
        {
            JotDatabase.Reset(0);
            JotDatabase.Execute("UPDATE TBL_LIB_INF_VESSEL SET Sync_IsManualExport = 1");
            JotDatabase.PendingRow(1, "TBL_LIB_INF_COMPANY", "ID", "1", "ID##1");
            JotDatabase.PacketStatus("VSL1-JOT-V20261.RAR", 3, 0);
            using (JotSynchronizer form = new JotSynchronizer())
            {
                form.Show();
                Assert.Equal("Vessel: MV Example", Text(form, "lblApplicationVersion"));
                Assert.Equal("1", Text(form, "lblSyncCoun"));
                Assert.Equal("0", Text(form, "lblSyncArchiveCoun"));
                Assert.Equal("DB Optimized On: 2026-01-01 00:00:00", Text(form, "lblDBOPTIMIZEDON"));
                Assert.Equal("Manual", Text(form, "lblExportTimer"));
                DataTable pending = (DataTable)((DataGridView)Field(form, "gvPendingPackets")).DataSource;
                Assert.Equal("VSL1-JOT-V20261.RAR", pending.Rows.Cast<DataRow>().Single()["PACKET_NAME"]);
            }
            Assert.Equal(1, JotDatabase.Query("SELECT * FROM TBL_INF_VERSION_SHIPBOARD WHERE Vessel_ID = 1").Rows.Count);
        }

        [Fact]
        public void StartInOfficeShowsOfficeAndPendingPackets()
        {
            JotDatabase.Reset(1);
            JotDatabase.PacketStatus("JOT-VSL1-O20261.RAR", 3, 0);
            using (JotSynchronizer form = new JotSynchronizer())
            {
                form.Show();
                Assert.Equal("Office", Text(form, "lblApplicationVersion"));
                Assert.Equal("Jot Synchronizer - Ver 1.0.0", Text(form, "lblApplicationName"));
                Assert.Equal("DB Optimized On: 2026-01-01 00:00:00", Text(form, "lblDBOPTIMIZEDON"));
                DataTable pending = (DataTable)((DataGridView)Field(form, "gvPendingPackets")).DataSource;
                Assert.Equal("JOT-VSL1-O20261.RAR", pending.Rows.Cast<DataRow>().Single()["PACKET_NAME"]);
            }
        }

        [Fact]
        public void ImportTakesPacketsFromAmosConnectAndRemovesThoseImportedBefore()
        {
            JotDatabase.Reset(0);
            string message = InboxMessage("0001", "JOT-VSL1-O20262.RAR");
            string withoutPacket = InboxMessage("0002", null);
            File.WriteAllText(Path.Combine(JotDatabase.Sync("Import"), "JOT-VSL1-O20261.RAR"), "packet");
            JotDatabase.PacketStatus("JOT-VSL1-O20261.RAR", 3, 1);
            using (JotSynchronizer form = new JotSynchronizer())
            {
                form.Show();
                Call(form, "ImportPacket");
            }
            Assert.False(Directory.Exists(message));
            Assert.False(Directory.Exists(withoutPacket));
            Assert.True(File.Exists(Path.Combine(JotDatabase.Sync("Import"), "JOT-VSL1-O20262.RAR")));
            Assert.False(File.Exists(Path.Combine(JotDatabase.Sync("Import"), "JOT-VSL1-O20261.RAR")));
            Assert.Single(JotDatabase.Query("SELECT * FROM TBL_DTL_DATA_SYNCH WHERE TABLE_NAME = 'SQL_UPDATE' AND Data_Details LIKE '%EXECUTE_STATUS=1%JOT-VSL1-O20261.RAR%'").Rows);
        }

        [Fact]
        public void ImportThatFailsIsLoggedAndCountedDownAgain()
        {
            JotDatabase.Reset(0);
            Directory.Delete(JotDatabase.Sync("Import"));
            using (JotSynchronizer form = new JotSynchronizer())
            {
                form.Show();
                Assert.Equal(15 * 60, TimerRunsOut(form, "ImportCounter", "timerImport_Tick"));
            }
            Assert.Contains(File.ReadAllLines(Path.Combine(JotDatabase.Sync("Log"), DateTime.Today.ToString("yyyyMMdd") + ".txt")), line => line.Contains("Method:ImportPacket - Import failed"));
        }

        [Fact]
        public void ExportThatFailsInTheOfficeIsCountedDownAgain()
        {
            JotDatabase.Reset(1);
            JotDatabase.Execute("UPDATE Jot_Synch.dbo.TBL_DTL_SYNC_CONFIGURATION SET ACTIVE_STATUS = 0 WHERE VARIABLE = 'OfficeAppPath'");
            using (JotSynchronizer form = new JotSynchronizer())
            {
                form.Show();
                Assert.Equal(15 * 60, TimerRunsOut(form, "ExportCounter", "timerExport_Tick"));
                Assert.Contains("Sending Failed", Text(form, "txtImport"));
            }
        }

        [Fact]
        public void ExportWritesPendingRowsIntoAPacketAndResendsUnacknowledgedOnesByAmosConnect()
        {
            JotDatabase.Reset(0);
            JotDatabase.Execute("UPDATE TBL_LIB_INF_VESSEL SET PACKET_ID = 1");
            File.WriteAllText(Path.Combine(JotDatabase.Sync("Export"), "VSL1-JOT-V20261.RAR"), "packet");
            JotDatabase.PacketStatus("VSL1-JOT-V20261.RAR", 3, 0);
            JotDatabase.PendingRow(1, "TBL_LIB_INF_COMPANY", "ID", "1", "ID##1~^SHORT_NAME##JOT");
            string packet = Path.Combine(JotDatabase.Sync("Export"), "VSL1-JOT-V" + DateTime.Now.Year + "2");
            // The rar step (a .bat) can't run here, and its clean-up deletes the packet: a FIFO in place of
            // the .bat holds that step, once the packet is written and compressed, until the packet is read.
            Process.Start("mkfifo", "\"" + packet + ".bat\"").WaitForExit();
            MailApi mailApi = new MailApi();
            mailApi.Logon(IntPtr.Zero);
            Task<string> export = Task.Run(() => SynchExport.ExportPacket(1, mailApi, 0));
            for (int wait = 0; wait < 100 && (!File.Exists(packet + ".txt") || File.Exists(packet + ".txt.mcmp") || File.ReadAllBytes(packet + ".txt")[0] != 0x1F); wait++)
                Thread.Sleep(100);
            File.Copy(packet + ".txt", packet + ".read");
            using (FileStream bat = File.OpenRead(packet + ".bat"))
                bat.CopyTo(Stream.Null);
            Assert.Contains("VSL1-JOT-V20261.RAR", export.Result);
            Utility.Decompress(packet + ".read");
            Assert.Equal("$$packet~~metadata$$TBL_LIB_INF_COMPANY~~~ID~~~1~~~ID##1~^SHORT_NAME##JOT~^#~", File.ReadAllText(packet + ".read").Trim());
            string sent = Directory.GetDirectories(Path.Combine(JotDatabase.Mailbox, "outbox")).Single();
            Assert.Contains("office@jot.example", File.ReadAllText(Path.Combine(sent, "to")));
            Assert.Equal("packet", File.ReadAllText(Path.Combine(sent, "attachments", "VSL1-JOT-V20261.RAR")));
        }

        [Fact]
        public void ScriptBackupWritesEachTablesCreateTable()
        {
            ClickOnBoard("btnScriptBackup_Click");
            string script = File.ReadAllText(Path.Combine(JotDatabase.Sync("Log"), "SQLScript_VSL1_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"));
            Assert.Contains("CREATE TABLE [dbo].[TBL_LIB_INF_VESSEL](", script);
            Assert.Contains("[VESSEL_NAME] [varchar](", script);
            Assert.Contains("CREATE TABLE [dbo].[TBL_DTL_DATA_SYNCH](", script);
            Assert.Contains("PRIMARY KEY CLUSTERED", script);
        }

        [Fact]
        public void FullBackupTakesTheVesselsBackupsOnTheConfiguredServer()
        {
            List<string> shown = ClickOnBoard("btnDBfullBackup_Click");
            Assert.StartsWith("Jot Ship database backup has failed.", shown.Last());
            string[] log = File.ReadAllLines(Path.Combine(JotDatabase.Sync("Log"), DateTime.Today.ToString("yyyyMMdd") + ".txt"));
            int vessel = Array.FindIndex(log, line => line.EndsWith(" : VSL1"));
            Assert.EndsWith(" : 127.0.0.1,1433", log[vessel + 1]);
            // sqlcmd.exe can't run here: each backup logs its command line with the failure
            Assert.Contains(log, line => line.Contains("-S \"127.0.0.1,1433\" -Q \"BACKUP DATABASE JOTSHIP TO DISK") && line.Contains("Cannot find"));
            Assert.Contains(log, line => line.Contains("-S \"127.0.0.1,1433\" -Q \"BACKUP DATABASE Jot_Synch TO DISK") && line.Contains("Cannot find"));
            // the password is not on the command line
            Assert.DoesNotContain(log, line => line.Contains(" -P "));
        }
    }
}
