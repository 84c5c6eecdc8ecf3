/*
 * Builds outgoing synchronization packets for each vessel and mails them. ExportPacket walks the
 * vessels to sync. For each one it first calls CheckLast7DaysRecordStatus to resend earlier or
 * missing packets. It then writes pending sync-table rows into a delimited text file, compresses
 * it to a .RAR archive, and adds attachments and update archives, opening extra packets when size
 * limits are exceeded. Finally it mails everything through Outlook interop or the MailApi, moves
 * the sent files and archives the row IDs. All methods share static state, which ExportPacket
 * resets per vessel, so calls must not overlap and every helper relies on ExportPacket having
 * loaded ConfigSettings, LogFilePath and the size limits first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SybeNix
{
    /// <summary>
    /// Static export engine; every member is static and the per-run state lives in the fields
    /// below, so one export must finish before another starts.
    /// </summary>
    public class SynchExport
    {

        #region Variables

        /// <summary>
        /// Per-company settings loaded at the start of ExportPacket; the helpers read export,
        /// sent-out, log and update-archive paths from it.
        /// </summary>
        static SynchConfigSettings ConfigSettings;
        /// <summary>
        /// File names queued for the next mail. Packet archives are relative to the export folder,
        /// and update archive names are resolved against OfficeAppPath by SendMail. SendMail sends
        /// one mail per entry, and TakeFileBackUp moves the entries afterwards.
        /// </summary>
        private static ArrayList PacketAttachments = new ArrayList();
        /// <summary>
        /// Single-entry list holding the name of an oversized attachment, passed to DataHelper when
        /// a support notice is queued.
        /// </summary>
        private static ArrayList PacketAttachments_Mail = new ArrayList();
        /// <summary>
        /// Names of every packet queued during one ExportPacket call, one per line; it is cleared
        /// only at the start of ExportPacket and is that method's return value.
        /// </summary>
        private static StringBuilder SentFiles = new StringBuilder();
        /// <summary>
        /// Comma-terminated sync-table row IDs for the packet being built, e.g. "5,9,". The same
        /// instance is stored as a value in PacketDataIDs, so later appends are visible through the
        /// dictionary when records are archived.
        /// </summary>
        private static StringBuilder DataPacketIds = new StringBuilder();
        /// <summary>
        /// PK_FieldVALUES of rows whose Table_Name is SQL_STATEMENT, comma-terminated and closed
        /// with "-1" before archiving.
        /// </summary>
        private static StringBuilder SQL_SatatementID = new StringBuilder();
        private static string LogFilePath = "";
        /// <summary>
        /// Taken from each vessel row's EMAIL_ENABLED column; on the office side mail is sent only
        /// when it equals "1".
        /// </summary>
        private static string IsEmailEnabled = "1";
        /// <summary>
        /// Limit in KB for a packet archive plus the attachment being added; sizes are compared as
        /// byte length divided by 1024 with integer truncation.
        /// </summary>
        private static long MaxFileSize;
        /// <summary>
        /// Limit in KB for a single attachment; attachments at or above it are never zipped.
        /// </summary>
        private static long MaxSingleFileSize;
        /// <summary>
        /// Maps a packet name to the ID builder of the rows it carries. SendPacketByEmail mails
        /// only when this map has at least one entry, and ArchiveDataSycnhRecords receives it after
        /// sending.
        /// </summary>
        private static Dictionary<string, StringBuilder> PacketDataIDs = new Dictionary<string, StringBuilder>();
        /// <summary>
        /// Same mapping for overflow packets that CheckForAttachments opens when a sync-table
        /// attachment does not fit into the current archive.
        /// </summary>
        private static Dictionary<string, StringBuilder> PacketDataIDs_New = new Dictionary<string, StringBuilder>();
        /// <summary>
        /// Packet name recorded by INSERT_PACKET_STATUS after a successful Outlook send;
        /// SendPacketByEmail sets it and SendMail may overwrite it per attachment.
        /// </summary>
        private static string Packet_Name = null;
        /// <summary>
        /// True while the current packet's ID builder has not yet been registered in PacketDataIDs.
        /// CheckForAttachments adds the entry once and then clears the flag, because Dictionary.Add
        /// throws on a duplicate key.
        /// </summary>
        private static bool IsNewPacket = true;
        /// <summary>
        /// Client name from the vessel row's COMPANY_NAME column, used in the support notice for
        /// oversized attachments.
        /// </summary>
        private static string Clint_Name = "";
        #endregion

        #region Export Packet

        /// <summary>
        /// Method to Export Packet based on Vessel id
        /// </summary>
        /// <param name="Company_ID"></param>
        /// <returns></returns>
        public static string ExportPacket(int Company_ID, MailApi MailApi, int IsManualExport)
        {
            // Per-vessel values read from the vessel row inside the loop; Vessel_Id is reset to
            // null after each vessel.
            string short_Code = null;
            string Vessel_Id = null;
            string Company_Short_Name = null;
            int PacketId = 0;
            string packet_name = "";
            // Fresh dictionaries for this run; inside the loop they are only cleared, so the
            // instances created here are reused for every vessel.
            PacketDataIDs = new Dictionary<string, StringBuilder>();
            PacketDataIDs_New = new Dictionary<string, StringBuilder>();
            // Loads the configuration for Company_ID. It must precede the path and size reads
            // below and every helper call.
            ConfigSettings = new SynchConfigSettings(Company_ID);

            string FilePath = ConfigSettings.SycnExportPath;
            string BackupPath = ConfigSettings.SycnExportPathSentOut;
            string LogPath = ConfigSettings.SycnLogPath;

            // Both limits are in KB, matching the Length / 1024 comparisons in the attachment
            // methods.
            MaxFileSize = ConfigSettings.SycnExportMailSize;
            MaxSingleFileSize = ConfigSettings.SycnExportFileSize;

            string Vesselname = "";
            LogFilePath = ConfigSettings.SycnLogPath;
            // Cleared once per run, so the returned list covers packets from all vessels,
            // including resent ones.
            SentFiles.Clear();
            Utility.WriteLogFile("Export Started - reading configuration setting  ", LogFilePath);

            try
            {
                DataTable dtCompanyinfo = DataHelper.Get_CompanyInfo(Company_ID);

                // Each row describes one vessel: name, short code, company names, email flag, mail
                // address and manual-export flag.
                DataTable dt = DataHelper.Get_VesselsToSync();
                FileStream fileStream = null;
                Utility.WriteLogFile("Reading Company and Vessel Data  ", LogFilePath);
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {

                        Vesselname = dr["VESSEL_NAME"].ToString();
                        short_Code = dr["SHORT_NAME"].ToString();
                        Vessel_Id = dr["Vessel_ID"].ToString();
                        Company_Short_Name = Convert.ToString(dr["COMPANY_SHORT_NAME"]);
                        Clint_Name = Convert.ToString(dr["COMPANY_NAME"]);
                        PacketId = 0;
                        IsEmailEnabled = dr["EMAIL_ENABLED"].ToString();

                        // The caller's IsManualExport is replaced for each vessel by its
                        // Sync_IsManualExport column, and that value selects the mail body and the
                        // sending path.
                        IsManualExport = Utility.ConvertToInteger(dr["Sync_IsManualExport"]);
                        DataTable dtVesselCheck = new DataTable();
                        // The office side identifies the vessel by company short name and the
                        // vessel side by its own short code. If IsOffice returns neither 1 nor 0,
                        // dtVesselCheck stays an empty table and the resend check runs.
                        if (Utility.IsOffice() == 1)
                            dtVesselCheck = DataHelper.CheckExecutetionCondition(Vessel_Id, Company_Short_Name);
                        else if (Utility.IsOffice() == 0)
                            dtVesselCheck = DataHelper.CheckExecutetionCondition(Vessel_Id, short_Code);
                        // Resends of earlier and missing packets run only when the
                        // execution-condition query returns no rows.
                        if (dtVesselCheck.Rows.Count == 0)
                        {
                            CheckLast7DaysRecordStatus(Vessel_Id, Company_ID, short_Code, Company_Short_Name, FilePath, Utility.ConvertStringToNull(dr["Vessel_email"]), Vesselname, MailApi, IsManualExport);
                        }
                        try
                        {
                            // Reset the shared per-packet state before building this vessel's
                            // packet, because CheckLast7DaysRecordStatus above may have left names
                            // and IDs in it.
                            PacketAttachments.Clear();
                            DataPacketIds.Clear();
                            PacketDataIDs.Clear();
                            SQL_SatatementID.Clear();
                            PacketDataIDs_New.Clear();
                            // Pending sync rows for this vessel; each supplies one record of the
                            // packet text.
                            DataTable dtData = DataHelper.Get_DataFromDataSynchTable(Vessel_Id);
                            Utility.WriteLogFile("Reading synch table data  ", LogFilePath);

                            // The packet name is fetched even when there is no data, because the
                            // vessel side still needs it below for result files. PacketId is
                            // filled by ref and may be incremented later when attachments overflow
                            // into new packets.
                            packet_name = DataHelper.Get_PacketNamebasedonVesselAndCompany(ref PacketId, short_Code, Convert.ToInt32(Vessel_Id), Company_Short_Name);
                            if (dtData.Rows.Count > 0)
                            {
                                Utility.WriteLogFile("Preparing Packet Name on Vessel name  ", LogFilePath);
                                StringBuilder stringBuilder = new StringBuilder();
                                // FileMode.Create truncates an existing text file with the same
                                // packet name.
                                fileStream = new FileStream(Path.Combine(FilePath, packet_name) + ".txt", FileMode.Create);

                                // Header marker at the very start of the packet text, ahead of the
                                // first record.
                                stringBuilder.Append("$$packet~~metadata$$");

                                Utility.WriteLogFile("Preparing Packet Data   ", LogFilePath);
                                foreach (DataRow dataRow in dtData.Rows)
                                {
                                    try
                                    {
                                        // Record layout is
                                        // Table_Name~~~PK_FieldNAMES~~~PK_FieldVALUES~~~Data_Details,
                                        // terminated by ~^#~. For example, table "T", names "A",
                                        // values "1" and details "x" give "T~~~A~~~1~~~x~^#~".
                                        stringBuilder.Append(Convert.ToString(dataRow["Table_Name"]) + "~~~" + Convert.ToString(dataRow["PK_FieldNAMES"]) + "~~~" + Convert.ToString(dataRow["PK_FieldVALUES"]) + "~~~" + Convert.ToString(dataRow["Data_Details"]) + "~^#~");
                                        // Each row ID gets a trailing comma, so rows 5 and 9
                                        // produce "5,9,".
                                        DataPacketIds.Append(dataRow["ID"].ToString() + ",");
                                        if (Utility.ConvertStringToNull(dataRow["Table_Name"]) == "SQL_STATEMENT")
                                            SQL_SatatementID.Append(dataRow["PK_FieldVALUES"].ToString() + ",");
                                    }
                                    catch (Exception ex)
                                    {
                                        // A row that throws is logged and the loop continues with
                                        // the next row, so one bad row does not stop the packet.
                                        Utility.WriteLogFile("Error at creating data packet : " + ex.Message + " Trace :: " + ex.StackTrace, LogPath);
                                    }
                                }
                                Utility.WriteLogFile("Packet Data ready  ", LogFilePath);
                                // Disposing the writer also closes fileStream, which is required
                                // before Utility.Compress reads the text file.
                                using (TextWriter tw = new StreamWriter(fileStream))
                                {

                                    Utility.WriteLogFile("Content writing to file  ", LogFilePath);
                                    tw.WriteLine(stringBuilder.ToString());

                                    tw.Flush();
                                    tw.Close();

                                }
                                // The text file is compressed first. CreateZipFile below then
                                // deletes any existing .RAR and builds the archive, and every
                                // later AddToZip call targets this packet name.
                                Utility.Compress(Path.Combine(FilePath, packet_name) + ".txt");
                                PacketAttachments.Add(packet_name + ".RAR");
                                // Stores the same DataPacketIds instance, so IDs appended later by
                                // CheckForAttachments or CheckForApplicationUpdates are archived
                                // with this packet.
                                PacketDataIDs.Add(packet_name, DataPacketIds);
                                SentFiles.Append(packet_name + ".RAR" + Environment.NewLine);
                                CreateZipFile(FilePath, FilePath, packet_name);
                                // The entry for this packet already exists, so CheckForAttachments
                                // must not add it again.
                                IsNewPacket = false;
                                string[] Files = Directory.GetFiles(FilePath, "*.txt");

                                // If packet created add attachments.
                                CheckForAttachments(Vessel_Id, Company_ID, packet_name, ref PacketId, short_Code, Company_Short_Name, FilePath);

                                // Check for applicatio Update
                                if (Utility.IsOffice() == 1)
                                {

                                    // Office only: queues the update archives requested for this
                                    // vessel into PacketAttachments and appends their row IDs to
                                    // DataPacketIds.
                                    if (CheckForApplicationUpdates(Vessel_Id, packet_name, FilePath))
                                    {
                                        DirectoryInfo directory = new DirectoryInfo(ConfigSettings.OfficeAppPath);
                                        foreach (FileInfo fi in directory.GetFiles())
                                        {
                                        }
                                    }
                                }
                                try
                                {
                                    Utility.WriteLogFile("Email Sending Started -  ", LogFilePath);
                                    if (Utility.IsOffice() == 0)
                                    {
                                        // Vessel side only: retries attachments the office has not
                                        // received, adding them to this packet or to new ones.
                                        CheckForNotReceivedAttachments(Vessel_Id, Company_ID, packet_name, ref PacketId, short_Code, Company_Short_Name, FilePath);
                                    }

                                    // Mails the packet and everything queued with it, then moves
                                    // the queued files to the sent-out folder. An exception skips
                                    // the move, but the archiving below still runs.
                                    SendPacketByEmail(Vessel_Id, packet_name, Company_Short_Name, FilePath, Utility.ConvertStringToNull(dr["Vessel_email"]), Vesselname, MailApi, IsManualExport);
                                    TakeFileBackUp(PacketAttachments, FilePath, ConfigSettings.SycnExportPathSentOut);


                                }
                                catch (Exception ex)
                                {
                                    Utility.WriteLogFile("Email Sending Failed -  " + ex.Message, LogFilePath);
                                }

                                // "-1" closes both comma lists with a value, e.g. "5,9,-1". With
                                // no SQL rows, SQL_SatatementID becomes just "-1".
                                DataPacketIds.Append("-1");
                                SQL_SatatementID.Append("-1");


                                // Receives both dictionaries and PacketId as possibly incremented
                                // by the attachment methods.
                                DataHelper.ArchiveDataSycnhRecords(PacketDataIDs, Vessel_Id, PacketId.ToString(), SQL_SatatementID.ToString(), PacketDataIDs_New);

                            }
                            else
                            {
                                // No pending rows: only the vessel side acts, and only when result
                                // files exist to send.
                                if (Utility.IsOffice() == 0)
                                {

                                    // Builds the packet archive under the fetched name, then
                                    // CheckforDataResultFiles moves files into it. The packet is
                                    // mailed only when at least one file was added.
                                    CreateZipFile(FilePath, FilePath, packet_name);
                                    if (CheckforDataResultFiles(FilePath, packet_name) != 0)
                                    {
                                        PacketAttachments.Add(packet_name + ".RAR");
                                        // DataPacketIds is empty here, but the entry makes
                                        // PacketDataIDs non-empty, which SendPacketByEmail
                                        // requires before mailing.
                                        PacketDataIDs.Add(packet_name, DataPacketIds);
                                        SentFiles.Append(packet_name + ".RAR" + Environment.NewLine);

                                        IsNewPacket = false;
                                        SendPacketByEmail(Vessel_Id, packet_name, Company_Short_Name, FilePath, Utility.ConvertStringToNull(dr["Vessel_email"]), Vesselname, MailApi, IsManualExport);


                                    }
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures after the resend step end this vessel's export only. The
                            // next vessel still runs, and nothing from this vessel is archived if
                            // the failure came before ArchiveDataSycnhRecords.
                            Utility.WriteLogFile("Export Failed-  " + ex.Message, LogFilePath);
                        }

                    }
                    catch (Exception ex)
                    {
                        // Catches failures reading the vessel row or running the resend step; the
                        // loop moves on to the next vessel.
                        Utility.WriteLogFile("Vessel and Company data not matching- " + ex.Message, LogFilePath);
                    }
                    Vessel_Id = null;

                }
            }
            catch (Exception)
            {
                // Reached only when reading the vessel list itself fails; the update archives
                // below are still deleted.
                Utility.WriteLogFile("Reading Company and Vessel Data failed  ", LogFilePath);
            }

            // Office only: removes the update archives from OfficeAppPath after all vessels have
            // been processed; File.Delete does nothing when a file is absent.
            if (Utility.IsOffice() == 1)
            {
                File.Delete(Path.Combine(ConfigSettings.OfficeAppPath, ConfigSettings.SynchUpgradeFile + ".rar"));
                File.Delete(Path.Combine(ConfigSettings.OfficeAppPath, ConfigSettings.ShipAppUpgradeFile + ".rar"));
                File.Delete(Path.Combine(ConfigSettings.OfficeAppPath, ConfigSettings.AppPatch + ".rar"));
                File.Delete(Path.Combine(ConfigSettings.OfficeAppPath, ConfigSettings.DBASSEMBLY + ".rar"));
            }
            // One packet file name per line, covering new, overflow and resent packets from every
            // vessel.
            return SentFiles.ToString();
        }
        #endregion

        /// <summary>
        /// Method to Resend data packet based on existing missing packet folder and Attchment folder
        /// </summary>
        /// <param name="Vessel_Id"></param>
        /// <param name="Company_ID"></param>
        /// <param name="short_Code"></param>
        /// <param name="Company_Short_Name"></param>
        /// <param name="FilePath"></param>
        /// <param name="Vessel_Email"></param>
        /// <param name="Vessel_Name"></param>
        public static void CheckLast7DaysRecordStatus(string Vessel_Id, int Company_ID, string short_Code, string Company_Short_Name, string FilePath, string Vessel_Email, string Vessel_Name, MailApi Mailapi, int IsManualExport)
        {
            // The whole method shares one try; any exception, including one rethrown by
            // SendPacketByEmail, stops the remaining resends and is logged to the configured log
            // path.
            try
            {
                // Local packet counter starting at 0, passed by ref to the attachment methods when
                // a missing packet is rebuilt.
                int PacketId = 0;
                FileStream fileStream = null;
                DataTable dt = new DataTable();
                // Uses the same lookup key as ExportPacket: company short name on the office side,
                // vessel short code on the vessel side.
                if (Utility.IsOffice() == 1)
                    dt = DataHelper.CheckLast7DaysRecordStatus(Vessel_Id, Company_Short_Name);
                else if (Utility.IsOffice() == 0)
                    dt = DataHelper.CheckLast7DaysRecordStatus(Vessel_Id, short_Code);
                // First pass: each row names an earlier packet, including its extension, that is
                // to be mailed again.
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Cleared per packet so each mail carries one packet. DataPacketIds is not
                        // cleared here, so IDs accumulate across these packets until ExportPacket
                        // clears it.
                        PacketAttachments.Clear();
                        PacketDataIDs.Clear();
                        string packet_name = dr["Packet_Name"].ToString();
                        // A packet still in the export folder is sent from there; otherwise it is
                        // assumed to have been moved to the Sent subfolder.
                        if (File.Exists(Path.Combine(FilePath, packet_name)))
                        {
                            PacketAttachments.Add(packet_name);
                            // IDs arrive as one comma-separated string, and each gets a trailing
                            // comma as in ExportPacket.
                            string IDString = DataHelper.CheckPacketSyncTable(packet_name);
                            string[] ids = IDString.Split(',');
                            foreach (string id in ids)
                            {
                                DataPacketIds.Append(id.ToString() + ",");

                            }
                            // PacketDataIDs was cleared above, so this Add never meets a duplicate
                            // key within one packet.
                            PacketDataIDs.Add(packet_name, DataPacketIds);
                            SentFiles.Append(packet_name + Environment.NewLine);
                            SendPacketByEmail(Vessel_Id, packet_name, Company_Short_Name, FilePath, Vessel_Email, Vessel_Name, Mailapi, IsManualExport);
                        }
                        else
                        {
                            PacketAttachments.Add(packet_name);
                            string IDString = DataHelper.CheckPacketSyncTable(packet_name);
                            string[] ids = IDString.Split(',');
                            foreach (string id in ids)
                            {
                                DataPacketIds.Append(id.ToString() + ",");

                            }
                            PacketDataIDs.Add(packet_name, DataPacketIds);
                            SentFiles.Append(packet_name + Environment.NewLine);
                            // Sends from FilePath\Sent; SendMail attaches Path.Combine of that
                            // folder and the packet name.
                            SendPacketByEmail(Vessel_Id, packet_name, Company_Short_Name, FilePath + "\\Sent", Vessel_Email, Vessel_Name, Mailapi, IsManualExport);
                        }
                        // Runs only after SendPacketByEmail returns normally; an exception there
                        // jumps to the outer catch and skips all remaining packets.
                        DataHelper.UPDATE_PACKET_STATUS(Vessel_Id, packet_name);

                    }

                }

                // Second pass: gaps in the packet numbering over the same period, looked up with
                // both short names and the office flag.
                DataTable missingPacketTable = DataHelper.CheckLast7DaysMissingNum(Vessel_Id, short_Code, Company_Short_Name, Utility.IsOffice());
                if (missingPacketTable.Rows.Count > 0)
                {
                    foreach (DataRow dr in missingPacketTable.Rows)
                    {
                        PacketAttachments.Clear();
                        PacketDataIDs.Clear();
                        string packet_name = dr["Missing_num"].ToString();
                        // Rows with an empty Missing_num are ignored.
                        if (packet_name != "")
                        {
                            string DataResult = DataHelper.CheckPacketStatusInSyncTable(packet_name);
                            // "EXIST" from the status check means the packet is already recorded
                            // in the sync table, so it is skipped.
                            if (DataResult == "EXIST")
                            {
                                continue;
                            }
                            // Same two-location lookup as the first pass: export folder first,
                            // then the Sent subfolder.
                            if (File.Exists(Path.Combine(FilePath, packet_name)))
                            {
                                PacketAttachments.Add(packet_name);
                                string IDString = DataHelper.CheckPacketSyncTable(packet_name);
                                string[] ids = IDString.Split(',');
                                foreach (string id in ids)
                                {
                                    DataPacketIds.Append(id.ToString() + ",");

                                }
                                PacketDataIDs.Add(packet_name, DataPacketIds);
                                SentFiles.Append(packet_name + Environment.NewLine);
                                SendPacketByEmail(Vessel_Id, packet_name, Company_Short_Name, FilePath, Vessel_Email, Vessel_Name, Mailapi, IsManualExport);
                            }
                            else if (File.Exists(Path.Combine(FilePath + "\\Sent", packet_name)))
                            {
                                PacketAttachments.Add(packet_name);
                                string IDString = DataHelper.CheckPacketSyncTable(packet_name);
                                string[] ids = IDString.Split(',');
                                foreach (string id in ids)
                                {
                                    DataPacketIds.Append(id.ToString() + ",");

                                }
                                PacketDataIDs.Add(packet_name, DataPacketIds);
                                SentFiles.Append(packet_name + Environment.NewLine);
                                SendPacketByEmail(Vessel_Id, packet_name, Company_Short_Name, FilePath + "\\Sent", Vessel_Email, Vessel_Name, Mailapi, IsManualExport);
                            }

                            else
                            {
                                // Neither file exists, so the packet is rebuilt from its sync
                                // rows; an empty ID string means there is nothing to rebuild.
                                string ExportFailPackeid = DataHelper.CheckPacketSyncTable(packet_name);
                                if (ExportFailPackeid != "")
                                {
                                    // Drops the extension so ".txt" and ".RAR" can be appended
                                    // below; "ABC_12.RAR" becomes "ABC_12".
                                    packet_name = packet_name.Replace(".RAR", "");
                                    DataTable dtData = DataHelper.Get_DataFromDataSynchTableById(ExportFailPackeid);
                                    Utility.WriteLogFile("Reading synch table data  ", LogFilePath);

                                    if (dtData.Rows.Count > 0)
                                    {
                                        Utility.WriteLogFile("Preparing Packet Name on Vessel name  ", LogFilePath);
                                        StringBuilder stringBuilder = new StringBuilder();
                                        // Rebuilt with the same header and record layout as
                                        // ExportPacket, so the receiver reads it like a fresh
                                        // packet.
                                        fileStream = new FileStream(Path.Combine(FilePath, packet_name) + ".txt", FileMode.Create);

                                        stringBuilder.Append("$$packet~~metadata$$");
                                        Utility.WriteLogFile("Preparing Packet Data   ", LogFilePath);
                                        foreach (DataRow dataRow in dtData.Rows)
                                        {
                                            try
                                            {
                                                stringBuilder.Append(Convert.ToString(dataRow["Table_Name"]) + "~~~" + Convert.ToString(dataRow["PK_FieldNAMES"]) + "~~~" + Convert.ToString(dataRow["PK_FieldVALUES"]) + "~~~" + Convert.ToString(dataRow["Data_Details"]) + "~^#~");
                                                DataPacketIds.Append(dataRow["ID"].ToString() + ",");
                                                if (Utility.ConvertStringToNull(dataRow["Table_Name"]) == "SQL_STATEMENT")
                                                    SQL_SatatementID.Append(dataRow["PK_FieldVALUES"].ToString() + ",");
                                            }
                                            catch (Exception ex)
                                            {
                                                Utility.WriteLogFile("Error at creating data packet : " + ex.Message + " Trace :: " + ex.StackTrace, ConfigSettings.SycnLogPath);
                                            }
                                        }
                                        Utility.WriteLogFile("Packet Data ready  ", LogFilePath);
                                        using (TextWriter tw = new StreamWriter(fileStream))
                                        {

                                            Utility.WriteLogFile("Content writing to file  ", LogFilePath);
                                            tw.WriteLine(stringBuilder.ToString());

                                            tw.Flush();
                                            tw.Close();

                                        }


                                        Utility.Compress(Path.Combine(FilePath, packet_name) + ".txt");
                                        PacketAttachments.Add(packet_name + ".RAR");
                                        // Registers the rebuilt packet's IDs; PacketDataIDs was
                                        // cleared at the top of this iteration.
                                        PacketDataIDs.Add(packet_name, DataPacketIds);
                                        SentFiles.Append(packet_name + ".RAR" + Environment.NewLine);
                                        CreateZipFile(FilePath, FilePath, packet_name);
                                        IsNewPacket = false;
                                        // If packet created add attachments.
                                        CheckForAttachments(Vessel_Id, Company_ID, packet_name, ref PacketId, short_Code, Company_Short_Name, FilePath);

                                        // Check for applicatio Update
                                        if (Utility.IsOffice() == 1)
                                        {

                                            if (CheckForApplicationUpdates(Vessel_Id, packet_name, FilePath))
                                            {
                                                DirectoryInfo directory = new DirectoryInfo(ConfigSettings.OfficeAppPath);
                                                foreach (FileInfo fi in directory.GetFiles())
                                                {
                                                }
                                            }
                                        }
                                        // Vessel side: adds DbScript result files and requested
                                        // log files to the rebuilt archive. A failure is logged,
                                        // and sending continues.
                                        if (Utility.IsOffice() == 0)
                                        {
                                            try
                                            {
                                                Utility.WriteLogFile("Check for Data ResultFiles -  ", LogFilePath);
                                                CheckforDataResultFiles(FilePath, packet_name);
                                                Utility.WriteLogFile("Check For Log File Request -  ", LogFilePath);
                                                CheckForLogFileRequest(FilePath, packet_name, Vessel_Id);

                                            }
                                            catch
                                            {
                                                Utility.WriteLogFile("SQL Data result / Log file request - failed  ", LogFilePath);
                                            }
                                        }
                                        try
                                        {
                                            Utility.WriteLogFile("Email Sending Started -  ", LogFilePath);
                                            if (Utility.IsOffice() == 0)
                                            {
                                                CheckForNotReceivedAttachments(Vessel_Id, Company_ID, packet_name, ref PacketId, short_Code, Company_Short_Name, FilePath);
                                            }
                                            // The extension is added back so the body and the
                                            // status record use the full archive name.
                                            SendPacketByEmail(Vessel_Id, packet_name + ".RAR", Company_Short_Name, FilePath, Vessel_Email, Vessel_Name, Mailapi, IsManualExport);
                                            // Moves the mailed files to the sent-out folder so the
                                            // next resend finds them under Sent rather than the
                                            // export folder.
                                            TakeFileBackUp(PacketAttachments, FilePath, ConfigSettings.SycnExportPathSentOut);

                                        }
                                        catch (Exception ex)
                                        {
                                            Utility.WriteLogFile("Email Sending Failed -  " + ex.Message, LogFilePath);
                                        }
                                    }
                                }
                            }
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                Utility.WriteLogFile("Error at Sending Missing data packet : " + ex.Message + " Trace :: " + ex.StackTrace, ConfigSettings.SycnLogPath);
            }

        }

        #region Check For Attachments

        /// <summary>
        ///  Method to check for attachments
        /// </summary>
        public static void CheckForNotReceivedAttachments(string VslID, int Company_ID, string filePath, ref int PacktId, string VslShortCode, string SyncPackCompName, string FilePath)
        {
            // Rows describe attachments reported as not received, each with a file name, path
            // parts, a location flag and a GUID.
            DataTable dt = DataHelper.Get_SynchNotsyncAttachments(VslID);
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    Utility.WriteLogFile(dt.Rows.Count + " - attachments found to sent ", LogFilePath);
                    string attachmentFilePath = "";
                    string filePth = "";

                    try
                    {
                        // Server_or_Email_PC "1" joins App_Path and Ship_Path, and "2" uses
                        // Ship_Path alone. Any other value leaves filePth empty, so FILE_NAME is
                        // resolved relative to the working directory.
                        if (dr["Server_or_Email_PC"].ToString() == "1")
                        {
                            filePth = dr["App_Path"].ToString() + "\\" + dr["Ship_Path"].ToString();
                        }
                        if (dr["Server_or_Email_PC"].ToString() == "2")
                        {
                            filePth = dr["Ship_Path"].ToString();
                        }

                        Utility.WriteLogFile("using Serivce", LogFilePath);
                        attachmentFilePath = Path.Combine((filePth), dr["FILE_NAME"].ToString());

                        // filePath is the current packet base name and FilePath the export folder.
                        // Reading Length on a missing file throws FileNotFoundException, which the
                        // catch below logs before moving on.
                        FileInfo finfo = new FileInfo(Path.Combine(FilePath, filePath + ".rar"));
                        FileInfo transferFileFinfo = new FileInfo(attachmentFilePath);
                        Utility.WriteLogFile("file " + attachmentFilePath, LogFilePath);
                        Utility.WriteLogFile("file Size " + transferFileFinfo.Length / 1024, LogFilePath);
                        // Worked case with MaxSingleFileSize 5000 and MaxFileSize 8000: an archive
                        // of 3000 KB plus a 4000 KB file totals 7000 KB and is added. With a 6000
                        // KB archive, 10000 KB does not fit, but 4000 KB alone does, so a new
                        // packet is opened. A 6000 KB file is skipped.
                        if ((transferFileFinfo.Length / 1024) < MaxSingleFileSize)
                        {
                            Utility.WriteLogFile("MaxSingleFileSize " + MaxSingleFileSize, LogFilePath);
                            if (((finfo.Length + transferFileFinfo.Length) / 1024) < MaxFileSize)
                            {
                                Utility.WriteLogFile("MaxSingleFileSize " + MaxFileSize, LogFilePath);
                                SynchronizerZip.AddToZip(FilePath, filePath, attachmentFilePath);


                                // Marks the attachment as sent inside this packet, keyed by its
                                // GUID.
                                DataHelper.UPDATE_NOT_RCVD_ATTACH_STATUS(filePath + ".RAR", VslID, dr["GUID"].ToString());

                            }
                            else if ((transferFileFinfo.Length / 1024) < MaxFileSize)
                            {
                                Utility.WriteLogFile("else  " + MaxFileSize, LogFilePath);
                                // PacktId is shared with the caller by ref, so the incremented
                                // value flows back into ExportPacket's PacketId and its archiving
                                // call.
                                PacktId = PacktId + 1;
                                Utility.WriteLogFile("Preparing new packet -due to large file size " + attachmentFilePath, LogFilePath);
                                // filePath now names the new packet, so later attachments in this
                                // loop are measured against and added to it.
                                filePath = DataHelper.Get_PacketNamebasedonVesselAndCompany(ref PacktId, VslShortCode, Convert.ToInt32(VslID), SyncPackCompName);
                                // An empty text file is created, and its handle is closed at once
                                // by the using block, before the archive is built under the new
                                // name.
                                using (File.Create(Path.Combine(FilePath, filePath) + ".txt")) { };
                                // A new builder replaces DataPacketIds; the old instance stays
                                // referenced from PacketDataIDs, and the new one is not registered
                                // here.
                                DataPacketIds = new StringBuilder();
                                CreateZipFile(FilePath, FilePath, filePath);
                                SynchronizerZip.AddToZip(FilePath, filePath, attachmentFilePath);

                                // The overflow archive is queued for mail and listed in SentFiles.
                                PacketAttachments.Add(filePath + ".RAR");
                                SentFiles.Append(filePath + ".RAR" + Environment.NewLine);
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        Utility.WriteLogFile("Export Failed For Not Received Attachments -  " + ex.Message, LogFilePath);
                    }
                }
            }
        }
        /// <summary>
        /// Method to check for attachments.
        /// </summary>
        /// <param name="VslID"></param>
        private static void CheckForAttachments(string VslID, int Company_ID, string filePath, ref int PacktId, string VslShortCode, string SyncPackCompName, string FilePath)
        {
            try
            {
                // Working copy of the packet name, reassigned when an oversized attachment is
                // reported.
                string filePath2 = filePath.ToString();
                DataTable dt = DataHelper.Get_SynchAttachments(VslID);
                // Folder rules map a VARIABLE prefix such as "XYZ_" to a folder in VARIABLE_VALUE;
                // attachment paths are built from them below.
                DataTable dtFolderCode = DataHelper.Get_AttachmentsRules(Company_ID, Utility.ConvertToInteger(ConfigSettings.OfficeAttachment));

                // Office side first sends files listed in the sync-files table for this vessel,
                // all from the folder under the 'FBK_' rule.
                if (Utility.IsOffice() == 1)
                {
                    DataTable dtOfficeAttachments = DataHelper.GetFilefromsynchFilesTable(VslID);
                    if (dtOfficeAttachments.Rows.Count > 0)
                    {
                        string attachmentFilePath = "";
                        foreach (DataRow dr in dtOfficeAttachments.Rows)
                        {
                            try
                            {
                                // Select returns matching rule rows, and [0] throws when no 'FBK_'
                                // rule exists. That is caught per row, so each such file is logged
                                // and skipped.
                                string attchmentFullPath = dtFolderCode.Select(" VARIABLE='FBK_'")[0]["VARIABLE_VALUE"].ToString();
                                attachmentFilePath = Path.Combine(attchmentFullPath, dr["File_Name"].ToString());
                                FileInfo finfo = new FileInfo(Path.Combine(FilePath, filePath + ".rar"));
                                FileInfo transferFileFinfo = new FileInfo(attchmentFullPath + "\\" + dr["File_Name"].ToString());

                                Utility.WriteLogFile("file " + dr["File_Name"].ToString(), LogFilePath);
                                Utility.WriteLogFile("file Size " + transferFileFinfo.Length / 1024, LogFilePath);
                                // Same size rule as for not-received attachments: fit into the
                                // current archive, else open a new packet, else skip.
                                if ((transferFileFinfo.Length / 1024) < MaxSingleFileSize)
                                {
                                    Utility.WriteLogFile("MaxSingleFileSize " + MaxSingleFileSize, LogFilePath);
                                    if (((finfo.Length + transferFileFinfo.Length) / 1024) < MaxFileSize)
                                    {
                                        Utility.WriteLogFile("MaxSingleFileSize " + MaxFileSize, LogFilePath);
                                        SynchronizerZip.AddToZip(FilePath, filePath, attachmentFilePath);
                                        // Marks the file as synced to this ship once it is zipped.
                                        DataHelper.UpdateSyncFileAndSyncToShip(dr["GUID"].ToString(), dr["VESSEL_ID"].ToString());

                                    }
                                    else if (transferFileFinfo.Length / 1024 < MaxFileSize)
                                    {
                                        Utility.WriteLogFile("else  " + MaxFileSize, LogFilePath);
                                        PacktId = PacktId + 1;
                                        Utility.WriteLogFile("Preparing new packet -due to large file size " + attachmentFilePath, LogFilePath);
                                        filePath = DataHelper.Get_PacketNamebasedonVesselAndCompany(ref PacktId, VslShortCode, Convert.ToInt32(VslID), SyncPackCompName);
                                        using (File.Create(Path.Combine(FilePath, filePath) + ".txt")) { };
                                        // A new builder is started and IsNewPacket is set, so the
                                        // first sync-table attachment that fits below registers
                                        // this builder in PacketDataIDs.
                                        DataPacketIds = new StringBuilder();
                                        IsNewPacket = true;

                                        CreateZipFile(FilePath, FilePath, filePath);
                                        SynchronizerZip.AddToZip(FilePath, filePath, attachmentFilePath);
                                        DataHelper.UpdateSyncFileAndSyncToShip(dr["GUID"].ToString(), dr["VESSEL_ID"].ToString());
                                        PacketAttachments.Add(filePath + ".RAR");
                                        SentFiles.Append(filePath + ".RAR" + Environment.NewLine);
                                    }






                                }
                                StringBuilder sb = new StringBuilder();
                            }
                            catch (Exception)
                            {
                                Utility.WriteLogFile("Error while Adding Sync_Files Table data to packet " + attachmentFilePath, LogFilePath);
                            }
                        }

                    }
                }
                // Second part: attachments recorded as sync-table rows for this vessel.
                if (dt.Rows.Count > 0)
                {
                    Utility.WriteLogFile(dt.Rows.Count + " - attachments found to sent ", LogFilePath);
                    // With no packet name, a fresh packet is opened with an empty text file and
                    // queued before any attachment is added.
                    if (String.IsNullOrWhiteSpace(filePath))
                    {
                        filePath = DataHelper.Get_PacketNamebasedonVesselAndCompany(ref PacktId, VslShortCode, Convert.ToInt32(VslID), SyncPackCompName);
                        using (File.Create(Path.Combine(FilePath, filePath) + ".txt")) { };
                        CreateZipFile(FilePath, FilePath, filePath);
                        PacketAttachments.Add(filePath + ".RAR");
                        SentFiles.Append(filePath + ".RAR" + Environment.NewLine);
                        IsNewPacket = true;
                    }

                    foreach (DataRow dr in dt.Rows)
                    {
                        string attachmentFilePath = "";
                        try
                        {
                            // The rule is chosen by the text of Data_Details before its first
                            // underscore: "PO_123.pdf" looks up VARIABLE 'PO_'. A missing rule
                            // throws, and the attachment is skipped by the catch below.
                            string RuleFolderCode = dtFolderCode.Select(" VARIABLE='" + dr["Data_Details"].ToString().Split('_')[0] + "_'")[0]["VARIABLE_VALUE"].ToString();
                            Utility.WriteLogFile("using Serivce", LogFilePath);

                            // The attachment path is the rule folder joined with the full
                            // Data_Details value.
                            attachmentFilePath = Path.Combine(Convert.ToString(RuleFolderCode), dr["Data_Details"].ToString());

                            FileInfo finfo = new FileInfo(Path.Combine(FilePath, filePath + ".rar"));
                            FileInfo transferFileFinfo = new FileInfo(attachmentFilePath);
                            Utility.WriteLogFile("file " + attachmentFilePath, LogFilePath);
                            Utility.WriteLogFile("file Size " + transferFileFinfo.Length / 1024, LogFilePath);
                            if ((transferFileFinfo.Length / 1024) < MaxSingleFileSize)
                            {
                                Utility.WriteLogFile("MaxSingleFileSize " + MaxSingleFileSize, LogFilePath);
                                if (((finfo.Length + transferFileFinfo.Length) / 1024) < MaxFileSize)
                                {
                                    Utility.WriteLogFile("MaxSingleFileSize " + MaxFileSize, LogFilePath);
                                    SynchronizerZip.AddToZip(FilePath, filePath, attachmentFilePath);


                                    // The row ID joins the current builder. It is registered in
                                    // PacketDataIDs only when IsNewPacket is true, so a builder is
                                    // never added twice.
                                    DataPacketIds.Append(dr["ID"].ToString() + ",");
                                    // In ExportPacket the flag is already false, so the ID just
                                    // rides on the registered builder. After an overflow above it
                                    // is true, and the new packet's builder is added here once.
                                    if (IsNewPacket)
                                    {
                                        PacketDataIDs.Add(filePath, DataPacketIds);
                                        IsNewPacket = false;
                                    }

                                }
                                else if (transferFileFinfo.Length / 1024 < MaxFileSize)
                                {
                                    Utility.WriteLogFile("else  " + MaxFileSize, LogFilePath);
                                    PacktId = PacktId + 1;
                                    Utility.WriteLogFile("Preparing new packet -due to large file size " + attachmentFilePath, LogFilePath);
                                    filePath = DataHelper.Get_PacketNamebasedonVesselAndCompany(ref PacktId, VslShortCode, Convert.ToInt32(VslID), SyncPackCompName);
                                    using (File.Create(Path.Combine(FilePath, filePath) + ".txt")) { };
                                    DataPacketIds = new StringBuilder();

                                    CreateZipFile(FilePath, FilePath, filePath);
                                    SynchronizerZip.AddToZip(FilePath, filePath, attachmentFilePath);

                                    DataPacketIds.Append(dr["ID"].ToString() + ",");
                                    // Overflow packets go into PacketDataIDs_New; a duplicate name
                                    // makes Add throw, which the per-row catch logs.
                                    PacketDataIDs_New.Add(filePath, DataPacketIds);

                                    PacketAttachments.Add(filePath + ".RAR");
                                    SentFiles.Append(filePath + ".RAR" + Environment.NewLine);
                                }


                            }
                            else
                            {
                                // Office side: an attachment at or above MaxSingleFileSize
                                // triggers a support notice instead of being zipped.
                                if (Utility.IsOffice() == 1)
                                {
                                    DataTable Vesselinfo = DataHelper.GetVessel_Detail(VslID);
                                    try
                                    {
                                        string ErrorBody = "";
                                        string attachesntRole = dtFolderCode.Select(" VARIABLE='" + dr["Data_Details"].ToString().Split('_')[0] + "_'")[0]["VARIABLE_VALUE"].ToString();
                                        PacketAttachments_Mail.Clear();
                                        PacketAttachments_Mail.Add(dr["Data_Details"].ToString());
                                        // GetVessel_Detail must return a row; an empty result
                                        // throws, and the row is logged by the outer per-row
                                        // catch.
                                        VslShortCode = Vesselinfo.Rows[0]["SHORT_NAME"].ToString();
                                        string vesselname = Vesselinfo.Rows[0]["VESSEL_NAME"].ToString();
                                        filePath2 = filePath + dr["Data_Details"].ToString();
                                        // HTML body naming the client, vessel, rule folder path,
                                        // file size in KB and the allowed maximum.
                                        ErrorBody = "Dear Support team,<br/><br/>Jot Synchronizer failed to send an ATTACHMENT to relevant vessel. PLease followup with this failure, with following details:" + "<br/>" + "Client Name: " + Clint_Name + "<br/>" + "Vessel: " + vesselname + "<br/>" + "File Name/Path: " + Path.Combine(attachesntRole, dr["Data_Details"].ToString()) + "<br/>" + "File Size: " + transferFileFinfo.Length / 1024 + "<br/>" + "Max File Size allowed: " + MaxSingleFileSize + "<br/><br/>";

                                        // The notice is queued only when Check_File_Data_sync
                                        // returns false. Update_Attachment_Size runs in both
                                        // cases.
                                        if (!DataHelper.Check_File_Data_sync(PacketAttachments_Mail))
                                        {
                                            DataHelper.InsertintoMailTable("support@erp-vendor.example", null, null, "Failure to send attachment to ship/s(Data_Sync_ID: " + dr["ID"].ToString() + ")", ErrorBody, PacketAttachments_Mail, attachesntRole); DataHelper.Update_Attachment_Size(dr["ID"].ToString());

                                        }
                                        else { DataHelper.Update_Attachment_Size(dr["ID"].ToString()); }
                                    }
                                    catch (Exception ex)
                                    {
                                        Utility.WriteLogFile("Export Failed-  " + ex.Message, LogFilePath);
                                    }
                                }
                                else
                                {
                                    // Vessel side: removes the oversized row's ID from
                                    // DataPacketIds when that ID appears in any registered
                                    // packet's list.
                                    foreach (string key in PacketDataIDs.Keys)
                                    {
                                        string id = PacketDataIDs[key].ToString();
                                        if (id.EndsWith(",")) id = id.Remove(id.Length - 1);
                                        string[] ID = id.Split(',');
                                        foreach (string datasyncid in ID)
                                        {
                                            if (id.Contains(dr["ID"].ToString()))
                                            {
                                                if (datasyncid == dr["ID"].ToString())
                                                {
                                                    id.Replace(datasyncid.ToString(), "");
                                                    // The leading comma lets the first ID match too.
                                                    // "5,9,12," becomes ",5,9,12,", removing 9 gives
                                                    // ",5,12,", and dropping the first character leaves
                                                    // "5,12,".
                                                    DataPacketIds.Insert(0, ",").Replace("," + datasyncid.ToString() + ",", ",").Remove(0, 1);
                                                    Utility.WriteLogFile("Attachment packet prepration failed because of Size " + transferFileFinfo.Length / 1024, LogFilePath);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            Utility.WriteLogFile("Error while making Entry in", LogFilePath);
                        }
                    }
                }

            }
            catch (Exception)
            {
                Utility.WriteLogFile("Failed while reading Attachment from synch tables", LogFilePath);
            }
        }

        /// <summary>
        /// Method to check for application update.
        /// </summary>
        /// <param name="VslID"></param>
        private static bool CheckForApplicationUpdates(string VslID, string filePath, string FilePath)
        {
            // Returns false only when an exception stops the loop; rows already processed keep
            // their queued names and IDs.
            bool flag = true;
            try
            {
                DataTable dt = DataHelper.Get_SyncAssemblies(VslID);
                // Each row's Table_NAME selects one update archive from OfficeAppPath. DBASSEMBLY
                // is compared after ToUpper, and the other names must match exactly.
                foreach (DataRow dr in dt.Rows)
                {

                    string assemblyPath = "";
                    if (dr["Table_NAME"].ToString() == "APPASSEMBLY")
                    {
                        assemblyPath = Path.Combine(ConfigSettings.OfficeAppPath, ConfigSettings.ShipAppUpgradeFile + ".rar");
                        // Only the bare archive name is queued; SendMail recognizes these names
                        // and attaches them from OfficeAppPath instead of the export folder.
                        PacketAttachments.Add(ConfigSettings.ShipAppUpgradeFile + ".rar");
                    }
                    if (dr["Table_NAME"].ToString() == "SYNCHASSEMBLY")
                    {
                        assemblyPath = Path.Combine(ConfigSettings.OfficeAppPath, ConfigSettings.SynchUpgradeFile + ".rar");
                        PacketAttachments.Add(ConfigSettings.SynchUpgradeFile + ".rar");
                    }
                    if (dr["Table_NAME"].ToString() == "APPPATCH")
                    {
                        assemblyPath = Path.Combine(ConfigSettings.OfficeAppPath, ConfigSettings.AppPatch + ".rar");
                        PacketAttachments.Add(ConfigSettings.AppPatch + ".rar");
                    }
                    if (dr["Table_NAME"].ToString().ToUpper() == "DBASSEMBLY")
                    {
                        assemblyPath = Path.Combine(ConfigSettings.OfficeAppPath, ConfigSettings.DBASSEMBLY + ".rar");
                        PacketAttachments.Add(ConfigSettings.DBASSEMBLY + ".rar");
                    }
                    // Every row's ID is appended, including rows whose Table_NAME matched none of
                    // the four names.
                    DataPacketIds.Append(dr["ID"].ToString() + ",");
                }
            }
            catch (Exception)
            {
                flag = false;
                Utility.WriteLogFile("Failed in preparing Assemblies ", LogFilePath);
            }
            return flag;
        }


        #endregion Check For Attachments

        #region Utility Methods

        /// <summary>
        /// Moves every file in the fixed DbScript folder into the packet archive, deleting each
        /// after adding it. It returns the number moved, and 0 means nothing was added.
        /// </summary>
        private static int CheckforDataResultFiles(string FilePath, string filePath)
        {

            // The folder is created when absent so GetFiles below does not throw.
            if (!Directory.Exists("C:\\JotApps\\Apps\\DbScript"))
            {
                Directory.CreateDirectory("C:\\JotApps\\Apps\\DbScript");
            }
            int flagCount = 0;
            DirectoryInfo directory = new DirectoryInfo("C:\\JotApps\\Apps\\DbScript");

            foreach (FileInfo fi in directory.GetFiles())
            {
                SynchronizerZip.AddToZip(FilePath, filePath, fi.FullName);
                fi.Delete();
                flagCount = flagCount + 1;
            }
            return flagCount;

        }

        /// <summary>
        /// Each request's Data_Details names a log file under LogFilePath. The file is added with a
        /// .txt extension, and its request ID joins DataPacketIds.
        /// </summary>
        private static void CheckForLogFileRequest(string FilePath, string filePath, string VslID)
        {
            DataTable dt = DataHelper.ReadLogfilRequest(VslID);
            foreach (DataRow dr in dt.Rows)
            {
                SynchronizerZip.AddToZip(FilePath, filePath, LogFilePath + "\\" + Utility.ConvertStringToNull(dr["Data_Details"]) + ".txt");
                DataPacketIds.Append(dr["ID"].ToString() + ",");
            }
        }


        /// <summary>
        /// Deletes an existing archive with the same name first, so SynchronizerZip.Zip starts from
        /// scratch rather than reusing an earlier run's file.
        /// </summary>
        private static void CreateZipFile(string Src, string Dest, string FileName)
        {
            if (File.Exists(Path.Combine(Src, FileName + ".RAR")))
                File.Delete(Path.Combine(Src, FileName + ".RAR"));

            SynchronizerZip.Zip(Src, FileName);

        }
        #endregion

        #region SendEmail

        /// <summary>
        /// Chooses the body and route for the queued attachments and delegates sending; any
        /// exception is rethrown to the caller.
        /// </summary>
        private static void SendPacketByEmail(string VslID, string filePath, string SyncPackCompName, string FilePath, string VesselEmail, string vesselName, MailApi mailApi, int IsManualExport)
        {
            try
            {
                Packet_Name = filePath.ToString();
                Utility.WriteLogFile("Send PacketBy Email -  ", LogFilePath);
                string Body = "";
                // Sends only when attachments are queued and at least one packet entry exists. A
                // batch holding only update archives with no PacketDataIDs entry is not mailed.
                if (PacketAttachments.Count > 0 && PacketDataIDs.Count > 0)
                {
                    // Office side: mails the vessel from OfficeEmail, and only when the vessel
                    // row's email flag is "1".
                    if (Utility.IsOffice() == 1)
                    {
                        if (IsEmailEnabled == "1")
                        {
                            // Automatic export uses the leave-in-inbox body; manual export uses a
                            // body with step-by-step import instructions that name the archive.
                            if (IsManualExport != 1)
                            {
                                Body = "Ref: Jot Update - " + filePath + Environment.NewLine + Environment.NewLine +
                                                    "Dear Master," + Environment.NewLine + Environment.NewLine +
                                                    "Please find the latest Jot ERP update attached herewith." + Environment.NewLine +
                                                    "To import same onboard -" + Environment.NewLine + " 1) Leave this email in the INBOX of the AMOSCONNECT or OUTLOOK." + Environment.NewLine +
                                                    "2) Leave the Jot Synchronizer (blue-colored icon on the Desktop) is running." + Environment.NewLine +
                                                    Environment.NewLine + "Best Regards," + Environment.NewLine + "Jot ERP Support Team " + Environment.NewLine + "support@erp-vendor.example";


                            }
                            else
                            {
                                Body = "Ref: Jot Update - " + filePath + Environment.NewLine + Environment.NewLine +
                                                   "Dear Master," + Environment.NewLine + Environment.NewLine +
                                                   "Please find the latest Jot ERP data packet/update attached herewith. - " + Environment.NewLine + Environment.NewLine +
                                                   "To import same onboard please carryout the following only on the email computer:  " + Environment.NewLine + Environment.NewLine +
                                                   "1) Kindly save the attached data-packet " + filePath + ".rar as is, in folder C:\\JOTAPPS\\SYNC\\IMPORTS " + Environment.NewLine +
                                                   "2) Next, launch the JOT SYNCHRONIZER from the Desktop" + Environment.NewLine +
                                                   "3) In the JOT SYNCHRONIZER window, click once on button SYNC NOW." + Environment.NewLine +
                                                   "4) The Jot Synchronizer will now import this data-packet." + Environment.NewLine +
                                                   "5) Once the import is done, a message will be displayed on the IMPORT section of the Jot Synchronizer. " + Environment.NewLine +
                                                   "6) Delete this data-packet email from the INBOX of your email system." + Environment.NewLine + Environment.NewLine +
                                                  "In case you get an error while importing of a data-packet, arrange to go to folder ‘C:\\JotApps\\Sync\\Log’ , and forward today's dated file to: support@erp-vendor.example" + Environment.NewLine +
                                                  Environment.NewLine + "Best Regards," + Environment.NewLine + "Jot ERP Support Team " + Environment.NewLine + "support@erp-vendor.example";
                            }
                            SendMail(VslID, PacketAttachments, FilePath, VesselEmail, "JOT Update from  " + SyncPackCompName, Body, SynchConfigSettings.OfficeEmail);
                        }
                    }
                    else
                    {
                        // Vessel side sends only for automatic export; with IsManualExport equal
                        // to 1 nothing is mailed from here.
                        if (IsManualExport != 1)
                        {
                            Utility.WriteLogFile("Send auto email  -  ", LogFilePath);
                            Body = "Ref: JOT  Update - " + filePath + Environment.NewLine + Environment.NewLine +
                            "Dear Support team,," + Environment.NewLine + Environment.NewLine +
                            "Please find the latest Jot ERP update attached herewith." + Environment.NewLine + Environment.NewLine +
                            "To import same onboard -" + Environment.NewLine +
                            "1) Leave this email in the INBOX of the AMOSCONNECT or OUTLOOK." + Environment.NewLine +
                            "2) Leave the Jot Synchronizer (blue-colored icon on the Desktop) running." + Environment.NewLine +
                            Environment.NewLine + "Best Regards," + Environment.NewLine + "Master" + Environment.NewLine + vesselName;


                            if (Utility.ReadOutlook() == 1) // Conditon to check outlook is installed or not 0 for Amosconnent send,1 for Outlook send
                            {
                                // SynchConfigSettings.IsOffce decides direction: 1 sends to
                                // VesselEmail from OfficeEmail, and otherwise the mail goes to
                                // OfficeEmail using VesselEmail as the account.
                                if (SynchConfigSettings.IsOffce == 1)
                                {
                                    Utility.WriteLogFile("Sending Via Outlook ", LogFilePath);
                                    SendMail(VslID, PacketAttachments, FilePath, VesselEmail, "JOT Update from  " + vesselName, Body, SynchConfigSettings.OfficeEmail);
                                }
                                else
                                {
                                    Utility.WriteLogFile("Sending Via Outlook ", LogFilePath);
                                    SendMail(VslID, PacketAttachments, FilePath, SynchConfigSettings.OfficeEmail, "JOT Update from  " + vesselName, Body, VesselEmail);

                                }
                            }
                            else
                            {
                                Utility.WriteLogFile("Send Via AMOSCONNECT ", LogFilePath);
                                // MailApi route: one message to OfficeEmail carrying all queued
                                // attachments, resolved under FilePath.
                                SendEmailViaAmocment(PacketAttachments, FilePath, SynchConfigSettings.OfficeEmail, "JOT Update from  " + vesselName, Body, VesselEmail, mailApi);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private static void SendMail(string VslID, ArrayList MailAttachments, string AttachPath, string VesselEmail, string Subject, string Body, string EmailFrom)
        {
            string countText = "";
            // The first attachment name seeds the body substitution below; the caller guarantees
            // the list is not empty.
            countText = MailAttachments[0].ToString();
            // One Outlook mail per attachment, each with its own application handle, MAPI logon
            // and logoff in finally.
            foreach (string att in MailAttachments)
            {
                JOTMailSettings appSetting = new JOTMailSettings();
                Microsoft.Office.Interop.Outlook.Application outLookApp = appSetting.CreateOrAttachToOutlookApplication();
                Microsoft.Office.Interop.Outlook.NameSpace outNameSpace = outLookApp.GetNamespace("MAPI");

                Microsoft.Office.Interop.Outlook.MailItem mailItem = (Microsoft.Office.Interop.Outlook.MailItem)(outLookApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem));
                try
                {
                    try
                    {
                        // Names containing the literal in this check leave Packet_Name unchanged;
                        // any other name becomes the packet recorded after sending.
                        if (att.Contains("Jot"))
                        {
                        }
                        else
                        {
                            Packet_Name = att;
                        }
                        outNameSpace.Logon(EmailFrom, Type.Missing, Type.Missing, Type.Missing);
                        mailItem.To = VesselEmail;

                        // Rewrites the body's packet reference for each mail. If the body names
                        // "ABC_12" and the attachment is "ABC_13.RAR", the body now names
                        // "ABC_13", and countText moves on so the next mail replaces that name.
                        if (Body.Contains(countText.Replace(".RAR", "")))
                        {
                            Body = Body.Replace((countText.Replace(".RAR", "")), (att.Replace(".RAR", "")));
                            countText = att;
                        }
                        mailItem.Body = Body;
                        mailItem.Subject = Subject;


                        try
                        {
                            // The four update archives are attached from OfficeAppPath and all
                            // other names from AttachPath, always by value with the file name as
                            // display name.
                            if (att == ConfigSettings.ShipAppUpgradeFile + ".rar")
                            {
                                mailItem.Attachments.Add(Path.Combine(ConfigSettings.OfficeAppPath, att), Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, Type.Missing, att);

                            }
                            else if (att == ConfigSettings.SynchUpgradeFile + ".rar")
                            {
                                mailItem.Attachments.Add(Path.Combine(ConfigSettings.OfficeAppPath, att), Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, Type.Missing, att);

                            }
                            else if (att == ConfigSettings.AppPatch + ".rar")
                            {
                                mailItem.Attachments.Add(Path.Combine(ConfigSettings.OfficeAppPath, att), Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, Type.Missing, att);

                            }

                            else if (att == ConfigSettings.DBASSEMBLY + ".rar")
                            {
                                mailItem.Attachments.Add(Path.Combine(ConfigSettings.OfficeAppPath, att), Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, Type.Missing, att);

                            }
                            else
                            {
                                mailItem.Attachments.Add(Path.Combine(AttachPath, att), Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, Type.Missing, att);
                            }
                            // Sends only when the attachment was added. On success the packet
                            // status is recorded; a failed Send is ignored without logging and
                            // records no status.
                            if (mailItem.Attachments.Count > 0)
                            {
                                Utility.WriteLogFile("Send Using Account " + EmailFrom, LogFilePath);
                                try
                                {


                                    mailItem.Send();
                                    DataHelper.INSERT_PACKET_STATUS(Packet_Name, VslID);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        catch (Exception ex) { Utility.WriteLogFile(ex.Message + " Trace :: " + ex.StackTrace, LogFilePath); }



                    }
                    catch (Exception ex)
                    {
                        Utility.WriteLogFile("Exception While sending Email using Outlook -" + ex.InnerException, LogFilePath);
                    }
                }
                finally
                {
                    // Runs for every attachment, even after an exception, so each MAPI session is
                    // logged off before the next mail is created.
                    outNameSpace.Logoff();
                    outNameSpace = null;
                    mailItem = null;
                    outLookApp = null;
                }
            }

        }

        /// <summary>
        /// Method to take file Backup
        /// </summary>
        /// <param name="FileList"></param>
        /// <param name="SourcePath"></param>
        /// <param name="DestinationPath"></param>
        private static void TakeFileBackUp(ArrayList FileList, string SourcePath, string DestinationPath)
        {
            // The destination is created first so File.Copy cannot fail on a missing folder.
            if (!Directory.Exists(DestinationPath))
            {
                Directory.CreateDirectory(DestinationPath);
            }
            // Copy with overwrite followed by delete acts as a move that replaces an older copy.
            // Names not found under SourcePath, such as update archives kept in OfficeAppPath, are
            // left alone.
            foreach (string file in FileList)
            {
                try
                {
                    if (File.Exists(Path.Combine(SourcePath, file)))
                    {
                        File.Copy(Path.Combine(SourcePath, file), Path.Combine(DestinationPath, file), true);
                        File.Delete(Path.Combine(SourcePath, file));
                    }
                }
                catch (Exception ex)
                {
                    // A failing file is logged and the remaining files are still moved.
                    Utility.WriteLogFile(ex.Message + " Trace :: " + ex.StackTrace, LogFilePath);
                }
            }
        }


        private static void SendEmailViaAmocment(ArrayList MailAttachments, string AttachPath, string VesselEmail, string Subject, string Body, string EmailFrom, MailApi MailApi)
        {
            Utility.WriteLogFile(" Sending Email Via AmosConnect", LogFilePath);

            try
            {

                // One message for all attachments, sent to VesselEmail, which callers pass as the
                // office address on the vessel side.
                MailApi.AddRecip(VesselEmail, null, false);
                foreach (string att in MailAttachments)
                {
                    MailApi.Attach(Path.Combine(AttachPath, att));
                }

                // A false return shows a modal message box, logs the failure and calls Reset
                // before the next use of the MailApi.
                if (!MailApi.Send(Subject, Body))
                {
                    MessageBox.Show("MAPISendMail failed! " + MailApi.Error(), "Send Mail", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    Utility.WriteLogFile(" MAPISendMail failed!", LogFilePath);
                    MailApi.Reset();
                }
            }
            catch (Exception ex)
            {
                Utility.WriteLogFile("Exception While sending Email using AmosConnect -" + ex.InnerException, LogFilePath);
            }

        }


        #endregion
    }
}
