using System;
using System.IO;
using SybeNix;
using Xunit;

namespace JotSynchronizer.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void ConversionsTreatEmptyValuesAsNullOrZero()
        {
            Assert.Null(Utility.ConvertStringToNull(DBNull.Value));
            Assert.Null(Utility.ConvertStringToNull("  "));
            Assert.Equal("1", Utility.ConvertStringToNull(" 1 "));
            Assert.Equal(12, Utility.ConvertToInteger("12"));
            Assert.Equal(0, Utility.ConvertToInteger("abc"));
            Assert.Equal(0, Utility.ConvertToInteger(null));
            Assert.Equal(new DateTime(2015, 3, 10), Utility.ConvertDateToNull("2015/03/10"));
            Assert.Null(Utility.ConvertDateToNull("not a date"));
        }

        [Fact]
        public void CountdownShowsMinutesAndSecondsLeft()
        {
            Assert.Equal("04:59", Utility.ConvertMillisecondsToMinutes(299));
            Assert.Equal("90:00", Utility.ConvertMillisecondsToMinutes(5400));
        }

        [Fact]
        public void CompressedPacketDecompressesOnceAndPlainFileIsLeftAlone()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            string packet = "$$packet~~metadata$$TBL_X~~~ID~~~1~~~ID##1~^#~";
            File.WriteAllText(file, packet);
            Utility.Compress(file);
            Assert.NotEqual(packet, File.ReadAllText(file));
            Assert.False(File.Exists(file + ".mcmp"));
            Utility.Decompress(file);
            Utility.Decompress(file);
            Assert.Equal(packet, File.ReadAllText(file));
            File.Delete(file);
        }

        [Fact]
        public void ConnectionPasswordIsDecrypted()
        {
            Assert.Equal("Jot@Sync1", Utility.Decrypt("3l/Jb/BQzYLi8e1T1jcEhQ=="));
            Assert.Contains("Password=Jot@Sync1", DataHelper.ConnectionString(System.Configuration.ConfigurationManager.ConnectionStrings["JOTConnection"].ConnectionString));
        }
    }
}
