using System;
using System.Data;
using System.Linq;
using SybeNix;
using Xunit;

namespace JotSynchronizer.Tests
{
    /// <summary>
    /// The rules the jobs rest on: a company's settings, packet names, and which packets are sent again.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void SettingsAreTheCompanysActiveRowsInTypedMembers()
        {
            JotDatabase.Reset(1);
            JotDatabase.Execute("UPDATE Jot_Synch.dbo.TBL_DTL_SYNC_CONFIGURATION SET ACTIVE_STATUS = 0 WHERE VARIABLE = 'SycnLogPath'");
            SynchConfigSettings settings = new SynchConfigSettings(1);
            Assert.Equal(JotDatabase.Sync("Import"), settings.SycnImportPath);
            Assert.Null(settings.SycnLogPath);
            Assert.Equal(15, settings.SycnImportInterval);
            Assert.Equal(2048L, settings.SycnExportMailSize);
            Assert.False(settings.SycnService);
            Assert.Equal("office@jot.example", SynchConfigSettings.OfficeEmail);
            Assert.Equal(1, SynchConfigSettings.IsOffce);
            Assert.Null(new SynchConfigSettings(2).SycnImportPath);
        }

        [Fact]
        public void PacketNamesFollowTheDirectionAndTheVesselsSequence()
        {
            JotDatabase.Reset(0);
            JotDatabase.Execute("UPDATE TBL_LIB_INF_VESSEL SET PACKET_ID = 4");
            new SynchConfigSettings(1);
            int packetId = 0;
            Assert.Equal("VSL1-JOT-V" + DateTime.Now.Year + "5", DataHelper.Get_PacketNamebasedonVesselAndCompany(ref packetId, "VSL1", 1, "JOT"));
            Assert.Equal(5, packetId);
            packetId = 7;
            SynchConfigSettings.IsOffce = 1;
            Assert.Equal("JOT-VSL1-O" + DateTime.Now.Year + "7", DataHelper.Get_PacketNamebasedonVesselAndCompany(ref packetId, "VSL1", 1, "JOT"));
        }

        private static string[] Names(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(r => r[column].ToString()).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void UnacknowledgedPacketsOfTheLastDaysAndGapsInTheirSequenceAreSentAgain()
        {
            JotDatabase.Reset(0);
            JotDatabase.PacketStatus("VSL1-JOT-V20261.RAR", 3, 0);
            JotDatabase.PacketStatus("VSL1-JOT-V20264.RAR", 4, 1);
            JotDatabase.PacketStatus("VSL1-JOT-V20265.RAR", 1, 0);
            JotDatabase.PacketStatus("VSL1-JOT-V20266.RAR", 12, 0);
            JotDatabase.PacketStatus("JOT-VSL1-O20261.RAR", 3, 0);
            JotDatabase.PacketStatus("JOT-VSL1-O20263.RAR", 5, 0);
            Assert.Equal(new[] { "VSL1-JOT-V20261.RAR" }, Names(DataHelper.CheckLast7DaysRecordStatus("1", "VSL1"), "Packet_Name"));
            Assert.Equal(new[] { "VSL1-JOT-V20262.RAR", "VSL1-JOT-V20263.RAR" }, Names(DataHelper.CheckLast7DaysMissingNum("1", "VSL1", "JOT", 0), "Missing_num"));
            Assert.Equal(new[] { "JOT-VSL1-O20262.RAR" }, Names(DataHelper.CheckLast7DaysMissingNum("1", "VSL1", "JOT", 1), "Missing_num"));
        }
    }
}
