/*
 * Reads and writes the synchronisation tables of a SQL Server database through SqlHelper: company
 * and vessel lookups, sync configuration, a queue table (TBL_DTL_DATA_SYNCH), its archive, a
 * packet status table and file and attachment tracking tables. Queue rows with a null PACKET_Name
 * are pending; ArchiveDataSycnhRecords stamps them with a packet name, ResendPacketData clears the
 * name so they are picked up again, and MoveRecordsToArchiveTable copies and deletes them. Many
 * writers also queue an 'SQL_UPDATE' row whose Data_Details holds a T-SQL statement with its
 * quotes doubled, so the same change can be replayed from the queue. New queue IDs are computed
 * inside each batch as max(ID)+1. Most methods use the shared SynchConfigSettings.JOTConnection
 * string, which ResendPacketData reassigns; a few use ConnectionString(_connectionString), whose
 * password is decrypted first.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using System.Configuration;

namespace SybeNix
{
    public class DataHelper
    {
        /// <summary>
        /// Read from the application configuration once, when the class is first used; every call
        /// to ConnectionString works from this value.
        /// </summary>
        static string _connectionString = ConfigurationManager.ConnectionStrings["JOTConnection"].ConnectionString;
        /// <summary>
        /// Parses the given string only to pull out its Password, decrypts it with Utility.Decrypt
        /// and returns the configured connection string with the decrypted text swapped in. Every
        /// caller in this class passes _connectionString itself, so argument and template are the
        /// same string.
        /// </summary>
        public static string ConnectionString(string Connection)
        {
            SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder(Connection);
            string userId = sqlConnectionStringBuilder.UserID;
            string Password = sqlConnectionStringBuilder.Password;
            string result = string.Empty;
            string Password2 = Utility.Decrypt(Password);
            // The replacement runs on the static field, not on the argument, and swaps every
            // occurrence of the stored password text; the field itself is left unchanged because
            // strings are immutable.
            result = _connectionString.Replace(Password, Password2);
            return result;
        }

        /// <summary>
        /// Returns the active configuration rows for one company, using the decrypted connection.
        /// The company id is appended to the SQL text as given.
        /// </summary>
        public static DataTable Get_SyncConfigSettings(string _CompanyID)
        {
            DataTable dt = SqlHelper.ExecuteDataset(ConnectionString(_connectionString), CommandType.Text, "SELECT * FROM TBL_DTL_SYNC_CONFIGURATION WHERE ACTIVE_STATUS=1 AND COMPANY_ID=" + _CompanyID).Tables[0];
            return dt;
        }
        /// <summary>
        /// Lists distinct active sync application entries that have a database connection.
        /// ResendPacketData, Get_VesselEmail and other callers read DataBase_Connection, Comapny_ID
        /// and CLIENT_DB_NAME from these rows.
        /// </summary>
        public static DataTable Get_Company()
        {
            string sql = @"SELECT DISTINCT SHORT_NAME AS COMPANY_SHORT_NAME,SYNC.DataBase_Connection,SYNC.Comapny_ID,SYNC.App_Installation_Path,CLIENT_DB_NAME
                            FROM TBL_DTL_SYNC_APPLICATION SYNC  WHERE SYNC.DataBase_Connection IS NOT NULL AND ACTIVE_STATUS=1";

            DataTable dt = SqlHelper.ExecuteDataset(ConnectionString(_connectionString), CommandType.Text, sql).Tables[0];
            return dt;
        }

        /// <summary>
        /// Returns active, non-suspended vessels managed by the given company. It also returns the
        /// company's sync connection, the manual import and export flags (0 when null) and two
        /// per-vessel counts: rows still in the queue table and rows in its archive.
        /// </summary>
        public static DataTable Get_OnBoardVessel(int Company_ID)
        {
            string sql = @"SELECT DISTINCT TBL_LIB_INF_VESSEL.ID,TBL_LIB_INF_VESSEL.SHORT_NAME,TBL_LIB_INF_COMPANY.SHORT_NAME AS COMPANY_SHORT_NAME,SYNC.DataBase_Connection ,SYNC.Comapny_ID ,EMAIL_ID1,EMAIL_ENABLED,
                                ISNULL(Sync_IsManualImport,0) Sync_IsManualImport,ISNULL(Sync_IsManualExport,0) Sync_IsManualExport,TBL_LIB_INF_VESSEL.VESSEL_NAME,
                                (Select Count(*) from JOTSHIP.dbo.TBL_DTL_DATA_SYNCH where VESSEL_ID=JOTSHIP.dbo.TBL_LIB_INF_VESSEL.ID) as Sync_Count,
                                (Select Count(*) from JOTSHIP.dbo.TBL_DTL_DATA_SYNCH_ARCHIVE where VESSEL_ID=JOTSHIP.dbo.TBL_LIB_INF_VESSEL.ID) as Archive_Sync_Count
                                FROM  JOTSHIP.dbo.TBL_LIB_INF_VESSEL INNER JOIN JOTSHIP.dbo.TBL_LIB_INF_COMPANY ON TBL_LIB_INF_VESSEL.MANAGED_BY_COMPANY=TBL_LIB_INF_COMPANY.ID INNER JOIN TBL_DTL_SYNC_APPLICATION SYNC ON TBL_LIB_INF_COMPANY.ID=SYNC.Comapny_ID WHERE ISNULL(TBL_LIB_INF_VESSEL.SUSPEND_SYNC,0)=0 AND  TBL_LIB_INF_VESSEL.ACTIVE_STATUS = 1 AND SYNC.Comapny_ID=" + Company_ID;

            DataTable dt = SqlHelper.ExecuteDataset(ConnectionString(_connectionString), CommandType.Text, sql).Tables[0];
            return dt;

        }


        /// <summary>
        /// Records a failed import by queueing a row instead of writing the error log here. The
        /// queued row names TBL_DTL_DATA_SYNCH_ERROR_LOG as its table, so replaying the queue
        /// creates the log entry from the encoded column values.
        /// </summary>
        public static void Update_Error_Log_From_Ship(string Table_name, string PK_FieldNames, string PK_FieldValues, string Data_Details, string VesselID, string faild_Query, string Error_msg, string Companny_ID, string Packet_Name)
        {
            // Any exception from building or running the insert is caught and dropped, so the
            // method returns normally either way.
            try
            {
                string PrimaryKey = "";
                string PKValues = "";
                Data_Details.Replace("##", "@@");

                // Names the key columns of the target log row in the same ## form that PKValues
                // uses for their values.
                PrimaryKey = "GUID##VESSEL_ID";


                PK_FieldNames = "PK_FIELDNAMES=" + PK_FieldNames;
                PK_FieldValues = "PK_FIELDVALUES=" + PK_FieldValues;

                Guid GUD = Guid.NewGuid();
                string _GUD = GUD.ToString();

                PKValues = GUD.ToString() + "##" + VesselID;

                // Builds a readable report. "##" in the embedded names, values and data becomes
                // "@@", and below "~^" becomes "++", so that the text cannot be mistaken for the
                // name##value and ~^ separators used in COLUMN_VALUES.
                Data_Details = "Table_NAME=" + Table_name + Environment.NewLine + Environment.NewLine + PK_FieldNames.Replace("##", "@@") + "++" + Environment.NewLine + Environment.NewLine + PK_FieldValues.Replace("##", "@@")
                + Environment.NewLine + Environment.NewLine + "Failed Data=" + Data_Details.Replace("##", "@@");

                Data_Details = Data_Details.Replace("~^", "++");

                Data_Details = Data_Details + Environment.NewLine + Environment.NewLine + "Failed Query=" + faild_Query + Environment.NewLine + Environment.NewLine;
                Data_Details = Data_Details + "Failure Error=" + Error_msg + Environment.NewLine + Environment.NewLine;

                // Encodes one target row as ColumnName##Value pairs, each followed by "~^", for
                // example GUID##<guid>~^VESSEL_ID##12~^… The GUID here matches the one in
                // PKValues, so key and row agree.
                var COLUMN_VALUES = "GUID##" + _GUD + "~^"
                        + "VESSEL_ID##" + VesselID + "~^"
                        + "COMPANY_ID##" + Companny_ID + "~^"
                        + "PACKET_Name##" + Packet_Name + "~^"
                        + "Data_Details##" + Data_Details + "~^"
                        + "Error_Details##" + Error_msg + "~^"
                        + "Resolution_ID##" + "0" + "~^"
                        + "Resolved##" + "0" + "~^"
                        + "Remarks##" + "" + "~^"
                        + "CREATED_BY##" + "1" + "~^"
                        + "DATE_CREATED##" + DateTime.Now + "~^"
                        + "MODIFIED_BY##" + "" + "~^"
                        + "DATE_MODIFIED##" + "" + "~^"
                        + "DELETED_BY##" + "" + "~^"
                        + "DATE_DELETED##" + "" + "~^"
                        + "ACTIVE_STATUS##" + "1" + "~^";

                // The new ID is the current maximum plus one, or 0 on an empty table (max 41 gives
                // 42). The whole encoded row goes into Data_Details through a parameter.
                var sql = "declare @ID1 int SET @ID1=(select isnull(max(ID)+1,0) from TBL_DTL_DATA_SYNCH)  insert into TBL_DTL_DATA_SYNCH(ID,PK_FieldNames,PK_FieldValues,TABLE_NAME,Data_Details,Vessel_ID,CREATED_BY,DATE_CREATED,ACTIVE_STATUS)     values(@ID1,@PrimaryKey,@PKValues,'TBL_DTL_DATA_SYNCH_ERROR_LOG',@ColumnValues," + VesselID + ",1,GETDATE(),1)";


                SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, sql.ToString(),
                    new SqlParameter("@PrimaryKey", PrimaryKey),
                    new SqlParameter("@PKValues", PKValues),
                    new SqlParameter("@ColumnValues", COLUMN_VALUES));
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Builds the same report text as Update_Error_Log_From_Ship but writes the error log row
        /// directly on the current connection, without going through the queue.
        /// </summary>
        public static void Update_Error_Log_From_office(string Table_name, string PK_FieldNames, string PK_FieldValues, string Data_Details, string VesselID, string faild_Query, string Error_msg, string Companny_ID, string Packet_Name)
        {
            try
            {

                Guid GUD = Guid.NewGuid();
                string _GUD = GUD.ToString();

                PK_FieldNames = "PK_FIELDNAMES=" + PK_FieldNames;
                PK_FieldValues = "PK_FIELDVALUES=" + PK_FieldValues;

                Data_Details = "Table_NAME=" + Table_name + Environment.NewLine + Environment.NewLine + PK_FieldNames.Replace("##", "@@") + "++" + Environment.NewLine + Environment.NewLine + PK_FieldValues.Replace("##", "@@")
                + Environment.NewLine + Environment.NewLine + "Failed Data=" + Data_Details.Replace("##", "@@");

                Data_Details = Data_Details.Replace("~^", "++");

                Data_Details = Data_Details + Environment.NewLine + Environment.NewLine + "Failed Query=" + faild_Query + Environment.NewLine + Environment.NewLine;
                Data_Details = Data_Details + "Failure Error=" + Error_msg + Environment.NewLine + Environment.NewLine;

                // Null ids, packet name and error message become empty strings; Data_Details is
                // always set because it was rebuilt above.
                var sql = @"insert into TBL_DTL_DATA_SYNCH_ERROR_LOG(GUID,VESSEL_ID,COMPANY_ID,PACKET_Name,Data_Details,Error_Details,Resolution_ID,Resolved,CREATED_BY,DATE_CREATED,ACTIVE_STATUS)values(@GUID,@VesselID,@CompanyID,@PacketName,@DataDetails,@ErrorDetails,0,0,1,GETDATE(),1)";


                SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, sql.ToString(),
                    new SqlParameter("@GUID", _GUD),
                    new SqlParameter("@VesselID", VesselID ?? ""),
                    new SqlParameter("@CompanyID", Companny_ID ?? ""),
                    new SqlParameter("@PacketName", Packet_Name ?? ""),
                    new SqlParameter("@DataDetails", Data_Details),
                    new SqlParameter("@ErrorDetails", Error_msg ?? ""));
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Records a sync version for a vessel, at most once per version string. Exceptions from
        /// the batch are not caught here.
        /// </summary>
        public static void UpdateOnBoardVersionTable(string SynchVersion, string VesselID)
        {

            // Local insert of the version row. The ID is max+1, or 0 when the table is empty, and
            // Version_Num is fixed at 0.
            var sql = @"declare @ID2 int   SET @ID2=(select isnull(max(ID)+1,0) from TBL_INF_VERSION_SHIPBOARD) INSERT INTO [dbo].[TBL_INF_VERSION_SHIPBOARD] ([ID],[Vessel_ID] ,[Version_Num],[Version_Date],[Synchr_Ver],[CREATED_BY],[DATE_CREATED],[Active_Status])  VALUES (@ID2," + VesselID + @",0,GETDATE(),'" + SynchVersion + @"',1,GETDATE(),1 )";

            // The same insert with each quote doubled, so it can sit inside a quoted literal in
            // sql1 and be stored as text in Data_Details.
            var Query = @"declare @ID2 int   SET @ID2=(select isnull(max(ID)+1,0) from TBL_INF_VERSION_SHIPBOARD) INSERT INTO [dbo].[TBL_INF_VERSION_SHIPBOARD] ([ID],[Vessel_ID] ,[Version_Num],[Version_Date],[Synchr_Ver],[CREATED_BY],[DATE_CREATED],[Active_Status])  VALUES (@ID2," + VesselID + @",0,GETDATE(),''" + SynchVersion + @"'',1,GETDATE(),1 )";

            // Both the local insert and the queued SQL_UPDATE row run only when no row with this
            // Synchr_Ver exists yet. A second call with the same version therefore does nothing.
            var sql1 = "IF  ( select MAX(ID) FROM TBL_INF_VERSION_SHIPBOARD WHERE Synchr_Ver IS NOT NULL AND Synchr_Ver='" + SynchVersion + "' ) is null BEGIN   " + sql + "declare @ID1 int SET @ID1=(select isnull(max(ID)+1,0) from TBL_DTL_DATA_SYNCH)  insert into TBL_DTL_DATA_SYNCH(ID,TABLE_NAME,Data_Details,Vessel_ID,CREATED_BY,DATE_CREATED,ACTIVE_STATUS)     values(@ID1,'SQL_UPDATE','" + Query + "'," + VesselID + ",1,GETDATE(),1) END";

            SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, sql1.ToString());
        }

        /// <summary>
        /// Looks up the company's CLIENT_DB_NAME through Get_Company and uses it as the database
        /// prefix for the vessel and company tables. When no company row matches, the prefix stays
        /// empty.
        /// </summary>
        public static DataTable Get_VesselEmail(int Company_ID)
        {
            string _Connection = "";
            DataTable dtcompany = Get_Company();
            DataRow[] company = dtcompany.Select("Comapny_ID=" + Company_ID);
            if (company.Length > 0)
            {
                // Only the first matching company row is used.
                _Connection = company[0]["CLIENT_DB_NAME"].ToString();
            }

            string sql = @"SELECT DISTINCT TBL_LIB_INF_VESSEL.ID,TBL_LIB_INF_VESSEL.SHORT_NAME,TBL_LIB_INF_COMPANY.SHORT_NAME AS COMPANY_SHORT_NAME,SYNC.DataBase_Connection ,SYNC.Comapny_ID ,EMAIL_ID1,EMAIL_ENABLED
                                FROM " + _Connection + @".dbo.TBL_LIB_INF_VESSEL INNER JOIN " + _Connection + @".dbo.TBL_LIB_INF_COMPANY ON TBL_LIB_INF_VESSEL.MANAGED_BY_COMPANY=TBL_LIB_INF_COMPANY.ID INNER JOIN TBL_DTL_SYNC_APPLICATION SYNC ON TBL_LIB_INF_COMPANY.ID=SYNC.Comapny_ID WHERE ISNULL(TBL_LIB_INF_VESSEL.SUSPEND_SYNC,0)=0 AND  TBL_LIB_INF_VESSEL.ACTIVE_STATUS = 1  AND SYNC.Comapny_ID=" + Company_ID + "";



            DataTable dt = SqlHelper.ExecuteDataset(ConnectionString(_connectionString), CommandType.Text, sql).Tables[0];
            return dt;
        }


        /// <summary>
        /// Same vessel list as Get_VesselEmail, but the vessel tables are read from the database of
        /// SynchConfigSettings.JOTConnection and the sync application table from the database named
        /// in the query.
        /// </summary>
        public static DataTable Get_VesselForImport(int Company_ID)
        {
            string sql = @"SELECT DISTINCT TBL_LIB_INF_VESSEL.ID,TBL_LIB_INF_VESSEL.SHORT_NAME,TBL_LIB_INF_COMPANY.SHORT_NAME AS COMPANY_SHORT_NAME,SYNC.DataBase_Connection ,SYNC.Comapny_ID ,EMAIL_ID1,EMAIL_ENABLED
                                FROM dbo.TBL_LIB_INF_VESSEL INNER JOIN dbo.TBL_LIB_INF_COMPANY ON TBL_LIB_INF_VESSEL.MANAGED_BY_COMPANY=TBL_LIB_INF_COMPANY.ID INNER JOIN JOT_Synch.dbo.TBL_DTL_SYNC_APPLICATION SYNC ON TBL_LIB_INF_COMPANY.ID=SYNC.Comapny_ID WHERE ISNULL(TBL_LIB_INF_VESSEL.SUSPEND_SYNC,0)=0 AND  TBL_LIB_INF_VESSEL.ACTIVE_STATUS = 1 AND SYNC.Comapny_ID=" + Company_ID;




            DataTable dt = SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, sql).Tables[0];
            return dt;
        }

        /// <summary>
        /// True when the count is nonzero. The name is upper-cased before the lookup, so PacketName
        /// must not be null.
        /// </summary>
        public static bool IsPacketImported(string PacketName)
        {
            return Convert.ToBoolean(Utility.ConvertToInteger(SqlHelper.ExecuteScalar(SynchConfigSettings.JOTConnection, CommandType.Text, "select count(0) from JOT_Sync_Packet_Status where PACKET_NAME=@PacketName", new SqlParameter("@PacketName", PacketName.ToUpper()))));
        }

        /// <summary>
        /// Checks whether a queue row marked FAILED has Data_Details equal to a file name.
        /// Update_Attachment_Size sets that FAILED mark.
        /// </summary>
        public static bool Check_File_Data_sync(ArrayList File_Name)
        {
            string value = "";
            // The loop keeps only the last entry of the list. With an empty list the lookup runs
            // with an empty string.
            foreach (string FileName in File_Name)
            {
                value = FileName;
            }
            return Convert.ToBoolean(Utility.ConvertToInteger(SqlHelper.ExecuteScalar(SynchConfigSettings.JOTConnection, CommandType.Text, "select count(0) from TBL_DTL_DATA_SYNCH where PACKET_Name='FAILED' And Data_Details=@FileName", new SqlParameter("@FileName", value.ToString()))));
        }

        /// <summary>
        /// Returns the non-suspended vessel rows with the given short name; null is sent as an
        /// empty string.
        /// </summary>
        public static DataTable GetVessel(string Vessel_Short_Name)
        {
            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, "select * from dbo.TBL_LIB_INF_VESSEL where isnull(SUSPEND_SYNC,0)=0 and SHORT_NAME=@ShortName", new SqlParameter("@ShortName", Vessel_Short_Name ?? "")).Tables[0];
        }
        /// <summary>
        /// Returns the vessel row for an ID passed as text, whatever its suspend flag.
        /// </summary>
        public static DataTable GetVessel_Detail(string Vessel_ID)
        {
            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, "select * from dbo.TBL_LIB_INF_VESSEL where ID=@VesselID", new SqlParameter("@VesselID", Vessel_ID ?? "")).Tables[0];
        }
        /// <summary>
        /// Returns at most one row, but the DataTable carries every column of the named table with
        /// its .NET type even when the table is empty. The name is placed into the SQL as given.
        /// </summary>
        public static DataTable GetTableDataType(string TableName)
        {
            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, "select top 1 " + TableName + ".* from " + TableName).Tables[0];
        }

        /// <summary>
        /// WhereClause is appended after the table name as given, so it must include the WHERE
        /// keyword, for example "where ID=5". An empty clause counts the whole table.
        /// </summary>
        public static bool IsRecordExists(string TableName, string WhereClause)
        {
            return Convert.ToBoolean(Utility.ConvertToInteger(SqlHelper.ExecuteScalar(SynchConfigSettings.JOTConnection, CommandType.Text, "select count(0) from " + TableName + " " + WhereClause)));
        }
        /// <summary>
        /// Marks a not-received attachment request as requested (REQUEST_STATUS=1) and links it to
        /// a packet. Get_SynchNotsyncAttachments lists only rows with status 0 and no packet, so
        /// such rows drop out of it. Exceptions are discarded.
        /// </summary>
        public static void UPDATE_NOT_RCVD_ATTACH_STATUS(string Packet_Name, string vessel_ID, string GUID)
        {
            try
            {
                StringBuilder cmdText = new StringBuilder();
                cmdText.Append("Update TBL_DTL_DATA_SYNCH_ATTACHMENT_NOT_RCVD Set REQUEST_STATUS=1,Packet_Name=@PacketName Where GUID=@GUID");
                SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString(),
                    new SqlParameter("@PacketName", Packet_Name ?? ""),
                    new SqlParameter("@GUID", GUID ?? ""));
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Adds a packet status row with send status 1 and execute status 0. Exceptions, including
        /// the one from a null Packet_Name, are discarded.
        /// </summary>
        public static void INSERT_PACKET_STATUS(string Packet_Name, string vessel_ID)
        {
            try
            {
                StringBuilder cmdText = new StringBuilder();
                // Removes every upper-case ".RAR" so the SQL can add exactly one. "ABC.RAR" and
                // "ABC" both store "ABC.RAR", while a lower-case "abc.rar" becomes "abc.rar.RAR".
                if (Packet_Name.Contains(".RAR"))
                {
                    Packet_Name = Packet_Name.Replace(".RAR", "");
                }

                cmdText.Append("insert into JOT_SYNC_PACKET_STATUS(Packet_Name,Send_Status,Execute_Status,Vessel_Code,Send_Date) VALUES (@PacketName + '.RAR','" + 1 + "','" + 0 + "',@VesselCode,getdate())");
                SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString(),
                    new SqlParameter("@PacketName", Packet_Name),
                    new SqlParameter("@VesselCode", vessel_ID ?? ""));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Marks a received packet as sent and executed in one transaction, and queues an
        /// SQL_UPDATE that sets the same flags where the queue is replayed. The vessel ID comes
        /// from the first row of dtVesselInfo, so an empty table throws before any SQL runs.
        /// </summary>
        public static int Update_PacketStatus(DataTable dtVesselInfo, string FileName)
        {
            StringBuilder cmdText = new StringBuilder();

            // XACT_ABORT makes any runtime error doom the transaction, so the status insert and
            // the queued row are committed together or not at all.
            cmdText.Append("\r\n                                SET XACT_ABORT ON\r\n                                BEGIN TRY\r\n                                BEGIN TRAN TrSYNC \r\n                            ");
            // FileName.Remove drops the last four characters and ".RAR" is appended, so "PKT.zip"
            // becomes "PKT.RAR". Names shorter than four characters throw. The queued statement
            // carries this machine's clock in 12-hour form with AM/PM.
            cmdText.Append(" insert into  JOT_Sync_Packet_Status (PACKET_NAME,SEND_STATUS,  VESSEL_CODE, SEND_DATE,EXECUTE_STATUS,EXECUTE_DATE) values('" + FileName.Remove(FileName.Length - 4, 4) + ".RAR',1," + dtVesselInfo.Rows[0]["ID"].ToString() + ",getdate(),1,getdate())\r\n                                " +
                                "\r\n                                declare @ID1 int " +
                                "\r\n                                SET @ID1=(select isnull(max(ID)+1,1) from TBL_DTL_DATA_SYNCH)\t\r\n" +
                                "                                 declare @ID int " +
                                "\r\n                                 SET @ID=(select isnull(max(ID),1) from TBL_DTL_DATA_SYNCH)\t\t\t\t\r\n" +
                                "                               \r\n" +
                                "\r\n" +
                                "                                insert into TBL_DTL_DATA_SYNCH(ID,TABLE_NAME,Data_Details,Vessel_ID,CREATED_BY,DATE_CREATED,ACTIVE_STATUS)\r\n" +
                                "                                values(@ID1,'SQL_UPDATE','UPDATE JOT_Sync_Packet_Status SET EXECUTE_STATUS=1, EXECUTE_DATE=''" + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt") + "'' where PACKET_NAME=''" + FileName.Remove(FileName.Length - 4, 4) + ".RAR''','" + dtVesselInfo.Rows[0]["ID"].ToString() + "',1,getdate(),1) ");
            // The CATCH block re-raises the error and rolls back only when XACT_STATE() is -1;
            // with XACT_ABORT on, a failed statement leaves the transaction in that state.
            cmdText.Append("\r\n                                COMMIT TRAN TrSYNC\r\n   \r\n                                 END TRY\r\n                                 BEGIN CATCH\r\n  \r\n                                  DECLARE @ErrorMessage NVARCHAR(4000);\r\n                                  DECLARE @ErrorSeverity INT;\r\n                                  DECLARE @ErrorState INT;\r\n\r\n                                  SELECT \r\n                                   @ErrorMessage = ERROR_MESSAGE(),\r\n                                   @ErrorSeverity = ERROR_SEVERITY(),\r\n                                   @ErrorState = ERROR_STATE();\r\n     \r\n                                  IF (XACT_STATE()) = -1\r\n                                  BEGIN\r\n                                   RAISERROR (@ErrorMessage,@ErrorSeverity, @ErrorState );\r\n                                   ROLLBACK TRAN TrSYNC;\r\n                                  END\r\n\r\n                                 END CATCH");

            // Returns whatever SqlHelper.ExecuteNonQuery reports for the batch.
            return SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString());

        }


        /// <summary>
        /// Queues the executed-status update for a packet that was already imported, with no local
        /// status insert. FileName loses its last four characters as in Update_PacketStatus.
        /// Exceptions are discarded.
        /// </summary>
        public static void Update_Already_Importd_PacketStatus(string Vessel_ID, string FileName)
        {
            try
            {
                StringBuilder cmdText = new StringBuilder();
                cmdText.Append("\r\n                                declare @ID1 int " +
                                "\r\n                                SET @ID1=(select isnull(max(ID)+1,1) from TBL_DTL_DATA_SYNCH)\r\n" +
                                "\r\n" +

                                "                                Insert into TBL_DTL_DATA_SYNCH(ID,TABLE_NAME,Data_Details,Vessel_ID,CREATED_BY,DATE_CREATED,ACTIVE_STATUS)\r\n" +
                                "                                values(@ID1,'SQL_UPDATE','UPDATE JOT_Sync_Packet_Status SET EXECUTE_STATUS=1, EXECUTE_DATE=''" + DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt") + "'' where PACKET_NAME=''" + FileName.Remove(FileName.Length - 4, 4) + ".RAR''','" + Vessel_ID + "',1,getdate(),1)");
                SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString());
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Returns the company and sync application row for a company id, only when the company is
        /// active, has a database connection and manages at least one active, non-suspended vessel.
        /// </summary>
        public static DataTable Get_CompanyInfo(int CompanyID)
        {
            string sql = @"SELECT DISTINCT TBL_LIB_INF_COMPANY.SHORT_NAME AS COMPANY_SHORT_NAME,TBL_DTL_SYNC_APPLICATION.DataBase_Connection
					,TBL_DTL_SYNC_APPLICATION.Comapny_ID,TBL_DTL_SYNC_APPLICATION.App_Installation_Path ,TBL_DTL_SYNC_APPLICATION.Web_Address
                            FROM dbo.TBL_LIB_INF_COMPANY  INNER JOIN  JOT_Synch.dbo.TBL_DTL_SYNC_APPLICATION ON TBL_LIB_INF_COMPANY.ID=TBL_DTL_SYNC_APPLICATION.Comapny_ID WHERE TBL_DTL_SYNC_APPLICATION.DataBase_Connection IS NOT NULL AND TBL_LIB_INF_COMPANY.ACTIVE_STATUS=1 AND TBL_LIB_INF_COMPANY.ID IN (SELECT DISTINCT MANAGED_BY_COMPANY FROM dbo.TBL_LIB_INF_VESSEL WHERE ISNULL(SUSPEND_SYNC,0)=0 AND ACTIVE_STATUS=1) AND TBL_DTL_SYNC_APPLICATION.Comapny_ID=" + CompanyID + "";

            DataTable dt = SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, sql).Tables[0];
            return dt;
        }
        public static DataTable Get_AttachmentsRules(int Company_ID, int OfficeAttachment)
        {
            // Joins the company's trimmed install path, a backslash and each trimmed
            // VARIABLE_VALUE under configuration parent 14. A path "X" and a value " Y " give
            // "X\Y".
            return SqlHelper.ExecuteDataset(ConnectionString(_connectionString), CommandType.Text, @"
                                                                                DECLARE @Application_path varchar(250)=(select rtrim(ltrim(App_Installation_Path)) from TBL_DTL_SYNC_APPLICATION where Comapny_ID=" + Company_ID + @")
                                                                                SELECT ID,VARIABLE, @Application_path+'\'+ rtrim(ltrim(VARIABLE_VALUE)) as VARIABLE_VALUE,Active_Status
                                                                                FROM TBL_DTL_SYNC_CONFIGURATION  where PARENT = 14  AND active_status=1 AND COMPANY_ID=" + Company_ID).Tables[0];
        }
        /// <summary>
        /// Cleans the queue, then lists the vessels to export to. The delete and update return no
        /// result sets, so the table returned is the final SELECT.
        /// </summary>
        public static DataTable Get_VesselsToSync()
        {

            StringBuilder cmdText = new StringBuilder();
            // Drops queued rows whose vessel entry has IS_VESSEL = 0 before the list is read.
            cmdText.AppendLine("delete  FROM TBL_DTL_DATA_SYNCH  WHERE VESSEL_ID IN(SELECT ID FROM TBL_LIB_INF_VESSEL S WHERE S.ID = TBL_DTL_DATA_SYNCH.VESSEL_ID AND IS_VESSEL = 0);");
            // Sets the key fields of every SQL_UPDATE row to '0'.
            cmdText.AppendLine(" update TBL_DTL_DATA_SYNCH SET PK_FieldNames='0',PK_FieldValues='0' WHERE TABLE_NAME='SQL_UPDATE' ");
            cmdText.AppendLine(@" SELECT DISTINCT TBL_LIB_INF_VESSEL.ID VESSEL_ID,TBL_LIB_INF_VESSEL.SHORT_NAME,TBL_LIB_INF_VESSEL.EMAIL_ID1 Vessel_email,TBL_LIB_INF_VESSEL.EMAIL_ENABLED,
                                   TBL_LIB_INF_VESSEL.VESSEL_NAME, TBL_LIB_INF_COMPANY.COMPANY_NAME as COMPANY_NAME, TBL_LIB_INF_COMPANY.SHORT_NAME AS COMPANY_SHORT_NAME,(select EMAIL_ID1 FROM TBL_LIB_INF_VESSEL where SHORT_NAME='''OFF''') AS OFFICEEMAIL  ,
                                    ISNULL(Sync_IsManualImport,0) Sync_IsManualImport,ISNULL(Sync_IsManualExport,0) Sync_IsManualExport
                                  FROM TBL_LIB_INF_VESSEL  INNER JOIN TBL_LIB_INF_COMPANY ON TBL_LIB_INF_VESSEL.MANAGED_BY_COMPANY=TBL_LIB_INF_COMPANY.ID WHERE   ISNULL(TBL_LIB_INF_VESSEL.SUSPEND_SYNC,0)=0 and IS_VESSEL=1 ");



            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString()).Tables[0];

        }


        /// <summary>
        /// Returns unpacked queue rows for a vessel except assembly, patch and log-file rows, which
        /// Get_SyncAssemblies and ReadLogfilRequest return. ATTACHMENT rows are included here as
        /// well as in Get_SynchAttachments.
        /// </summary>
        public static DataTable Get_DataFromDataSynchTable(string Vessel_Code)
        {
            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, "select * from TBL_DTL_DATA_SYNCH where PACKET_Name is null and TABLE_NAME not in ('APPASSEMBLY','SYNCHASSEMBLY','APPPATCH','DBASSEMBLY','LOGFILE' )and VESSEL_ID=@VesselCode", new SqlParameter("@VesselCode", Vessel_Code ?? "")).Tables[0];
        }
        /// <summary>
        /// ID must be a comma-separated list such as "3,7,9"; it is placed inside IN( ) as given.
        /// CheckPacketSyncTable returns lists in this form.
        /// </summary>
        public static DataTable Get_DataFromDataSynchTableById(string ID)
        {
            StringBuilder cmdText = new StringBuilder();
            cmdText.AppendLine("select * from TBL_DTL_DATA_SYNCH where ID In(" + ID + ")");
            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString()).Tables[0];
        }
        /// <summary>
        /// Returns status rows for packets sent today (by date, ignoring time) for the vessel whose
        /// names start with Short_Code.
        /// </summary>
        public static DataTable CheckExecutetionCondition(string Vessel_ID, string Short_Code)
        {
            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text,
                "select * from JOT_Sync_Packet_Status Where Convert(date,Send_Date)=Convert(date,Getdate()) AND Vessel_Code=@VesselID AND Packet_Name Like @ShortCode + '%'",
                new SqlParameter("@VesselID", Vessel_ID ?? ""),
                new SqlParameter("@ShortCode", Short_Code ?? "")).Tables[0];
        }

        /// <summary>
        /// Returns unexecuted status rows (no execute date, status 0) whose send date falls between
        /// nine and two days ago inclusive, for the vessel and name prefix.
        /// </summary>
        public static DataTable CheckLast7DaysRecordStatus(string Vessel_ID, string Short_Code)
        {
            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text,
                "select * from JOT_Sync_Packet_Status Where Execute_Date IS NULL AND Execute_Status=0 AND Convert(date,Send_Date) >=Convert(date,dateAdd(day,-9, GETDATE())) AND Convert(date,Send_Date) <=Convert(date,dateAdd(day,-2, GETDATE())) AND Vessel_Code=@VesselID AND Packet_Name Like @ShortCode + '%'",
                new SqlParameter("@VesselID", Vessel_ID ?? ""),
                new SqlParameter("@ShortCode", Short_Code ?? "")).Tables[0];
        }
        public static DataTable CheckLast7DaysMissingNum(string Vessel_ID, string Vessel_Short_Code, string Company_Short_Code, int IS_Office)
        {
            StringBuilder cmdText = new StringBuilder();

            // For a name ending in -O<year><id>.RAR, the text after "-O2" up to the dot is the
            // year without its leading 2 followed by the id. Prefixing '2' restores year and id as
            // one integer. Office mode filters by company code, vessel mode by vessel code and
            // "-V2".
            if (IS_Office == 1)
                cmdText.Append("DECLARE @keysValueToSearch NVARCHAR(4000) = '-O2' DECLARE @untilThisCharAppears NVARCHAR(4000) = '.' DECLARE @keysValueToSearchPattern NVARCHAR(4000) = '%' + @keysValueToSearch + '%' declare @t table(Sequence_Number int) insert into @t(Sequence_Number) select top(50) '2'+Convert(Varchar(50),SUBSTRING(Packet_Name,PATINDEX(@keysValueToSearchPattern, Packet_Name) + LEN(@keysValueToSearch),CHARINDEX(@untilThisCharAppears,Packet_Name,PATINDEX(@keysValueToSearchPattern, Packet_Name) + LEN(@keysValueToSearch)) - (PATINDEX(@keysValueToSearchPattern, Packet_Name) + LEN(@keysValueToSearch)))) from JOT_Sync_Packet_Status  Where Convert(date,Send_Date) >=Convert(date,dateAdd(day,-9, GETDATE())) AND Convert(date,Send_Date) <=Convert(date,dateAdd(day,-2, GETDATE())) AND Vessel_Code = @VesselID AND Packet_Name Like @CompanyCode + '%'");
            else if (IS_Office == 0)
                cmdText.Append("DECLARE @keysValueToSearch NVARCHAR(4000) = '-V2' DECLARE @untilThisCharAppears NVARCHAR(4000) = '.' DECLARE @keysValueToSearchPattern NVARCHAR(4000) = '%' + @keysValueToSearch + '%' declare @t table(Sequence_Number int) insert into @t(Sequence_Number) select top(50) '2'+Convert(Varchar(50),SUBSTRING(Packet_Name,PATINDEX(@keysValueToSearchPattern, Packet_Name) + LEN(@keysValueToSearch),CHARINDEX(@untilThisCharAppears,Packet_Name,PATINDEX(@keysValueToSearchPattern, Packet_Name) + LEN(@keysValueToSearch)) - (PATINDEX(@keysValueToSearchPattern, Packet_Name) + LEN(@keysValueToSearch)))) from JOT_Sync_Packet_Status  Where Convert(date,Send_Date) >=Convert(date,dateAdd(day,-9, GETDATE())) AND Convert(date,Send_Date) <=Convert(date,dateAdd(day,-2, GETDATE())) AND Vessel_Code = @VesselID AND Packet_Name Like @VesselCode + '%'");





            // The recursive CTE yields every integer from the lowest to the highest number found.
            // The final select keeps those with no match in @t: numbers N, N+1 and N+3 give N+2.
            cmdText.Append(@"Declare @Start_Num Int,@End_Num Int
                            Set @Start_Num = (Select top 1 Sequence_Number from @t Order by Sequence_Number asc)
                            Set @End_Num = (Select top 1 Sequence_Number from @t Order by Sequence_Number desc)
                            
                            ;with cte(Missing_num)
                            as
                            (
                            select @Start_Num Missing_num
                            union all
                            select Missing_num+1 from cte where Missing_num<@End_Num
                            )");


            // Rebuilds the missing number into a packet name in the same layout
            // Get_PacketNamebasedonVesselAndCompany produces, with ".RAR" appended.
            if (IS_Office == 1)
                cmdText.Append("select @CompanyCode + '-' + @VesselCode + '-O'+Convert(Varchar(50),Missing_num)+'.RAR' As Missing_num  from cte  left join @t t on t.Sequence_Number=cte.Missing_num where t.Sequence_Number is null");
            else if (IS_Office == 0)
                cmdText.Append("select @VesselCode + '-' + @CompanyCode + '-V'+Convert(Varchar(50),Missing_num)+'.RAR' As Missing_num  from cte  left join @t t on t.Sequence_Number=cte.Missing_num where t.Sequence_Number is null");


            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString(),
                new SqlParameter("@VesselID", Vessel_ID ?? ""),
                new SqlParameter("@VesselCode", Vessel_Short_Code ?? ""),
                new SqlParameter("@CompanyCode", Company_Short_Code ?? "")).Tables[0];
        }

        /// <summary>
        /// Returns "EXIST" or "NOT EXIST". When an executed status row exists, its Send_Date is
        /// first moved back nine days, the oldest day covered by the windows in the CheckLast7Days
        /// queries.
        /// </summary>
        public static string CheckPacketStatusInSyncTable(string Packet_Name)
        {
            StringBuilder cmdText = new StringBuilder();
            cmdText.Append("If Exists(Select * from JOT_Sync_Packet_Status where Execute_Status=1 AND PACKET_Name=@PacketName) Begin Update JOT_Sync_Packet_Status Set Send_Date=dateAdd(day,-9,Getdate())  where Packet_Name=@PacketName Select 'EXIST' End Else Begin Select 'NOT EXIST' End");
            return Convert.ToString(SqlHelper.ExecuteScalar(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString(), new SqlParameter("@PacketName", Packet_Name ?? "")));
        }
        /// <summary>
        /// Returns the IDs of queue rows whose packet name contains Packet_Name as a
        /// comma-separated list for Get_DataFromDataSynchTableById. With no match, no result set is
        /// produced and the method returns an empty string.
        /// </summary>
        public static string CheckPacketSyncTable(string Packet_Name)
        {
            StringBuilder cmdText = new StringBuilder();
            // FOR XML PATH builds ",[3],[7]". STUFF removes the leading comma, and the replaces
            // strip the brackets and turn dots into commas, giving "3,7".
            cmdText.Append("If Exists(Select * from TBL_DTL_DATA_SYNCH where PACKET_Name Like '%' + @PacketName + '%') Begin declare @cols varchar(Max) Select @cols = STUFF((SELECT ',' +  QUOTENAME(ID) from TBL_DTL_DATA_SYNCH where PACKET_Name Like '%' + @PacketName + '%' FOR XML PATH(''), TYPE).value('.', 'VARCHAR(MAX)'),1,1,'') Select replace(replace(replace(@cols,'[',''),']',''),'.',',') End");
            return Convert.ToString(SqlHelper.ExecuteScalar(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString(), new SqlParameter("@PacketName", Packet_Name ?? "")));
        }
        /// <summary>
        /// Resets Send_Date to now for the vessel's status rows whose name contains Packet_Name.
        /// </summary>
        public static void UPDATE_PACKET_STATUS(string Vessel_ID, string Packet_Name)
        {
            SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, "update JOT_Sync_Packet_Status Set Send_Date=Getdate() Where Vessel_Code=@VesselID AND Packet_Name Like '%' + @PacketName + '%'",
                new SqlParameter("@VesselID", Vessel_ID ?? ""),
                new SqlParameter("@PacketName", Packet_Name ?? ""));
        }
        /// <summary>
        /// Builds an export packet name without an extension. With retPKtID 0 the id is the
        /// vessel's stored PACKET_ID plus one (1 when null); otherwise the caller's id is reused.
        /// ArchiveDataSycnhRecords later stores the id back on the vessel.
        /// </summary>
        public static string Get_PacketNamebasedonVesselAndCompany(ref int retPKtID, string Vessel_Short_Code, int Vessel_ID, string Export_Packet_Company_Name)
        {
            int PKT_ID = 0;
            if (retPKtID == 0)
                PKT_ID = Convert.ToInt32(SqlHelper.ExecuteScalar(SynchConfigSettings.JOTConnection, CommandType.Text, "select isnull(PACKET_ID,0)+1 from TBL_LIB_INF_VESSEL where ID= " + Vessel_ID.ToString()));
            else
                PKT_ID = retPKtID;
            string PName = null;
            // Office side: company-vessel-O<year><id>, for example CO-VS-O<year>15. Vessel side:
            // vessel-company-V<year><id>. CheckLast7DaysMissingNum parses these layouts.
            if (SynchConfigSettings.IsOffce == 1)
                PName = Export_Packet_Company_Name + "-" + Vessel_Short_Code + "-O" + DateTime.Now.Year + PKT_ID.ToString();
            else
                PName = Vessel_Short_Code + "-" + Export_Packet_Company_Name + "-V" + DateTime.Now.Year + PKT_ID.ToString();
            // Hands the id back so later calls in the same run reuse it instead of reading the
            // table again.
            retPKtID = PKT_ID;
            return PName;
        }

        /// <summary>
        /// Returns unpacked ATTACHMENT queue rows for a vessel, the rows
        /// INSERTNOTRECIVEDATTACHMENTFILES adds.
        /// </summary>
        public static DataTable Get_SynchAttachments(string Vessel_Code)
        {
            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, "select * from TBL_DTL_DATA_SYNCH where PACKET_Name is null and TABLE_NAME ='ATTACHMENT'  and VESSEL_ID=@VesselCode", new SqlParameter("@VesselCode", Vessel_Code ?? "")).Tables[0];
        }
        /// <summary>
        /// Returns unrequested (status 0), unpacked not-received attachment rows. Each row carries
        /// the install path of the sync application whose CLIENT_DB_NAME matches the current
        /// database.
        /// </summary>
        public static DataTable Get_SynchNotsyncAttachments(string Vessel_Code)
        {
            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, "Select *,(Select App_Installation_Path from [Jot_Synch].[dbo].TBL_DTL_SYNC_APPLICATION where CLIENT_DB_NAME=DB_NAME() and Active_Status=1) as App_Path from TBL_DTL_DATA_SYNCH_ATTACHMENT_NOT_RCVD where  REQUEST_STATUS = 0 AND Packet_Name IS NULL and VESSEL_ID=@VesselCode", new SqlParameter("@VesselCode", Vessel_Code ?? "")).Tables[0];
        }
        /// <summary>
        /// Returns unpacked assembly and patch rows, the four types that Get_DataFromDataSynchTable
        /// leaves out besides LOGFILE.
        /// </summary>
        public static DataTable Get_SyncAssemblies(string Vessel_Code)
        {
            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, "select * from TBL_DTL_DATA_SYNCH where PACKET_Name is null and  TABLE_NAME in ('APPASSEMBLY','SYNCHASSEMBLY','APPPATCH','DBASSEMBLY') and VESSEL_ID=@VesselCode", new SqlParameter("@VesselCode", Vessel_Code ?? "")).Tables[0];
        }
        /// <summary>
        /// Builds a two-column attachment table, with the full path as FilePath\FileName and the
        /// bare name, and passes it with the mail fields to the send-mail stored procedure as a
        /// table-valued parameter.
        /// </summary>
        public static void InsertintoMailTable(string MailTO, string MailCC, string MailBCC, string MailSubject, string MailBody, ArrayList dtAttachment, string FilePath)
        {
            DataTable Dt = new DataTable();
            Dt.Columns.Add("ATTACHMENT_NAME");
            Dt.Columns.Add("FILE_NAME");

            foreach (string FileName in dtAttachment)
            {
                DataRow NewRow = Dt.NewRow();
                NewRow["ATTACHMENT_NAME"] = FilePath + "\\" + FileName;
                NewRow["FILE_NAME"] = FileName;
                Dt.Rows.Add(NewRow);
            }

            // The (object) casts make SqlParameter take the number as the parameter value rather
            // than as a type code.
            SqlParameter[] Param = { new SqlParameter("@MailTo", MailTO),
                                     new SqlParameter("@MAILCC", MailCC),
                                     new SqlParameter("@MailBCC", MailBCC),
                                     new SqlParameter("@MAILSUBJECT", MailSubject),
                                     new SqlParameter("@MAILBODY", MailBody),
                                     new SqlParameter("@MAILTYPE", (object)128),
                                    new SqlParameter("@USERID", (object)1),
                                     new SqlParameter("@DTATTACHMENT", Dt) };

            SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.StoredProcedure, "SP_JOT_INF_SENDMAIL", Param);


        }


        /// <summary>
        /// Assigns packet names to queued rows and stores the packet id on the vessel, with one
        /// transaction batch per key of PacketName_DataIDs. Exceptions propagate to the caller.
        /// </summary>
        public static void ArchiveDataSycnhRecords(Dictionary<string, StringBuilder> PacketName_DataIDs, string Vessel_ID, string retPKtID, string sqlID, Dictionary<string, StringBuilder> PacketName_DataIDs_New)
        {
            StringBuilder cmdText = new StringBuilder();

            try
            {


                foreach (string PacketName in PacketName_DataIDs.Keys)
                {
                    cmdText.Append("\r\n                                SET XACT_ABORT ON\r\n                                BEGIN TRY\r\n                                BEGIN TRAN TrSYNC \r\n                            ");

                    string DataIDS;
                    // Each value is a comma list of queue IDs such as "5,8,"; the trailing comma
                    // is removed before it goes into IN( ).
                    DataIDS = DataIDS = PacketName_DataIDs[PacketName].ToString();
                    if (DataIDS.EndsWith(","))
                        DataIDS = DataIDS.Remove(DataIDS.Length - 1);

                    // IDs listed under a second packet name are assigned to that packet first.
                    // Their PACKET_Name is then no longer null, so the "PACKET_Name is null" guard
                    // in the later update for the main packet leaves them alone.
                    foreach (string PacketName_New in PacketName_DataIDs_New.Keys)
                    {

                        if (PacketName_DataIDs_New.Count > 0)
                        {
                            string DataIDS1 = PacketName_DataIDs_New[PacketName_New].ToString();
                            // A list ending in "," or ",-1" has that ending removed and is split,
                            // so "5,8," and "5,8,-1" both give 5 and 8. Lists with other endings
                            // produce no updates here.
                            if (DataIDS1.EndsWith(","))
                            {

                                DataIDS1 = DataIDS1.Remove(DataIDS1.Length - 1);
                                string[] ARRDataIDS1 = DataIDS1.Split(',');

                                foreach (string DataIDS_1 in ARRDataIDS1)
                                {
                                    if (DataIDS.Contains(DataIDS_1))
                                    {
                                        DataIDS.Replace(DataIDS_1, "");
                                        cmdText.Append(@" ; update TBL_DTL_DATA_SYNCH set PACKET_Name='" + PacketName_New + ".rar'  where  PACKET_Name is null and ID in ( " + DataIDS_1 + " ) ");
                                    }
                                }


                            }

                            if (DataIDS1.EndsWith(",-1"))
                            {
                                DataIDS1 = DataIDS1.Remove(DataIDS1.Length - 3);
                                string[] ARRDataIDS1 = DataIDS1.Split(',');

                                foreach (string DataIDS_1 in ARRDataIDS1)
                                {
                                    if (DataIDS.Contains(DataIDS_1))
                                    {
                                        DataIDS.Replace(DataIDS_1, "");
                                        cmdText.Append(@" ; update TBL_DTL_DATA_SYNCH set PACKET_Name='" + PacketName_New + ".rar'  where  PACKET_Name is null and ID in ( " + DataIDS_1 + " ) ");
                                    }
                                }
                            }
                        }
                    }
                    // Every ID still unassigned in the list gets the main packet name with ".rar"
                    // appended.
                    cmdText.Append(@" ; update TBL_DTL_DATA_SYNCH set PACKET_Name='" + PacketName + ".rar'  where  PACKET_Name is null and ID in ( " + DataIDS + " ) ");
                    cmdText.Append(" update TBL_LIB_INF_VESSEL set PACKET_ID=" + retPKtID + "  where ID=" + Vessel_ID);
                    // On the office side, the SQL rows listed in sqlID are assigned to the same
                    // packet in the same transaction.
                    if (Utility.IsOffice() == 1)
                    {
                        cmdText.Append(@" ; update TBL_DTL_DATA_SYNCH_SQL set Packet_Name='" + PacketName + ".rar'  where  PACKET_Name is null and SQL_ID in ( " + sqlID + " ) ");
                    }
                    cmdText.Append("\r\n                                COMMIT TRAN TrSYNC\r\n   \r\n                                 END TRY\r\n                                 BEGIN CATCH\r\n  \r\n                                  DECLARE @ErrorMessage NVARCHAR(4000);\r\n                                  DECLARE @ErrorSeverity INT;\r\n                                  DECLARE @ErrorState INT;\r\n\r\n                                  SELECT \r\n                                   @ErrorMessage = ERROR_MESSAGE(),\r\n                                   @ErrorSeverity = ERROR_SEVERITY(),\r\n                                   @ErrorState = ERROR_STATE();\r\n     \r\n                                  IF (XACT_STATE()) = -1\r\n                                  BEGIN\r\n                                   RAISERROR (@ErrorMessage,@ErrorSeverity, @ErrorState );\r\n                                   ROLLBACK TRAN TrSYNC;\r\n                                  END\r\n\r\n                                 END CATCH");


                    // Each packet's batch runs on its own. The second dictionary is cleared after
                    // the first packet, so its assignments apply only once.
                    SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString());
                    cmdText.Clear();
                    PacketName_DataIDs_New.Clear();
                }
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Copies the queue rows selected by WhereCondition into the archive with ACTIVE_STATUS 1,
        /// then deletes them, in one transaction. The same text is appended to both statements, so
        /// it must start with WHERE; an empty string moves every row.
        /// </summary>
        public static void MoveRecordsToArchiveTable(string WhereCondition)
        {
            StringBuilder cmdText = new StringBuilder();
            cmdText.Append("\r\n                                SET XACT_ABORT ON\r\n                                BEGIN TRY\r\n                                BEGIN TRAN TrSYNC \r\n                            ");
            cmdText.Append(@"insert into TBL_DTL_DATA_SYNCH_ARCHIVE(Table_NAME,PK_FieldNAMES,PK_FieldVALUES,Data_Details,VESSEL_ID,PACKET_Name,ACKD_By_Vessel,CREATED_BY,DATE_CREATED,ACTIVE_STATUS)  
                                   select Table_NAME,PK_FieldNAMES,PK_FieldVALUES,Data_Details,VESSEL_ID,PACKET_Name,ACKD_By_Vessel,CREATED_BY,DATE_CREATED,1 from TBL_DTL_DATA_SYNCH   " + WhereCondition);
            cmdText.Append(" ;delete from  TBL_DTL_DATA_SYNCH  " + WhereCondition);
            cmdText.Append("\r\n                                COMMIT TRAN TrSYNC\r\n   \r\n                                 END TRY\r\n                                 BEGIN CATCH\r\n  \r\n                                  DECLARE @ErrorMessage NVARCHAR(4000);\r\n                                  DECLARE @ErrorSeverity INT;\r\n                                  DECLARE @ErrorState INT;\r\n\r\n                                  SELECT \r\n                                   @ErrorMessage = ERROR_MESSAGE(),\r\n                                   @ErrorSeverity = ERROR_SEVERITY(),\r\n                                   @ErrorState = ERROR_STATE();\r\n     \r\n                                  IF (XACT_STATE()) = -1\r\n                                  BEGIN\r\n                                   RAISERROR (@ErrorMessage,@ErrorSeverity, @ErrorState );\r\n                                   ROLLBACK TRAN TrSYNC;\r\n                                  END\r\n\r\n                                 END CATCH");
            SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString());
            cmdText.Clear();
        }
        /// <summary>
        /// Runs caller-supplied SQL and returns its first result set.
        /// </summary>
        public static DataTable Get_PendingPacketsList(string Query)
        {
            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, Query.ToString()).Tables[0];

        }
        /// <summary>
        /// Runs caller-supplied SQL and discards any result.
        /// </summary>
        public static void ExecuteQuery(string Query)
        {
            SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, Query.ToString());
        }
        /// <summary>
        /// Writes an imported row straight into the archive with CREATED_BY 6; the vessel id is
        /// placed into the SQL as text.
        /// </summary>
        public static void InsertImportedDataintoArchiveTable(int VesselId, string TableName, string pkFileds, string pkFieldValues, string DataDetails, string PacketName)
        {
            StringBuilder cmdText = new StringBuilder();
            cmdText.Append("insert into TBL_DTL_DATA_SYNCH_ARCHIVE(Table_NAME,PK_FieldNAMES,PK_FieldVALUES,Data_Details,VESSEL_ID,PACKET_Name,CREATED_BY,DATE_CREATED,ACTIVE_STATUS) VALUES (\r\n                            @TableName,@PKFields,@PKValues,@DataDetails,'" + VesselId.ToString() + "',@PacketName,6,getdate(),1 )");
            SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString(),
                new SqlParameter("@TableName", TableName ?? ""),
                new SqlParameter("@PKFields", pkFileds ?? ""),
                new SqlParameter("@PKValues", pkFieldValues ?? ""),
                new SqlParameter("@DataDetails", DataDetails),
                new SqlParameter("@PacketName", PacketName ?? ""));
        }
        /// <summary>
        /// Returns an open reader over caller-supplied SQL; the caller is responsible for closing
        /// it.
        /// </summary>
        public static SqlDataReader ExecuteDataReader(string Query)
        {
            return SqlHelper.ExecuteReader(SynchConfigSettings.JOTConnection, CommandType.Text, Query.ToString());
        }
        /// <summary>
        /// Queues a SQL_RESULT row carrying a statement result and its key fields. The ID is max+1,
        /// or 0 on an empty queue.
        /// </summary>
        public static void InsertSqlStatementResult(string Result, string VesselID, string pkNames, string pkValue)
        {
            var sql = @"declare @ID1 int SET @ID1=(select isnull(max(ID)+1,0) from TBL_DTL_DATA_SYNCH) 

                                   insert into TBL_DTL_DATA_SYNCH(ID,TABLE_NAME,Data_Details,Vessel_ID,CREATED_BY,DATE_CREATED,ACTIVE_STATUS,PK_FieldNames,PK_FieldValues)   
                                   values(@ID1,'SQL_RESULT',cast(@Result as varchar(max))," + VesselID + ",1,GETDATE(),1,@PKNames,@PKValue) ";
            SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, sql.ToString(),
                new SqlParameter("@Result", Result),
                new SqlParameter("@PKNames", pkNames ?? ""),
                new SqlParameter("@PKValue", pkValue ?? ""));
        }

        /// <summary>
        /// Stores fieldNameValues as Sql_Result on the SQL row whose SQL_ID equals pkFiledValue;
        /// the other arguments are not used.
        /// </summary>
        public static void ReadSqlStatementResult(string tableName, string fieldNameValues, string VesselId, string pkFiledNname, string pkFiledValue)
        {
            var sql = @"update TBL_DTL_DATA_SYNCH_SQL set Sql_Result=@Result where sqL_ID = @SqlID";
            SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, sql.ToString(),
                new SqlParameter("@Result", fieldNameValues ?? ""),
                new SqlParameter("@SqlID", pkFiledValue ?? ""));

        }


        /// <summary>
        /// Marks the queue row as FAILED, which takes it out of every "PACKET_Name is null" query
        /// and makes it visible to Check_File_Data_sync.
        /// </summary>
        public static void Update_Attachment_Size(string Id)
        {
            var sql = @" update TBL_DTL_DATA_SYNCH set PACKET_Name='FAILED'  where  ID=@ID";
            SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, sql.ToString(), new SqlParameter("@ID", Id ?? ""));

        }
        /// <summary>
        /// Clears the packet name on matching rows in every company database so they are exported
        /// again. The match is exact, so the name must include the ".rar" that
        /// ArchiveDataSycnhRecords stores. Exceptions are discarded.
        /// </summary>
        public static void ResendPacketData(string PacketName)
        {
            try
            {
                DataTable dtCompanyInfo = Get_Company();
                foreach (DataRow row1 in dtCompanyInfo.Rows)
                {

                    // Reassigns the shared connection used by most methods here; after the loop it
                    // holds the last company's connection.
                    SynchConfigSettings.JOTConnection = Convert.ToString(row1["DataBase_Connection"]);

                    var sql = @" update TBL_DTL_DATA_SYNCH set PACKET_Name=null  where  PACKET_Name=@PacketName";
                    SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, sql.ToString(), new SqlParameter("@PacketName", PacketName ?? ""));
                }

            }
            catch (Exception) { }


        }
        /// <summary>
        /// Returns the 'SycnImportPath' configuration value for the CompanyID from app settings; a
        /// missing setting gives 0. ShortCode is not used.
        /// </summary>
        public static DataTable GetOfficeImportFolder(string ShortCode)
        {
            int CompanyID = Convert.ToInt32(ConfigurationManager.AppSettings["CompanyID"]);
            string sql = @"select SYN.VARIABLE_VALUE from  JOT_Synch.dbo.TBL_DTL_SYNC_CONFIGURATION SYN
                                INNER JOIN JOT_Synch.dbo.TBL_DTL_SYNC_APPLICATION APP ON APP.Comapny_ID = SYN.COMPANY_ID  where SYN.VARIABLE='SycnImportPath' AND SYN.COMPANY_ID='" + CompanyID + "'";
            DataTable dt = SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, sql).Tables[0];
            return dt;


        }

        /// <summary>
        /// Queues a LOGFILE row carrying fieldNameValues, with both key fields '0';
        /// ReadLogfilRequest reads these rows back while unpacked.
        /// </summary>
        public static void GetLogFiles(string fieldNameValues, int VesselId)
        {
            var sql = @"declare @ID1 int SET @ID1=(select isnull(max(ID)+1,0) from TBL_DTL_DATA_SYNCH) 

                                   insert into TBL_DTL_DATA_SYNCH(ID,TABLE_NAME,Data_Details,Vessel_ID,CREATED_BY,DATE_CREATED,ACTIVE_STATUS,PK_FieldNames,PK_FieldValues)   
                                   values(@ID1,'LOGFILE',@Details," + VesselId.ToString() + ",1,GETDATE(),1,'" + 0 + @"','" + 0 + "') ";
            SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, sql.ToString(), new SqlParameter("@Details", fieldNameValues ?? ""));

        }
        public static DataTable ReadLogfilRequest(string Vessel_Code)
        {
            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, "select * from TBL_DTL_DATA_SYNCH where PACKET_Name is null and TABLE_NAME ='LOGFILE'  and VESSEL_ID=@VesselCode", new SqlParameter("@VesselCode", Vessel_Code ?? "")).Tables[0];
        }

        /// <summary>
        /// Adds SHORT_NAME and CLIENT_DB_NAME to the sync application table when SHORT_NAME is
        /// missing, then fills them for the configured company.
        /// </summary>
        public static void AddColumnsInJotSynch()
        {

            // Both columns are added only when SHORT_NAME is absent; CLIENT_DB_NAME is not checked
            // on its own.
            string cmdText1 = @"IF not EXISTS(
                                SELECT *
                                FROM sys.columns 
                                WHERE Name      = N'SHORT_NAME'
                                  AND Object_ID = Object_ID(N'TBL_DTL_SYNC_APPLICATION'))
                           
                                BEGIN
                                    ALTER TABLE TBL_DTL_SYNC_APPLICATION
                                    ADD SHORT_NAME VARCHAR(50) NULL 

                                ALTER TABLE TBL_DTL_SYNC_APPLICATION
                                ADD CLIENT_DB_NAME VARCHAR(150) NULL                            
                                END";

            // The fill runs as a separate batch because SQL Server compiles a whole batch before
            // running it, and the new column names would not resolve in the same batch as the
            // ALTER.
            SqlHelper.ExecuteNonQuery(ConnectionString(_connectionString), CommandType.Text, cmdText1);


            // Copies the company short name and sets a fixed database name for the company whose
            // id comes from app settings.
            cmdText1 = @"update SYN
                                    SET SYN.SHORT_NAME= COM.SHORT_NAME,syn.CLIENT_DB_NAME='JOTSHIP'
                                    FROM TBL_DTL_SYNC_APPLICATION SYN 
                                    INNER JOIN JotShip.dbo.TBL_LIB_INF_COMPANY COM ON COM.ID = SYN.Comapny_ID
                                    WHERE COM.ID=" + Utility.ConvertStringToNull(ConfigurationManager.AppSettings["CompanyID"]) + @"          ";

            SqlHelper.ExecuteNonQuery(ConnectionString(_connectionString), CommandType.Text, cmdText1);
        }

        /// <summary>
        /// Returns active file rows for a vessel that are neither synched nor processed.
        /// </summary>
        public static DataTable GetFilefromsynchFilesTable(string Vessel_Code)
        {
            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, "Select * from TBL_DTL_DATA_SYNCH_FILES where Is_Synched=0 and Is_Processed=0 and ACTIVE_STATUS=1 AND VESSEL_ID=@VesselCode", new SqlParameter("@VesselCode", Vessel_Code ?? "")).Tables[0];
        }
        /// <summary>
        /// Marks a file row as synched locally and queues an SQL_UPDATE with the same change, keyed
        /// by GUID only.
        /// </summary>
        public static void UpdateSyncFileAndSyncToShip(string GUID, string Vessel_ID)
        {
            StringBuilder cmdText = new StringBuilder();
            cmdText.Append(" Declare @ID1 INT Update TBL_DTL_DATA_SYNCH_FILES Set Is_Synched=1 Where  GUID='" + GUID + "' AND VESSEL_ID=" + Vessel_ID ?? "");
            cmdText.Append(@" SET @ID1=(select isnull(max(ID)+1,0) from TBL_DTL_DATA_SYNCH)
                           INSERT INTO TBL_DTL_DATA_SYNCH(ID,TABLE_NAME,Data_Details,Vessel_ID,CREATED_BY,DATE_CREATED,ACTIVE_STATUS)
                           VALUES(@ID1,'SQL_UPDATE','Update TBL_DTL_DATA_SYNCH_FILES Set Is_Synched=1 Where  GUID=''" + GUID + "'' '," + Vessel_ID + ",1,GETDATE(),1)");
            SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString());

        }

        /// <summary>
        /// Returns active file rows not yet processed, imported or synched, each with the install
        /// path of the sync application for the current database.
        /// </summary>
        public static DataTable GetSynchFiles(string Vessel_Code)
        {
            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, "Select *,(Select App_Installation_Path from [Jot_Synch].[dbo].TBL_DTL_SYNC_APPLICATION where CLIENT_DB_NAME=DB_NAME() and Active_Status=1) as App_Path from TBL_DTL_DATA_SYNCH_FILES where Is_Processed=0 and Is_Imported=0 and Is_Synched=0 and ACTIVE_STATUS=1 AND VESSEL_ID=@VesselCode", new SqlParameter("@VesselCode", Vessel_Code ?? "")).Tables[0];


        }
        /// <summary>
        /// Marks a file row as imported and processed, then passes a GUID key condition to
        /// SP_JOT_DATASYNC_MULTIPK_DETAILS. Exceptions are discarded.
        /// </summary>
        public static void UpdateIsProcessedInSynchFileTable(string GUID, string Vessel_ID)
        {
            try
            {
                StringBuilder cmdText = new StringBuilder();
                cmdText.Append(" Update TBL_DTL_DATA_SYNCH_FILES Set Is_Imported=1,Is_Processed=1 Where  GUID='" + GUID + "' AND VESSEL_ID=" + Vessel_ID ?? "");
                // The doubled quotes make @PKCondition hold GUID ='<value>' with the value in
                // single quotes.
                cmdText.Append(" Declare @PKCondition nvarchar(max)='' SET @PKCondition = 'GUID =''" + GUID + "''' ");
                cmdText.Append(@" EXEC SP_JOT_DATASYNC_MULTIPK_DETAILS 'TBL_DTL_DATA_SYNCH_FILES', @PKCondition," + Vessel_ID + ", null, null, 6");
                SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString());

            }
            catch (Exception) { }
        }
        /// <summary>
        /// Queues an ATTACHMENT row whose Data_Details is the file name, with key fields '0'.
        /// Exceptions are discarded.
        /// </summary>
        public static void INSERTNOTRECIVEDATTACHMENTFILES(string File_Name, string Vessel_ID)
        {
            try
            {
                StringBuilder cmdText = new StringBuilder();
                cmdText.Append("declare @ID1 int SET @ID1=(select isnull(max(ID)+1,0) from TBL_DTL_DATA_SYNCH)");
                cmdText.Append(@"insert into TBL_DTL_DATA_SYNCH(ID,TABLE_NAME,Data_Details,Vessel_ID,CREATED_BY,DATE_CREATED,ACTIVE_STATUS,PK_FieldNames,PK_FieldValues)   
                                   values(@ID1, 'ATTACHMENT',@FileName," + Vessel_ID.ToString() + ",1, GETDATE(),1, '" + 0 + "', '" + 0 + "')");
                SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString(), new SqlParameter("@FileName", File_Name ?? ""));
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Defragments the indexes of the current database and then records the run time in the
        /// company's LASTRUN setting. Exceptions are discarded, so a failed run leaves LASTRUN
        /// unchanged.
        /// </summary>
        public static void Optimize_Database(int Company_ID)
        {
            try
            {
                StringBuilder cmdText = new StringBuilder();

                // Reorganizes or rebuilds each index partition over 10 percent fragmented and over
                // 25 pages: 18 percent gives REORGANIZE, 45 gives REBUILD, and a PARTITION clause
                // is added when the index has more than one partition.
                cmdText.Append(@" 



                                    SET NOCOUNT ON;

                                    DECLARE @objectid int;

                                    DECLARE @indexid int;

                                    DECLARE @partitioncount bigint;

                                    DECLARE @schemaname nvarchar(130);

                                    DECLARE @objectname nvarchar(130);

                                    DECLARE @indexname nvarchar(130);

                                    DECLARE @partitionnum bigint;

                                    DECLARE @partitions bigint;

                                    DECLARE @frag float;

                                    DECLARE @command nvarchar(4000);

                                    DECLARE @dbid smallint;

                                    -- Conditionally select tables and indexes from the sys.dm_db_index_physical_stats function

                                    -- and convert object and index IDs to names.

                                    SET @dbid = DB_ID();

                                    SELECT

                                        [object_id] AS objectid,

                                        index_id AS indexid,

                                        partition_number AS partitionnum,

                                        avg_fragmentation_in_percent AS frag, page_count

                                    INTO #work_to_do

                                    FROM sys.dm_db_index_physical_stats (@dbid, NULL, NULL , NULL, N'LIMITED')

                                    WHERE avg_fragmentation_in_percent > 10.0  -- Allow limited fragmentation

                                    AND index_id > 0 -- Ignore heaps

                                    AND page_count > 25; -- Ignore small tables

                                    -- Declare the cursor for the list of partitions to be processed.

                                    DECLARE partitions CURSOR FOR SELECT objectid,indexid, partitionnum,frag FROM #work_to_do;

                                    -- Open the cursor.

                                    OPEN partitions;

                                    -- Loop through the partitions.

                                    WHILE (1=1)

                                    BEGIN

                                    FETCH NEXT

                                    FROM partitions

                                    INTO @objectid, @indexid, @partitionnum, @frag;

                                    IF @@FETCH_STATUS < 0 BREAK;

                                    SELECT @objectname = QUOTENAME(o.name), @schemaname = QUOTENAME(s.name)

                                    FROM sys.objects AS o

                                    JOIN sys.schemas as s ON s.schema_id = o.schema_id

                                    WHERE o.object_id = @objectid;

                                    SELECT @indexname = QUOTENAME(name)

                                    FROM sys.indexes

                                    WHERE object_id = @objectid AND index_id = @indexid;

                                    SELECT @partitioncount = count (*)

                                    FROM sys.partitions

                                    WHERE object_id = @objectid AND index_id = @indexid;

                                    -- 30 is an arbitrary decision point at which to switch between reorganizing and rebuilding.

                                    IF @frag < 30.0

                                    SET @command = N'ALTER INDEX ' + @indexname + N' ON ' + @schemaname + N'.' + @objectname + N' REORGANIZE';

                                    IF @frag >= 30.0

                                    SET @command = N'ALTER INDEX ' + @indexname + N' ON ' + @schemaname + N'.' + @objectname + N' REBUILD';

                                    IF @partitioncount > 1

                                    SET @command = @command + N' PARTITION=' + CAST(@partitionnum AS nvarchar(10));

                                    EXEC (@command);

                                    PRINT N'Executed: ' + @command;

                                    END

                                    -- Close and deallocate the cursor.

                                    CLOSE partitions;

                                    DEALLOCATE partitions;

                                    -- Drop the temporary table.

                                    --Select * from #work_to_do

                                    DROP TABLE #work_to_do;");


                // Runs in the same batch after the index loop, so LASTRUN is updated only when the
                // loop finishes without error.
                cmdText.Append(@"
                                   Update [Jot_Synch].[dbo].TBL_DTL_SYNC_CONFIGURATION Set VARIABLE_VALUE=Getdate() Where Active_Status=1 and COMPANY_ID=" + Company_ID + " and VARIABLE='LASTRUN'");
                SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString());
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Deletes archive rows three months old or older, then shrinks the database named by
        /// Client_Name and its files, with the log file expected to be named Client_Name_log.
        /// Exceptions are discarded.
        /// </summary>
        public static void Delete_Archive_Table_Data_More_Then_Months(string Client_Name)
        {
            try
            {
                StringBuilder cmdText = new StringBuilder();
                cmdText.Append(@"DELETE FROM TBL_DTL_DATA_SYNCH_ARCHIVE Where DATE_CREATED<=DATEADD(M,-3, GETDATE())");
                cmdText.Append(@"DBCC SHRINKDATABASE(" + Client_Name + @")");
                cmdText.Append(@"DBCC SHRINKFILE(" + Client_Name + @")");
                cmdText.Append(@"DBCC SHRINKFILE(" + Client_Name + @"_log)");
                SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, cmdText.ToString());
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Returns the most recently created active not-received row for the file name, or an empty
        /// table.
        /// </summary>
        public static DataTable CheckFile(string File_Name)
        {
            return SqlHelper.ExecuteDataset(SynchConfigSettings.JOTConnection, CommandType.Text, "Select TOP(1) * from TBL_DTL_DATA_SYNCH_ATTACHMENT_NOT_RCVD where ACTIVE_STATUS=1 AND FILE_NAME=@FileName ORDER BY DATE_CREATED DESC", new SqlParameter("@FileName", File_Name ?? "")).Tables[0];


        }


        /// <summary>
        /// Passes the unrelated-files table to the mail procedure as a table-valued parameter.
        /// Exceptions are discarded.
        /// </summary>
        public static void SendMailForUnRelatedFiles(DataTable Dt_Unrelated)
        {
            try
            {
                SqlParameter[] Param = { new SqlParameter("@Dt_Unrelated", Dt_Unrelated) };

                SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.StoredProcedure, "Proc_Jot_Send_Mail_Unrelated_Files", Param);
            }
            catch (Exception)
            { }
        }
    }
}
