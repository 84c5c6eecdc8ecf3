using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace SybeNix
{
    public class Utility
    {
        #region App Settings

        /// <summary>
        /// Company of this installation (appSettings CompanyID).
        /// </summary>
        public static int CompanyID()
        {
            return ConvertToInteger(ConfigurationManager.AppSettings["CompanyID"]);
        }

        /// <summary>
        /// 1 when the synchronizer runs in the office, 0 on board (appSettings IsOffice).
        /// </summary>
        public static int IsOffice()
        {
            return ConvertToInteger(ConfigurationManager.AppSettings["IsOffice"]);
        }

        /// <summary>
        /// 1 to send and read mail through Outlook, 0 through AmosConnect (appSettings ISOUTLOOK).
        /// </summary>
        public static int ReadOutlook()
        {
            return ConvertToInteger(ConfigurationManager.AppSettings["ISOUTLOOK"]);
        }

        #endregion

        #region Conversions

        public static string ConvertStringToNull(object value)
        {
            if (value == null || value == DBNull.Value || String.IsNullOrWhiteSpace(value.ToString()))
                return null;
            return value.ToString().Trim();
        }

        public static int ConvertToInteger(object value)
        {
            int result;
            int.TryParse(ConvertStringToNull(value), out result);
            return result;
        }

        public static DateTime? ConvertDateToNull(object value)
        {
            DateTime result;
            if (DateTime.TryParse(ConvertStringToNull(value), out result))
                return result;
            return null;
        }

        /// <summary>
        /// Countdown text (minutes:seconds) for the seconds left.
        /// </summary>
        public static string ConvertMillisecondsToMinutes(double seconds)
        {
            TimeSpan left = TimeSpan.FromSeconds(seconds);
            return ((int)left.TotalMinutes).ToString("00") + ":" + left.Seconds.ToString("00");
        }

        #endregion

        #region Log File

        /// <summary>
        /// Appends a line to the day's log file (yyyyMMdd.txt) in the log folder.
        /// </summary>
        public static void WriteLogFile(string message, string logPath)
        {
            try
            {
                Directory.CreateDirectory(logPath);
                File.AppendAllText(Path.Combine(logPath, DateTime.Today.ToString("yyyyMMdd") + ".txt"), DateTime.Now.ToString("dd-MMM-yyyy HH:mm:ss") + " : " + message + Environment.NewLine);
            }
            catch (Exception) { }
        }

        #endregion

        #region Packet Compression

        /// <summary>
        /// Compresses a packet file in place (through FileName.mcmp).
        /// </summary>
        public static void Compress(string FileName)
        {
            using (FileStream source = File.OpenRead(FileName))
            using (FileStream target = File.Create(FileName + ".mcmp"))
            using (GZipStream zip = new GZipStream(target, CompressionMode.Compress))
            {
                source.CopyTo(zip);
            }
            File.Copy(FileName + ".mcmp", FileName, true);
            File.Delete(FileName + ".mcmp");
        }

        /// <summary>
        /// Decompresses a packet file in place; a file that is not compressed is left as it is.
        /// </summary>
        public static void Decompress(string FileName)
        {
            using (FileStream source = File.OpenRead(FileName))
            {
                if (source.ReadByte() != 0x1F || source.ReadByte() != 0x8B)
                    return;
                source.Position = 0;
                using (FileStream target = File.Create(FileName + ".mcmp"))
                using (GZipStream zip = new GZipStream(source, CompressionMode.Decompress))
                {
                    zip.CopyTo(target);
                }
            }
            File.Copy(FileName + ".mcmp", FileName, true);
            File.Delete(FileName + ".mcmp");
        }

        #endregion

        #region Decrypt

        private const string CryptoKey = "JotSynchronizer";

        /// <summary>
        /// Decrypts a value stored encrypted (TripleDES, Base64), such as the password of the connection string.
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            using (MD5 md5 = MD5.Create())
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(CryptoKey));
                des.Mode = CipherMode.ECB;
                des.Padding = PaddingMode.PKCS7;
                byte[] data = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        #endregion
    }
}
