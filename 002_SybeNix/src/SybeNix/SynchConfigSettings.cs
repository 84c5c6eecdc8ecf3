using System;
using System.Data;
using System.Reflection;

namespace SybeNix
{
    /// <summary>
    /// Synchronizer settings of a company: each TBL_DTL_SYNC_CONFIGURATION row sets the member its VARIABLE names.
    /// </summary>
    public class SynchConfigSettings
    {
        #region Shared Settings

        public static string JOTConnection;
        public static string LASTRUN;
        public static string OfficeEmail;
        public static int IsOffce;
        public static string SYNCHASSEMBLYSERVER_PATH;
        public static string APPASSEMBLYSERVER_PATH;
        public static string APPPATCHSERVER_PATH;
        public static string DBAssemblySERVER_PATH;

        #endregion

        #region Company Settings

        public string SycnImportPath;
        public string SycnExportPath;
        public string SycnExportPathSentOut;
        public string SycnLogPath;
        public int SycnImportInterval;
        public int SycnExportInterval;
        public long SycnExportMailSize;
        public long SycnExportFileSize;
        public bool SycnService;
        public string EmailPC;
        public string OfficeAppPath;
        public string OfficeAttachment;
        public string ShipAppUpgradeFile;
        public string SynchUpgradeFile;
        public string AppPatch;
        public string DBASSEMBLY;

        #endregion

        #region Constructors

        public SynchConfigSettings() : this(Utility.CompanyID())
        {
        }

        public SynchConfigSettings(int CompanyID)
        {
            IsOffce = Utility.IsOffice();
            DataTable dt = DataHelper.Get_SyncConfigSettings(CompanyID.ToString());
            foreach (DataRow dr in dt.Rows)
            {
                FieldInfo field = typeof(SynchConfigSettings).GetField(Convert.ToString(dr["VARIABLE"]).Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (field == null)
                    continue;
                string value = Utility.ConvertStringToNull(dr["VARIABLE_VALUE"]);
                try
                {
                    object converted = field.FieldType == typeof(bool) ? Utility.ConvertToInteger(value) == 1 : Convert.ChangeType(value ?? (field.FieldType == typeof(string) ? null : "0"), field.FieldType);
                    field.SetValue(field.IsStatic ? null : this, converted);
                }
                catch (Exception ex)
                {
                    Utility.WriteLogFile("Config setting " + field.Name + " not read: " + ex.Message, SycnLogPath);
                }
            }
        }

        #endregion
    }
}
