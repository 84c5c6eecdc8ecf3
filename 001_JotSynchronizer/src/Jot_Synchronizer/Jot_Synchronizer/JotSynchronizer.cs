/*
 * Runs a Telerik RadForm window that imports and exports sync packets for every company row from
 * SybeNix.DataHelper.Get_Company, and offers database script and full backups on demand. On load
 * it picks onboard or office mode, loads settings, and starts two one-second timers. Each timer
 * counts down from its configured minutes times 60, and at zero calls ImportPacket or
 * ExportPacket; a manual flag of "1" stops that timer instead. Both runs loop over companies and
 * switch the shared static JOTConnection and the ConfigSettings field per company. Progress goes
 * to the txtImport box with the earlier log kept below it, then the pending-packet grid is rebuilt
 * and the countdown restarted.
 */
using Microsoft.SqlServer.Management.Smo;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Sdk.Sfc;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;

namespace JotSynchronizer
{
    public partial class JotSynchronizer : RadForm
    {
        #region PRIVATE MEMBERS

        /// <summary>
        /// Settings of the company being handled. ImportPacket replaces it per company, so after a
        /// run it holds the last company's values, and the log paths used in the catch blocks come
        /// from whichever company was current.
        /// </summary>
        private SybeNix.SynchConfigSettings ConfigSettings;
        #region Delegate

        /// <summary>
        /// Delegate taking one string, the same shape as updateTextBox1, for passing text to be
        /// added to the log box.
        /// </summary>
        public delegate void updateTextBoxDelegate(string textBoxString);
        public updateTextBoxDelegate updateTextBox;

        #endregion

        private static string LastRun = null;
        private static string Company_Id = null;
        #endregion
        #region TIMER INTERVAL
        /// <summary>
        /// The manual flags are "1" when the vessel row sets that direction to manual; any other
        /// value, including the "0" default or null, keeps its timer running.
        /// </summary>
        private string IsManualImport = "0";
        private string IsManualExport = "0";
        /// <summary>
        /// Seconds left until the next automatic run: set to interval minutes × 60 and lowered by
        /// one per one-second tick; an interval of 15 gives 900 ticks.
        /// </summary>
        private int ImportCounter = 0;
        private int ExportCounter = 0;
        #endregion
        /// <summary>
        /// One mail session shared by import and export; only the onboard path logs it on, and only
        /// when at least one direction is automatic.
        /// </summary>
        SybeNix.MailApi MailApi = new SybeNix.MailApi();
        /// <summary>
        /// Builds the designer controls, then fixes the window size by removing maximize and using
        /// a single fixed border.
        /// </summary>
        public JotSynchronizer()
        {
            InitializeComponent();
            this.MaximizeBox = false;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
        }

        /// <summary>
        /// Order on load: add version to title, attach tick handlers, ensure the desktop shortcut,
        /// load mode-specific settings, configure timers, then fill the pending grid. The timers
        /// come after settings because they read the manual flags and intervals set there.
        /// </summary>
        private void JotSynchronizer_Load(object sender, EventArgs e)
        {
            string versionNo = Application.ProductVersion;
            this.Text = this.Text + " - " + versionNo;
            // The tick handlers are attached here; the designer only enables the timers at 1000
            // ms.
            timerExport.Tick += new EventHandler(timerExport_Tick);
            timerImport.Tick += new EventHandler(timerImport_Tick);
            // Writes the desktop shortcut only if it is not there already.
            CreateStartup();
            // IsOffice returning 0 selects onboard mode. Both branches show the same LASTRUN value
            // on the three maintenance labels; the first label uses += so the value follows its
            // designer text "DB Optimized On: ".
            if (SybeNix.Utility.IsOffice() == 0)
            {
                CheckOnboardSettings();
                lblDBOPTIMIZEDON.Text += SybeNix.SynchConfigSettings.LASTRUN;
                lblDBSHRINK.Text = "DB Shrink On: " + SybeNix.SynchConfigSettings.LASTRUN;
                lblDBFILESHRINK.Text = "DB Log File Shrink On: " + SybeNix.SynchConfigSettings.LASTRUN;
            }
            else
            {
                CheckOfficeSettings();
                lblDBOPTIMIZEDON.Text += SybeNix.SynchConfigSettings.LASTRUN;
                lblDBSHRINK.Text = "DB Shrink On: " + SybeNix.SynchConfigSettings.LASTRUN;
                lblDBFILESHRINK.Text = "DB Log File Shrink On: " + SybeNix.SynchConfigSettings.LASTRUN;
            }
            // Must follow the settings load above, because it reads IsManualImport, IsManualExport
            // and the configured intervals.
            SetTimeIntervals();
            ShowPendingPackets();
        }

        /// <summary>
        /// Onboard start-up check. It ends the process unless this machine is the configured email
        /// PC, then reads the vessel's manual flags, logs on to mail if needed, brings schema and
        /// app settings up to date, fills the header labels and records the running version. Any
        /// exception after the machine check is written to the log file and start-up goes on.
        /// </summary>
        private void CheckOnboardSettings()
        {
            ConfigSettings = new SybeNix.SynchConfigSettings(SybeNix.Utility.CompanyID());
            #region CHECKING PC IS EMAIL PC OR NOT
            string machineName = System.Environment.MachineName.ToUpper();
            {
                #region ONBOARD CODE
                // Both names are upper-cased, so the match ignores case. On a mismatch Kill ends
                // the process at once, and nothing later in Load runs.
                if (ConfigSettings.EmailPC.ToUpper() != machineName)
                {
                    MessageBox.Show("This computer is not the email computer as configured in database !!!");
                    Process.GetCurrentProcess().Kill();
                }
                else
                {
                    try
                    {
                        // Only the first vessel row is read. If the table is empty, Rows[0] throws
                        // into the catch below, and the flags keep their "0" defaults, so both
                        // timers then run automatically.
                        DataTable Dt_Ves = SybeNix.DataHelper.Get_OnBoardVessel(SybeNix.Utility.CompanyID());
                        IsManualExport = SybeNix.Utility.ConvertStringToNull(Dt_Ves.Rows[0]["Sync_IsManualExport"]);
                        IsManualImport = SybeNix.Utility.ConvertStringToNull(Dt_Ves.Rows[0]["Sync_IsManualImport"]);
                        // Mail logon is skipped only when both import and export are manual;
                        // otherwise it is given this form's window handle.
                        if (IsManualExport == "1" && IsManualImport == "1")
                        {

                        }
                        else
                            MailApi.Logon(Handle);
                        // The first company row's connection string is put into the static
                        // JOTConnection before CheckforNewColumns and CheckforNewAppSettings run.
                        SybeNix.DataHelper.AddColumnsInJotSynch();
                        DataTable Dt_Com = SybeNix.DataHelper.Get_Company();
                        SybeNix.SynchConfigSettings.JOTConnection = Convert.ToString(Dt_Com.Rows[0]["DataBase_Connection"]);
                        CheckforNewColumns();
                        CheckforNewAppSettings();
                        lblApplicationVersionNum.Text = "ver " + Application.ProductVersion;
                        lblApplicationName.Text = lblApplicationName.Text;
                        lblApplicationVersion.Text = "Vessel: " + SybeNix.Utility.ConvertStringToNull(Dt_Ves.Rows[0]["VESSEL_NAME"]);
                        lblDataSyncCount.Text = "Data in SYNC: ";
                        lblDataSyncArchiveCount.Text = "Data in SYNC ARCHIVE: ";
                        // The counts are shown with ToString, so a DBNull value shows as empty
                        // text.
                        lblSyncCoun.Text = Dt_Ves.Rows[0]["Sync_Count"].ToString();
                        lblSyncArchiveCoun.Text = Dt_Ves.Rows[0]["Archive_Sync_Count"].ToString();

                        // Writes the running product version back to the database, keyed by the
                        // vessel row's Id.
                        SybeNix.DataHelper.UpdateOnBoardVersionTable(Application.ProductVersion, SybeNix.Utility.ConvertStringToNull(Dt_Ves.Rows[0]["Id"]));
                    }
                    catch (Exception ex)
                    {
                        SybeNix.Utility.WriteLogFile("Method:CheckOnboardSettings - Configuration settings error with error message: " + ex.Message, ConfigSettings.SycnLogPath);
                    }
                }
                #endregion ONBOARD CODE
            }
            #endregion
        }
        /// <summary>
        /// Office mode does no machine check and no mail logon. The manual flags stay "0", so both
        /// timers run automatically.
        /// </summary>
        private void CheckOfficeSettings()
        {
            lblApplicationName.Text = lblApplicationName.Text + " Ver " + Application.ProductVersion;
            lblApplicationVersion.Text = "Office";
            ConfigSettings = new SybeNix.SynchConfigSettings(SybeNix.Utility.CompanyID());
        }
        /// <summary>
        /// CREATES A DESKTOP SHORTCUT OF THIS APPLICATION
        /// </summary>
        private void CreateStartup()
        {
            string _startupFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            if (!File.Exists(_startupFolder + @"\" + "Jot Synchronizer.url"))
            {
                using (StreamWriter writer = new StreamWriter(_startupFolder + @"\" + "Jot Synchronizer.url"))
                {
                    string app = Assembly.GetExecutingAssembly().Location;
                    writer.WriteLine("[InternetShortcut]");
                    writer.WriteLine("URL=file:///" + app);
                    writer.WriteLine("IconIndex=0");
                    // Backslashes in the executable path become forward slashes for the IconFile
                    // entry, e.g. C:\A\b.exe becomes C:/A/b.exe.
                    string _icon = app.Replace('\\', '/');
                    writer.WriteLine("IconFile=" + _icon);
                    writer.Flush();
                }
            }
        }
        #region TIMER
        /// <summary>
        /// Sets up the import countdown first, then the export countdown.
        /// </summary>
        private void SetTimeIntervals()
        {
            ImportSetTimeInterval();
            ExportTimerIntervals();
        }

        /// <summary>
        /// Starts or stops the import countdown from the manual flag. It runs after every import,
        /// successful or failed, so each run restarts from the full interval.
        /// </summary>
        private void ImportSetTimeInterval()
        {
            if (IsManualImport != "1")
            {
                timerImport.Enabled = true;
                timerImport.Interval = 1000;
                // The interval is in minutes and each tick is one second; SycnImportInterval 30
                // gives 1800 ticks.
                ImportCounter = ConfigSettings.SycnImportInterval * 60;
                timerImport.Start();
            }
            else
            {
                timerImport.Enabled = false;
                timerImport.Stop();
                lblImportTimer.Text = "Manual";
            }
        }

        /// <summary>
        /// Same as ImportSetTimeInterval, for export: the countdown restarts unless export is
        /// manual, which stops the timer and shows "Manual".
        /// </summary>
        private void ExportTimerIntervals()
        {
            if (IsManualExport != "1")
            {
                timerExport.Enabled = true;
                timerExport.Interval = 1000;
                ExportCounter = ConfigSettings.SycnExportInterval * 60;
                timerExport.Start();
            }
            else
            {
                timerExport.Enabled = false;
                timerExport.Stop();
                lblExportTimer.Text = "Manual";
            }
        }

        /// <summary>
        /// Lowers the counter by one, shows the remaining count formatted by
        /// ConvertMillisecondsToMinutes, and repaints the label at once. The import runs on the UI
        /// thread only when the counter reaches exactly zero.
        /// </summary>
        private void timerImport_Tick(object sender, EventArgs e)
        {
            ImportCounter--;
            lblImportTimer.Text = SybeNix.Utility.ConvertMillisecondsToMinutes(Convert.ToDouble(ImportCounter));
            lblImportTimer.Refresh();
            if (ImportCounter == 0)
            {
                ImportPacket();
            }
        }

        /// <summary>
        /// Export twin of timerImport_Tick: counts ExportCounter down and calls ExportPacket when
        /// it reaches exactly zero.
        /// </summary>
        private void timerExport_Tick(object sender, EventArgs e)
        {
            ExportCounter--;
            lblExportTimer.Text = SybeNix.Utility.ConvertMillisecondsToMinutes(Convert.ToDouble(ExportCounter));
            lblExportTimer.Refresh();
            if (ExportCounter == 0)
            {
                ExportPacket();
            }
        }
        #endregion

        /// <summary>
        /// Adds text directly to the log box, with no line break.
        /// </summary>
        private void updateTextBox1(string str)
        {
            txtImport.Text += str;
        }

        /// <summary>
        /// Imports for each company in turn: switch settings and connection, do weekly maintenance
        /// if due, pull packets, and in office mode sort the files left in the import folder. Any
        /// exception stops the whole loop; it is logged, the countdown is reset, and the Outlook
        /// check below may end the process.
        /// </summary>
        private void ImportPacket()
        {
            try
            {
                #region IMPORT PACKET
                lblImportTimer.Text = "Running....";
                // The earlier log is saved and added again after this run's output, so the newest
                // run appears on top.
                string before = txtImport.Text;
                txtImport.Text = "";
                txtImport.Text = ".................Import...................";
                txtImport.Text = txtImport.Text + Environment.NewLine + "Packet importing starting....";
                txtImport.Refresh();
                txtImport.Text += System.DateTime.Now.ToString("dd - MMM - yyyy  HH:mm:ss");
                DataTable Dt_Com = SybeNix.DataHelper.Get_Company();
                foreach (DataRow dr in Dt_Com.Rows)
                {
                    // ConfigSettings is rebuilt for each company, so the import path, attachment
                    // setting and log path used below belong to the company now in the loop.
                    ConfigSettings = new SybeNix.SynchConfigSettings(Convert.ToInt32(dr["Comapny_ID"]));
                    txtImport.Text = txtImport.Text + Environment.NewLine + ":: Company - " + Convert.ToString(dr["COMPANY_SHORT_NAME"]);
                    txtImport.Refresh();
                    // The static connection string is switched to this company's; the
                    // SqlConnection in the office branch reads it.
                    SybeNix.SynchConfigSettings.JOTConnection = SybeNix.Utility.ConvertStringToNull(dr["DataBase_Connection"]);
                    txtImport.Text = txtImport.Text + Environment.NewLine + "Connection established ";
                    txtImport.Refresh();
                    // Weekly maintenance runs when LASTRUN is 7 or more whole days ago: 8 days 2
                    // hours gives Days 8 and runs, 6 days 23 hours gives 6 and is skipped. A null
                    // LASTRUN converts to DateTime.MinValue and so runs. Text that cannot be
                    // parsed throws and ends the import.
                    DateTime LASTRUN = Convert.ToDateTime(SybeNix.SynchConfigSettings.LASTRUN);
                    DateTime now = DateTime.Now;
                    if ((now - LASTRUN).Days >= 7)
                    {
                        txtImport.Text = txtImport.Text + Environment.NewLine + dr["CLIENT_DB_NAME"] + " Database Optimizing...";
                        txtImport.Refresh();
                        SybeNix.DataHelper.Optimize_Database(Convert.ToInt32(dr["Comapny_ID"]));
                        // Settings are rebuilt after optimizing, so the labels below read LASTRUN
                        // as it stands after the optimization.
                        ConfigSettings = new SybeNix.SynchConfigSettings(Convert.ToInt32(dr["Comapny_ID"]));
                        SybeNix.DataHelper.Delete_Archive_Table_Data_More_Then_Months(dr["CLIENT_DB_NAME"].ToString());
                        lblDBOPTIMIZEDON.Text = "";
                        lblDBOPTIMIZEDON.Text = "DB Optimized On: ";
                        lblDBOPTIMIZEDON.Text += SybeNix.SynchConfigSettings.LASTRUN;
                        lblDBSHRINK.Text = "";
                        lblDBSHRINK.Text = "DB Shrink On: ";
                        lblDBSHRINK.Text += SybeNix.SynchConfigSettings.LASTRUN;
                        lblDBFILESHRINK.Text = "";
                        lblDBFILESHRINK.Text = "DB Log File Shrink On: ";
                        lblDBFILESHRINK.Text += SybeNix.SynchConfigSettings.LASTRUN;

                        txtImport.Text = txtImport.Text + Environment.NewLine + dr["CLIENT_DB_NAME"] + " Database Optimization Completed.";
                        txtImport.Refresh();
                    }
                    string packetReceiving = "";
                    // Gets a status string from SynchImport.ImportPacket. The manual flag is
                    // passed as an integer, and MailApi is the session opened at load.
                    packetReceiving = SybeNix.SynchImport.ImportPacket(Convert.ToInt32(dr["Comapny_ID"]), MailApi, SybeNix.Utility.ConvertToInteger(IsManualImport));
                    // Strings longer than 5 characters are shown as the import report. Shorter
                    // ones, including empty, show "no packets Received".
                    if (packetReceiving.Length > 5)
                    {
                        txtImport.Text = txtImport.Text + Environment.NewLine + packetReceiving;
                    }
                    else
                    {
                        txtImport.Text = txtImport.Text + Environment.NewLine + "no packets Received .";
                    }
                    txtImport.Refresh();

                    // Office mode only: files in this company's import folder are either moved to
                    // the attachment folder with a support mail or listed as unrelated.
                    if (SybeNix.Utility.IsOffice() == 1)
                    {
                        DataTable Dt_Unrelated = new DataTable();
                        Dt_Unrelated.Columns.Add("ID", typeof(int));
                        Dt_Unrelated.Columns.Add("Client", typeof(string));
                        Dt_Unrelated.Columns.Add("File_Name", typeof(string));
                        DirectoryInfo dir = new DirectoryInfo(ConfigSettings.SycnImportPath);
                        DataTable rule = SybeNix.DataHelper.Get_AttachmentsRules(Convert.ToInt32(dr["Comapny_ID"]), SybeNix.Utility.ConvertToInteger(ConfigSettings.OfficeAttachment));
                        // Uses the first attachment rule whose VARIABLE is 'FBK_'. Its
                        // VARIABLE_VALUE is the folder files are moved to, and AttachmentValue is
                        // the matched VARIABLE text. With no such rule, [0] throws and the import
                        // ends.
                        string AttachmentPath = rule.Select(" VARIABLE='FBK_'")[0]["VARIABLE_VALUE"].ToString();
                        string AttachmentValue = rule.Select(" VARIABLE='FBK_'")[0]["VARIABLE"].ToString();
                        foreach (FileInfo f in dir.GetFiles())
                        {
                            // The prefix is the file name up to its first underscore; "ABC_1.zip"
                            // gives "ABC". A prefix found inside AttachmentValue leaves the file
                            // where it is; with "FBK_", a file named "FBK_x" has prefix "FBK" and
                            // is skipped.
                            string VenID = f.Name.ToString().Split('_')[0];
                            if (!AttachmentValue.Contains(VenID))
                            {
                                DataTable dt = SybeNix.DataHelper.CheckFile(f.Name);
                                // A file is moved and reported when CheckFile finds a record for
                                // it or its name contains "FBK_LOGFILE_". Otherwise it goes into
                                // the unrelated list.
                                if (dt.Rows.Count > 0 || f.Name.Contains("FBK_LOGFILE_"))
                                {
                                    string filepath = Path.Combine(ConfigSettings.SycnImportPath, f.Name);
                                    string newpath = Path.Combine(AttachmentPath, f.Name);
                                    // Copy with overwrite, then delete, acts as a move that
                                    // replaces any file of the same name in the attachment folder.
                                    File.Copy(filepath, newpath, true);
                                    File.Delete(filepath);
                                    // The vessel name comes from the first CheckFile row's
                                    // VESSEL_ID. For a log file with no record, the file-name
                                    // prefix is used instead.
                                    DataTable Vdt = dt.Rows.Count > 0 ? SybeNix.DataHelper.GetVessel_Detail(Convert.ToString(dt.Rows[0]["VESSEL_ID"])) : new DataTable();
                                    string VesssName = Vdt.Rows.Count > 0 ? Vdt.Rows[0]["VESSEL_NAME"].ToString() : VenID;
                                    string SubAlert = " Missing file received from " + VesssName;
                                    StringBuilder Sqlquery = new StringBuilder();

                                    string mailBody = "Dear Support Team," + "<br/><br/>" +
                                                         "<br/>" +
                                                "Missing file received from " + VesssName + " Vessel. " + "<br/>" +
                                                         "please find attached file. " + "<br/>";
                                    // One batch: the next mail ID is MAX+1, the body goes through
                                    // the template function with a new GUID, the mail row is
                                    // inserted, then an attachment row with its own MAX+1 ID is
                                    // linked by @MAXID. All variable text is passed as parameters.
                                    Sqlquery.Append("DECLARE @MAXID INT,@U_ID varchar(200),@MAILBODY varchar(max)");

                                    Sqlquery.Append(@" SELECT @MAXID = ISNULL(MAX(ID), 0) + 1 FROM TBL_DTL_INF_MAIL
                                                       SET @U_ID =  newid();
                                                       SET @MAILBODY = @MAIL_TEXT");

                                    Sqlquery.Append(@" SET @MAILBODY =  [dbo].[JOT_FN_EMAIL_TEMPLATE] (@MAILBODY,@U_ID)
                                                       INSERT INTO TBL_DTL_INF_MAIL(ID,Subject,Mail_To,Mail_Body,Mail_Type,Created_By,DATE_CREATED,Active_Status)
                                                       VALUES(@MAXID, DB_NAME()+' - ' + @SUB_ALERT, 'support@erp-vendor.example',@MAILBODY, 128, 1, getdate(), 1)");

                                    Sqlquery.Append(@" DECLARE @MAXID2 INT
                                                       SELECT @MAXID2 = ISNULL(MAX(ID),0)+1 FROM TBL_DTL_CRW_ATTACHMENT     
                                                       INSERT INTO TBL_DTL_CRW_ATTACHMENT(ID,MAIL_ID,ATTACHMENT,ATTACHMENT_PATH,DATE_CREATED,CREATED_BY,ACTIVE_STATUS)
                                                       VALUES(@MAXID2,@MAXID,@ATTACHMENT,@ATTACHMENT_NAME,GETDATE(),6,1)");

                                    // A new connection for each file. The using blocks dispose it
                                    // if ExecuteNonQuery throws; the exception then goes to the
                                    // outer catch and ends the import.
                                    using (SqlConnection connection = new SqlConnection(SybeNix.SynchConfigSettings.JOTConnection))
                                    {
                                        using (SqlCommand cmd = new SqlCommand(Sqlquery.ToString()))
                                        {
                                            cmd.Parameters.AddWithValue("@MAIL_TEXT", mailBody);
                                            cmd.Parameters.AddWithValue("@SUB_ALERT", SubAlert);
                                            cmd.Parameters.AddWithValue("@ATTACHMENT", newpath);
                                            cmd.Parameters.AddWithValue("@ATTACHMENT_NAME", f.Name);
                                            cmd.Connection = connection;
                                            connection.Open();
                                            cmd.ExecuteNonQuery();
                                            connection.Close();
                                        }
                                    }

                                }
                                else
                                {
                                    // Unrelated rows get ID 1, this company's database name as
                                    // Client, and the file name.
                                    Dt_Unrelated.Rows.Add(1, dr["CLIENT_DB_NAME"], f.Name);
                                }
                            }
                        }
                        // Sends one summary mail for this company, and only if at least one
                        // unrelated file was found.
                        if (Dt_Unrelated.Rows.Count > 0)
                        {
                            SybeNix.DataHelper.SendMailForUnRelatedFiles(Dt_Unrelated);
                        }
                    }
                }
                // "Receiving completed." is added right after the last output, then the saved
                // earlier log. The grid is refreshed and the countdown restarted.
                txtImport.Text = txtImport.Text + "Receiving completed." + Environment.NewLine + Environment.NewLine + before;
                txtImport.Refresh();
                ShowPendingPackets();
                ImportSetTimeInterval();
                #endregion
            }
            catch (Exception ex)
            {
                // The failure is logged to the current company's log path and the countdown is
                // reset. If either direction is automatic and the ISOUTLOOK setting is 1, the user
                // is told to open Outlook and the process ends. A missing ISOUTLOOK converts to 0,
                // so no prompt.
                SybeNix.Utility.WriteLogFile("Method:ImportPacket - Import failed with error message: " + ex.Message, ConfigSettings.SycnLogPath);
                ImportSetTimeInterval();
                if (IsManualImport != "1" || IsManualExport != "1")
                {
                    if (Convert.ToInt32(ConfigurationManager.AppSettings["ISOUTLOOK"]) == 1)
                    {
                        string message = "unable to continue....";
                        MessageBoxButtons buttons = MessageBoxButtons.OK;
                        DialogResult result = MessageBox.Show("We have found the MS OUTLOOK application to be closed!" + Environment.NewLine + Environment.NewLine + "Kindly open the MS OUTLOOK application and then try to sync again.", message, buttons, MessageBoxIcon.Stop);
                        Process.GetCurrentProcess().Kill();
                    }
                }
            }
        }

        /// <summary>
        /// Exports for each company: switch the static connection, call SynchExport.ExportPacket,
        /// and log its result. Automatic mode then restarts the countdown; manual mode tells the
        /// user where the packet was written and whom to email. Errors are shown in the log box
        /// only.
        /// </summary>
        private void ExportPacket()
        {
            try
            {
                #region EXPORT PACKET
                string ToFilePath = "";
                lblExportTimer.Text = "Running....";
                // As with import, the earlier log is kept and added below this run's output.
                string before = txtImport.Text;
                txtImport.Text = "";
                txtImport.Text += ".................Export...................";
                txtImport.Text = txtImport.Text + Environment.NewLine + "Sending file(s) to vessel(s)....";
                txtImport.Text += System.DateTime.Now.ToString("dd - MMM - yyyy  HH:mm:ss");

                DataTable Dt_Com = SybeNix.DataHelper.Get_Company();
                foreach (DataRow dr in Dt_Com.Rows)
                {
                    txtImport.Text = txtImport.Text + Environment.NewLine + ":: Company :: " + SybeNix.Utility.ConvertStringToNull(dr["COMPANY_SHORT_NAME"]);
                    SybeNix.SynchConfigSettings companySettings = new SybeNix.SynchConfigSettings(SybeNix.Utility.ConvertToInteger(dr["Comapny_ID"]));
                    SybeNix.SynchConfigSettings.JOTConnection = Convert.ToString(dr["DataBase_Connection"]);
                    // The returned string is the packet report. Only the last company's value is
                    // left in ToFilePath for the manual-mode message.
                    ToFilePath = SybeNix.SynchExport.ExportPacket(SybeNix.Utility.ConvertToInteger(dr["Comapny_ID"]), MailApi, SybeNix.Utility.ConvertToInteger(IsManualExport));
                    // Same 5-character threshold as import: longer strings are shown, shorter ones
                    // show "no packet found".
                    if (ToFilePath.Length > 5)
                    {
                        txtImport.Text = txtImport.Text + Environment.NewLine + ToFilePath;
                    }
                    else
                    {
                        txtImport.Text = txtImport.Text + Environment.NewLine + "no packet found .";
                    }
                    txtImport.Refresh();
                }
                // In manual mode there is no log merge. The message uses ConfigSettings' export
                // folder, the last ToFilePath and the static OfficeEmail.
                if (IsManualExport != "1")
                {
                    txtImport.Text = txtImport.Text + "Sending completed" + Environment.NewLine + Environment.NewLine + before;
                    txtImport.Refresh();
                    ExportTimerIntervals();
                }
                else
                {
                    SybeNix.SynchConfigSettings defaultSettings = new SybeNix.SynchConfigSettings();
                    string ExportPath = ConfigSettings.SycnExportPathSentOut;
                    DialogResult MsgBox = MessageBox.Show("The following data packet has been created in folder: '" + ConfigSettings.SycnExportPathSentOut + "': " + ToFilePath + Environment.NewLine + "Please forward this file by email to:  " + SybeNix.SynchConfigSettings.OfficeEmail, "Important Query", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                ShowPendingPackets();
                // Runs in both modes: automatic mode restarts the countdown from its full length,
                // and manual mode stops the timer and shows "Manual".
                ExportTimerIntervals();
                #endregion
            }
            catch (Exception ex)
            {
                // The failure goes only to the log box, not the log file; the countdown is still
                // restarted.
                txtImport.Text = txtImport.Text + "Sending Failed" + ex.Message;
                ExportTimerIntervals();
            }
        }

        /// <summary>
        /// Runs a full import, then a full export, on the UI thread. Each resets its own countdown
        /// when it finishes.
        /// </summary>
        private void btnSyncNow_Click(object sender, EventArgs e)
        {
            ImportPacket();
            ExportPacket();
        }
        #region PENDING PACKETS
        /// <summary>
        /// Builds one UNION query over every company's JOT_SYNC_PACKET_STATUS table, read through
        /// its CLIENT_DB_NAME. It keeps named packets not yet executed and sent after a fixed
        /// cutoff, and binds the result to the grid.
        /// </summary>
        private void ShowPendingPackets()
        {
            StringBuilder query = new StringBuilder();
            try
            {
                DataTable dt_OwnPackets = SybeNix.DataHelper.Get_Company();
                foreach (DataRow dr in dt_OwnPackets.Rows)
                {
                    // VESSELNAME is the packet name before the first '-', and CLIENT_NAME the part
                    // between the first and second '-'; "A-B-C" gives "A" and "B". A name with
                    // fewer dashes makes SUBSTRING get a negative length, and the query fails into
                    // the catch.
                    query.Append("SELECT DISTINCT PACKET_NAME,  SUBSTRING(Packet_Name, 1, CHARINDEX('-', Packet_Name, 1) - 1) VESSELNAME, " +
                                @"SUBSTRING(Packet_Name, CHARINDEX('-', Packet_Name, 1) + 1, CHARINDEX('-', Packet_Name, CHARINDEX('-', Packet_Name, 1) + 1) -CHARINDEX('-', Packet_Name, 1) - 1)  CLIENT_NAME,SEND_DATE
                              FROM  " + dr["CLIENT_DB_NAME"] + ".dbo.JOT_SYNC_PACKET_STATUS WHERE PACKET_NAME IS NOT NULL and Execute_Date is null and Send_Date > CAST('2016-09-10' as DATE) ");
                    query.Append(@" UNION ");
                }
                // Strips the trailing " UNION " added after the last company. With no companies,
                // LastIndexOf returns -1, Remove throws, and the catch logs the query.
                int index = query.ToString().LastIndexOf("UNION");
                string newquery = query.ToString().Remove(index).Trim();
                newquery += " ORDER BY SEND_DATE DESC";

                // The combined query runs on the first company's connection and reaches the other
                // databases by name. Results are sorted newest first.
                SybeNix.SynchConfigSettings.JOTConnection = Convert.ToString(dt_OwnPackets.Rows[0]["DataBase_Connection"]);
                DataTable dt_Pending = SybeNix.DataHelper.Get_PendingPacketsList(newquery);
                gvPendingPackets.DataSource = dt_Pending;
            }
            catch (Exception)
            {
                // On failure the query text is logged, and the grid keeps its earlier data source.
                SybeNix.Utility.WriteLogFile((query.ToString()), ConfigSettings.SycnLogPath);
            }
        }
        #endregion
        #region CHECKINGNEW COLUMN

        /// <summary>
        /// Each step here can run again without harm. It creates TBL_DTL_DATA_SYNCH_SQL only if
        /// missing, then adds the vessel sync columns only if they are missing.
        /// </summary>
        private void CheckforNewColumns()
        {
            string createScript = @"IF  NOT EXISTS (SELECT * FROM sys.objects 
                                                WHERE object_id = OBJECT_ID(N'[dbo].[TBL_DTL_DATA_SYNCH_SQL]') AND type in (N'U'))

                                                BEGIN
                                                 CREATE TABLE [dbo].[TBL_DTL_DATA_SYNCH_SQL](
	                                                            [SQL_ID] [int] NOT NULL,
	                                                            [Vessel_Id] [int] NOT NULL,
	                                                            [Packet_Name] [varchar](max) NULL,
	                                                            [SQL_STATEMENT] [varchar](max) NULL,
	                                                            [SQL_RESULT] [varchar](max) NULL,
	                                                            [CREATED_BY] [int] NOT NULL,
	                                                            [DATE_CREATED] [datetime] NOT NULL,
	                                                            [MODIFIED_BY] [int] NULL,
	                                                            [DATE_MODIFIED] [datetime] NULL,
	                                                            [DELETED_BY] [int] NULL,
	                                                            [DATE_DELETED] [datetime] NULL,
	                                                            [ACTIVE_STATUS] [int] NOT NULL,
                                                            PRIMARY KEY CLUSTERED 
                                                            (
	                                                            [SQL_ID] ASC
                                                            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
                                                            ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]
                                                

                                                END";

            SybeNix.DataHelper.ExecuteQuery(createScript);

            // Only Sync_IsManualExport is checked. When it is missing, all three columns are added
            // together; when it exists, none are added.
            string Sql = @"IF not EXISTS(
                                SELECT *
                                FROM sys.columns 
                                WHERE Name      = N'Sync_IsManualExport'
                                  AND Object_ID = Object_ID(N'TBL_LIB_INF_VESSEL'))
                           
                                BEGIN
                                    ALTER TABLE TBL_LIB_INF_VESSEL
                                    ADD Sync_IsManualImport INT NULL DEFAULT(0)

                                ALTER TABLE TBL_LIB_INF_VESSEL
                                ADD Sync_IsManualExport INT NULL DEFAULT(0)

                                ALTER TABLE TBL_LIB_INF_VESSEL
                                ADD EMAIL_ENABLED INT NULL 

                                END";
            SybeNix.DataHelper.ExecuteQuery(Sql);
        }
        #endregion
        private void gvPendingPackets_CellClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// After a Yes, scripts every non-system table of the ComPanyDB database with SMO,
        /// including dependencies and all keys. All scripts are joined into one text file in the
        /// log folder, named with the first sync vessel's SHORT_NAME and today's yyyyMMdd.
        /// </summary>
        private void btnScriptBackup_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show("You have choosen to take " + btnScriptBackup.Text + Environment.NewLine + Environment.NewLine + "Do you want to continue?", "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                progressBar1.Minimum = 0;
                progressBar1.Value = 0;
                progressBar1.Visible = true;
                // The connection string is the JOTConnection config entry passed through
                // DataHelper.ConnectionString.
                string connectionstring1 = SybeNix.DataHelper.ConnectionString(ConfigurationManager.ConnectionStrings["JOTConnection"].ConnectionString);
                DataTable dt_Vessel = SybeNix.DataHelper.Get_VesselsToSync();
                StringBuilder sb = new StringBuilder();
                SqlConnection _conn = new SqlConnection(connectionstring1);
                ServerConnection _srvConn = new ServerConnection(_conn);
                Server _server = new Server(_srvConn);
                Database _db = _server.Databases[ConfigurationManager.AppSettings["ComPanyDB"].ToString()];
                Scripter _scry = new Scripter(_server);
                _scry.Options.ScriptDrops = false;
                _scry.Options.WithDependencies = true;
                _scry.Options.PrimaryObject = true;
                _scry.Options.DriAllKeys = true;
                // A one-element URN array is reused for each table, so Script is called once per
                // table.
                Urn[] urn = new Urn[1];
                // The bar maximum is the full table count, and the value rises for every table,
                // system ones included, so it ends full.
                progressBar1.Maximum = _db.Tables.Count;
                foreach (Table _tbl in _db.Tables)
                {
                    progressBar1.Value = progressBar1.Value + 1;
                    urn[0] = _tbl.Urn;
                    if (!_tbl.IsSystemObject)
                    {
                        StringCollection sc = _scry.Script(urn);
                        foreach (string str in sc)
                        {
                            sb.Append(" " + str);
                        }
                    }
                }
                System.IO.StreamWriter file = new System.IO.StreamWriter(ConfigSettings.SycnLogPath + "\\SQLScript_" + dt_Vessel.Rows[0]["SHORT_NAME"].ToString() + "_" + System.DateTime.Now.ToString("yyyyMMdd") + ".txt");
                file.WriteLine(sb);
                file.Close();
                _conn.Close();

                MessageBox.Show("Database backup has been taken successfully. \n \n You can find the backup at : \n \n  " + ConfigSettings.SycnLogPath + "\\SQLScript_" + dt_Vessel.Rows[0]["SHORT_NAME"].ToString() + "_" + System.DateTime.Now.ToString("yyyyMMdd") + ".txt \n   \n \n Please contact Jot Support team for further instructions.");

                progressBar1.Visible = false;
            }
        }

        /// <summary>
        /// After a Yes, backs up JOTSHIP and then Jot_Synch with sqlcmd to .bak files in C:\Temp,
        /// zips each through AddToZip, and deletes each .bak in a finally. One message reports
        /// success or tells the user to check the log.
        /// </summary>
        private void btnDBfullBackup_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show("You have choosen to take " + btnDBfullBackup.Text + Environment.NewLine + Environment.NewLine + "Do you want to continue?", "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {

                string connectionstring1 = SybeNix.DataHelper.ConnectionString(ConfigurationManager.ConnectionStrings["JOTConnection"].ConnectionString);
                DataTable dt_Vessel = SybeNix.DataHelper.Get_VesselsToSync();
                System.Data.SqlClient.SqlConnectionStringBuilder builder = new System.Data.SqlClient.SqlConnectionStringBuilder(connectionstring1);
                string server = builder.DataSource;

                string[] splitserver = builder.DataSource.Split('\\');
                string realpath = @"C:\Temp\";
                string filename = "JotShip_" + dt_Vessel.Rows[0]["SHORT_NAME"].ToString() + "_" + System.DateTime.Now.ToString("yyyyMMdd") + ".bak";
                string destinationfilename = "JotShip_" + dt_Vessel.Rows[0]["SHORT_NAME"].ToString() + "_" + System.DateTime.Now.ToString("yyyyMMdd");
                string syncsourcename = "JotSynch_" + dt_Vessel.Rows[0]["SHORT_NAME"].ToString() + "_" + System.DateTime.Now.ToString("yyyyMMdd");
                string syncfilename = "JotSynch_" + dt_Vessel.Rows[0]["SHORT_NAME"].ToString() + "_" + System.DateTime.Now.ToString("yyyyMMdd") + ".bak";

                SybeNix.Utility.WriteLogFile(dt_Vessel.Rows[0]["SHORT_NAME"].ToString(), ConfigSettings.SycnLogPath);
                // sqlcmd arguments: -b makes it exit non-zero on SQL errors, and -U with the
                // password in SQLCMDPASSWORD keeps the password off the command line. Double
                // quotes are removed from user, server and path, and single quotes in the path are
                // doubled for the T-SQL literal.
                string queryy = "-b -U \"" + builder.UserID.Replace("\"", "") + "\" -S \"" + server.Replace("\"", "") + "\" -Q \"BACKUP DATABASE JOTSHIP TO DISK = N'" + (realpath + filename).Replace("'", "''").Replace("\"", "") + "'\"";

                // The part of the server name before any backslash; it is only written to the log.
                SybeNix.Utility.WriteLogFile(splitserver[0], ConfigSettings.SycnLogPath);
                bool backupFailed = false;

                try
                {
                    {
                        SybeNix.Utility.WriteLogFile("", ConfigSettings.SycnLogPath);
                        ProcessStartInfo ps = new ProcessStartInfo("sqlcmd.exe", queryy);
                        ps.CreateNoWindow = true;
                        ps.UseShellExecute = false;
                        ps.RedirectStandardError = true;
                        ps.RedirectStandardOutput = true;
                        ps.EnvironmentVariables["SQLCMDPASSWORD"] = builder.Password;
                        Process P = Process.Start(ps);
                        P.WaitForExit();
                        // A non-zero exit becomes an exception carrying sqlcmd's standard output,
                        // which the catch writes to the log.
                        if (P.ExitCode != 0)
                            throw new Exception("sqlcmd failed: " + P.StandardOutput.ReadToEnd());

                        SybeNix.SynchronizerZip.AddToZip(realpath, destinationfilename, filename, true);
                    }
                }
                catch (Exception ex)
                {
                    backupFailed = true;
                    SybeNix.Utility.WriteLogFile((ex.Message), ConfigSettings.SycnLogPath);
                }
                finally
                {
                    // Runs whether the backup or zip worked or not. File.Delete does not throw
                    // when the file is missing.
                    File.Delete(realpath + filename);
                }

                // The second backup runs even when the first failed; backupFailed stays true once
                // either one fails.
                try
                {
                    string queryy2 = "-b -U \"" + builder.UserID.Replace("\"", "") + "\" -S \"" + server.Replace("\"", "") + "\" -Q \"BACKUP DATABASE Jot_Synch TO DISK = N'" + (realpath + syncfilename).Replace("'", "''").Replace("\"", "") + "'\"";
                    {
                        SybeNix.Utility.WriteLogFile("", ConfigSettings.SycnLogPath);
                        ProcessStartInfo ps = new ProcessStartInfo("sqlcmd.exe", queryy2);
                        ps.CreateNoWindow = true;
                        ps.UseShellExecute = false;
                        ps.RedirectStandardError = true;
                        ps.RedirectStandardOutput = true;
                        ps.EnvironmentVariables["SQLCMDPASSWORD"] = builder.Password;
                        Process P = Process.Start(ps);
                        P.WaitForExit();
                        if (P.ExitCode != 0)
                            throw new Exception("sqlcmd failed: " + P.StandardOutput.ReadToEnd());

                        SybeNix.SynchronizerZip.AddToZip(realpath, syncsourcename, syncfilename, true);
                    }

                }
                catch (Exception ex)
                {
                    backupFailed = true;
                    SybeNix.Utility.WriteLogFile((ex.Message), ConfigSettings.SycnLogPath);
                }
                finally
                {
                    File.Delete(realpath + syncfilename);
                }

                if (backupFailed)
                    MessageBox.Show("Jot Ship database backup has failed. \n \n Please find the error in the log folder : \n \n  " + ConfigSettings.SycnLogPath + " \n \n Please contact Jot Support team for further instructions.");
                else
                    MessageBox.Show("Jot Ship database backup has been taken successfully. \n \n You can find the backup at : \n \n  " + realpath + filename.Replace(".bak", ".rar") + " \n  " + realpath + syncfilename.Replace(".bak", ".rar") + " \n \n Please contact Jot Support team for further instructions.");
            }
        }

        /// <summary>
        /// Adds AppPath to the executable's config file when ConvertStringToNull gives null for it.
        /// The file is saved in Modified mode, then the appSettings section is refreshed so later
        /// reads in this process see the new value.
        /// </summary>
        private void CheckforNewAppSettings()
        {
            // open my exe as a configuration file, then save it
            if (SybeNix.Utility.ConvertStringToNull(ConfigurationManager.AppSettings["AppPath"]) == null)
            {
                System.Configuration.Configuration config =
                       ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);

                config.AppSettings.Settings.Add("AppPath", "C:\\JotApps\\Apps");
                config.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("appSettings");
            }
        }
    }
}
