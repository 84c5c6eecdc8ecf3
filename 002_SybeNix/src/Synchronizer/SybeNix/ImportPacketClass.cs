/*
 * Imports synchronisation packets: each RAR archive in a folder whose name matches a known vessel
 * and company pair is unpacked, and its text payload is replayed against the JOT database.
 * ImportPacketUnZip picks the archives and calls StartImportPacket. That method unpacks one
 * archive, runs Synchronize over the extracted text, and then runs MoveAttachments to place the
 * files that came with it. Synchronize splits the payload into records and sends each one to
 * InsertIntoTable, UpdateTable, raw SQL execution or a DataHelper handler. Per-packet context
 * lives in static fields that are set early and read by the later steps, so these methods depend
 * on being called in this order. On the side where IsOffice() returns 0,
 * CheckForApplicationUpdtaes also writes and runs batch files for upgrade archives found in the
 * same folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;
namespace SybeNix
{
    public partial class ImportPacketClass
    {
        /// <summary>
        /// Vessel id resolved from the archive name in ImportPacketUnZip. Synchronize reads it
        /// later for SQL_STATEMENT, SQL_RESULT and LOGFILE records, for archive rows and for the
        /// failure notification, so it must be set before StartImportPacket runs.
        /// </summary>
        private static int VesselId = 0;
        /// <summary>
        /// Holds the UPDATE statement being built by UpdateTable. Synchronize clears it before each
        /// record and UpdateTable resets its length after a successful run, so nothing from one
        /// record carries into the next.
        /// </summary>
        private static StringBuilder Updatestring = new StringBuilder();
        /// <summary>
        /// Holds a copy of the failed UPDATE with quotes doubled, which is passed to the error-log
        /// helpers. Synchronize clears it before each record.
        /// </summary>
        private static StringBuilder Updatestring_Error_Log = new StringBuilder();
        /// <summary>
        /// Column list of the INSERT being built. InsertIntoTable clears it itself, while the
        /// matching values builder is cleared by Synchronize before each record.
        /// </summary>
        private static StringBuilder InsertFields = new StringBuilder();
        /// <summary>
        /// Values list of the INSERT being built. It is cleared in Synchronize, not in
        /// InsertIntoTable, so InsertIntoTable must only be reached through that loop.
        /// </summary>
        private static StringBuilder InsertValue = new StringBuilder();
        /// <summary>
        /// Column list of the quote-doubled INSERT that is rebuilt for the error log when the real
        /// INSERT fails.
        /// </summary>
        private static StringBuilder InsertFields_Errolog = new StringBuilder();
        /// <summary>
        /// Values list of the quote-doubled INSERT for the error log. Both error builders are
        /// cleared at the start of InsertIntoTable's catch block.
        /// </summary>
        private static StringBuilder InsertValue_Errolog = new StringBuilder();
        /// <summary>
        /// Collects the text that ImportPacketUnZip returns: one line per archive that was
        /// processed, an error line per failed packet, and exception text for archives that threw.
        /// </summary>
        private static StringBuilder OutPutFileList = new StringBuilder();
        /// <summary>
        /// Vessel id as a string, taken from the vessel row that Synchronize looks up. It is
        /// distinct from the int VesselId above, which comes from the archive name. It feeds the
        /// error logs, the packet status calls and MoveAttachments.
        /// </summary>
        private static string Vessel_ID = null;
        /// <summary>
        /// Managing company of the vessel, read from the MANAGED_BY_COMPANY column in Synchronize
        /// and passed only to the error-log helpers.
        /// </summary>
        private static string Company_ID = null;
        /// <summary>
        /// Archive name rebuilt from the text file name by replacing ".txt" with ".rar". The error
        /// paths use it to mark the packet as already imported.
        /// </summary>
        private static string Packet_Name = null;
        /// <summary>
        /// Primary-key names and values of the current record, copied in Synchronize so that
        /// InsertIntoTable and UpdateTable can log them. A record with fewer than four parts leaves
        /// the previous record's values here.
        /// </summary>
        private static string pk_Filed_Nname = "";
        private static string pk_Filed_Value = "";
        /// <summary>
        /// Scans SourcePath for *.RAR archives named in three dash-separated parts, checks the
        /// first two parts against the vessel list for Company_ID, and imports each match.
        /// Exceptions are caught per archive and their text is appended to the result, so one bad
        /// archive does not stop the rest. The return value is the accumulated OutPutFileList text.
        /// </summary>
        public static string ImportPacketUnZip(string SourcePath,int Company_ID)
        {
            // The output builder is static, so it must be emptied here or text from an earlier
            // call would be returned again.
            OutPutFileList.Clear();
            Utility.WriteLogFile("Imported Started", SynchImport.LogFilePath);
            DataTable dt = DataHelper.Get_VesselForImport(Company_ID);
             // The composite key lets Rows.Contains take a two-element array, matched in key
             // order: SHORT_NAME first, then COMPANY_SHORT_NAME.
             dt.PrimaryKey = new DataColumn[] { dt.Columns["SHORT_NAME"], dt.Columns["COMPANY_SHORT_NAME"] };
            string[] files = Directory.GetFiles(SourcePath, "*.RAR");
                foreach (string item in files)
                {
                    try
                    {
                      
                        string fileName = Path.GetFileName(item);

                        Utility.WriteLogFile("files found " +fileName, SynchImport.LogFilePath);
                    
                        // For "ABC-XYZ-01.RAR" this gives {"ABC", "XYZ", "01.RAR"}. Names with
                        // more or fewer dashes fail the length test below and are skipped without
                        // any log entry.
                        string[] FileItem = fileName.Split('-');
                        if (FileItem.Length == 3)
                        {
                            // The two sides read the name parts in opposite order. Here part [1]
                            // is matched as the vessel short name and part [0] as the company
                            // short name; the office branch uses [0] as the vessel and [1] as the
                            // company.
                            if (Utility.IsOffice() == 0)
                            {
                                // Packet From Ship
                                if (dt.Rows.Contains(new string[] { FileItem[1], FileItem[0] }))
                                {
                                     // The vessel id is stored in the static field because
                                     // Synchronize reads it later. GetVesselIDByShortName yields 0
                                     // when no row is found.
                                     VesselId= GetVesselIDByShortName(FileItem[1]);
                                    StartImportPacket(VesselId, SourcePath, fileName, Company_ID,item);
                                    // Runs after every matching archive on this side, so upgrade
                                    // archives in the folder are processed as soon as the first
                                    // packet has been imported.
                                    CheckForApplicationUpdtaes(SourcePath);
                                    
                                }
            
                            }
                            else
                            {
                                // Packet From Office
                                if (dt.Rows.Contains(new string[] {FileItem[0] ,FileItem[1]}))
                                {
                                    // On this side the vessel short name is the first part of the
                                    // archive name.
                                    VesselId = GetVesselIDByShortName(FileItem[0]);
                                    StartImportPacket(VesselId, SourcePath, fileName, Company_ID,item);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exception objects are appended through their ToString text, so the
                        // message and stack trace go into the returned string, not into the log
                        // file.
                        OutPutFileList.Append(ex.InnerException ?? ex);
                    }
                }


                // Each successful entry ends with a newline; the exception text added by the catch
                // above has no separator.
                return OutPutFileList.ToString();
        }

        /// <summary>
        /// The int parameter Vessel_ID hides the static string field of the same name, so inside
        /// this method Vessel_ID means the id passed in by ImportPacketUnZip.
        /// </summary>
        private static void StartImportPacket(int Vessel_ID,string SourcePath,string FileName,int Company_ID,string item)
        {
            // The duplicate check uses the archive file name, such as "ABC-XYZ-01.RAR", as the
            // key.
            if (!DataHelper.IsPacketImported(FileName))
            {
                #region New Packet
                Utility.WriteLogFile("Imported Started for " + FileName, SynchImport.LogFilePath);
                // The archive is expected to hold a text file with the same base name. If that
                // file does not exist after unpacking, nothing else happens and nothing is added
                // to the output list.
                SynchronizerZip.UnZip(SourcePath, FileName);
                if (File.Exists(Path.Combine(SourcePath, Path.GetFileNameWithoutExtension(item) + ".txt")))
                {
                    // Synchronize returns false when any record or table lookup failed. Its early
                    // return for assembly and patch tables counts as success.
                    if (Synchronize(SourcePath, Path.GetFileNameWithoutExtension(item) + ".txt"))
                    {
                        // Attachments are moved whether or not the records imported; only the line
                        // added to the output differs.
                        MoveAttachments(SourcePath, Company_ID);
                        OutPutFileList.Append(item + Environment.NewLine);

                    }
                    else
                    {
                        MoveAttachments(SourcePath, Company_ID);
                        OutPutFileList.Append("Error while procceessing the packet :: "+item + Environment.NewLine);
                    }
                }
               
                #endregion New Packet 
            }
            else
            {
                #region Already Imported Packet 
                // A second delivery of an archive only updates its status for the vessel. The
                // archive is deleted without being unpacked.
                DataHelper.Update_Already_Importd_PacketStatus(Convert.ToString(Vessel_ID), FileName);
                // The path is built by concatenation with a backslash, so SourcePath should not
                // already end in one.
                File.Delete(SourcePath + "\\" + FileName);
                #endregion Already Imported Packet 
            }
        }
        /// <summary>
        /// Replays the records of one extracted text file against the database and returns false if
        /// any record failed. It first resolves the vessel for the packet and sets the static
        /// context fields, then reads each record and sends it to the matching handler. After the
        /// loop it updates the packet status or, on failure on the IsOffice() == 0 side, queues a
        /// notification. In every case except the early return for assembly tables, it deletes the
        /// text, .mcmp and .rar files at the end.
        /// </summary>
        private static bool Synchronize(string Path,string fileName)
        {
            #region Variable Declaration
            bool IsSuccess = true;
            string TableName = "";
            string fieldNameNValues = "";
            string PkFiledNname  = "";
            string PkFieldValues = "";
            string ShipAdmin = "";
            string WhereCondition = "";
            DataTable dtVessel; 
            #endregion Variable Declaration
            #region Data Validation Decalration
            // The two branches differ only in how the vessel short name is taken from the file
            // name: the first four characters here, or the second dash-separated part below.
            if (Utility.IsOffice() == 1)
            {
                // For "ABCD-..." the lookup key is "ABCD". A name shorter than four characters
                // makes Substring throw out of this method.
                dtVessel =DataHelper.GetVessel(fileName.Substring(0,4));
                string UnEncryptedFolderPath = ConfigurationManager.AppSettings["UnEncrypted"].ToString();
                if (!Directory.Exists(UnEncryptedFolderPath))
                {
                    Directory.CreateDirectory(UnEncryptedFolderPath);
                }
                // Files of ten characters or fewer, or packets for an unknown vessel, are not
                // passed to Decompress.
                if (dtVessel.Rows.Count> 0 && File.ReadAllText(Path + "\\" + fileName).Length > 10)
                {
                    Utility.Decompress(Path + "\\" + fileName);
                }
                // The copy path is made by plain concatenation, so the UnEncrypted setting must
                // end with a path separator. An existing copy is overwritten.
                File.Copy(Path + "\\" + fileName, UnEncryptedFolderPath + fileName, true);
                // If GetVessel returned no rows, Rows[0] throws here and the exception reaches the
                // per-archive catch in ImportPacketUnZip.
                Vessel_ID = dtVessel.Rows[0]["ID"].ToString();
                Company_ID = dtVessel.Rows[0]["MANAGED_BY_COMPANY"].ToString();
                // Only a lower-case ".txt" is replaced, so the case of the extension matters for
                // the name used in the error paths.
                Packet_Name = fileName.Replace(".txt", ".rar");
            }
            else
            {
                // Here the file name is expected in the same three-part form as the archive, and
                // part [1] is the vessel short name.
                string[] FileItem = fileName.Split('-');
                dtVessel = DataHelper.GetVessel(FileItem[1]);
                string UnEncryptedFolderPath = ConfigurationManager.AppSettings["UnEncrypted"].ToString();
                if (!Directory.Exists(UnEncryptedFolderPath))
                {
                    Directory.CreateDirectory(UnEncryptedFolderPath);
                }
                if (dtVessel.Rows.Count> 0 && File.ReadAllText(Path + "\\" + fileName).Length > 10)
                {
                    Utility.Decompress(Path + "\\" + fileName);
                }
                File.Copy(Path + "\\" + fileName, UnEncryptedFolderPath + fileName,true);
                Vessel_ID = dtVessel.Rows[0]["ID"].ToString();
                Company_ID = dtVessel.Rows[0]["MANAGED_BY_COMPANY"].ToString();
                Packet_Name = fileName.Replace(".txt", ".rar");
            }
            #endregion Data Validation Decalration
            // If this test fails, no records are read and IsSuccess stays true, so the packet is
            // still marked as done and its files are deleted below.
            if (dtVessel.Rows.Count > 0 && File.ReadAllText(Path + "\\" + fileName).Length > 10)
            {
                Utility.Decompress(Path + "\\" + fileName);
             // Only the text after the first "$$packet~~metadata$$" marker is used, and it is
             // split into records on "~^#~". A file without the marker makes index [1] throw out
             // of this method.
             string[]  rows= File.ReadAllText(Path + "\\" + fileName).Split(new string[]{"$$packet~~metadata$$"}, StringSplitOptions.None)[1].Split(new string[] { "~^#~" }, StringSplitOptions.None);
                
                #region Reading Packet Data
                Utility.WriteLogFile( "Reading Packet Data "  ,SynchImport.LogFilePath);
                // Each record is handled in its own try block, so a failing record sets IsSuccess
                // to false and the loop moves on to the next one.
                foreach (string cell in rows)
                {
                    
                    Utility.WriteLogFile("Reading file content " , SynchImport.LogFilePath);
                    try
                    {
                        #region Variable Reset
                        // The locals and the shared builders are reset here because a record that
                        // fails to parse would otherwise reuse the previous record's table, keys
                        // and SQL.
                        TableName = "";
                        fieldNameNValues = "";
                        PkFiledNname = "";
                        PkFieldValues = "";
                        ShipAdmin = "";
                        WhereCondition = "";
                        Updatestring.Clear();
                        InsertValue.Clear();
                        InsertValue_Errolog.Clear();
                        Updatestring_Error_Log.Clear();
                        #endregion Variable Reset
                        #region Insert Into Table
                        // Data Insertion Into Table
                        #region Data Extraction Cell

                        string[] dataproperty = cell.Split(new string[] { "~~~" }, StringSplitOptions.None);
                        // A record is "table~~~pkNames~~~pkValues~~~fieldData". With fewer than
                        // four parts TableName stays empty, so none of the branches below match
                        // and no archive row is written.
                        if (dataproperty.Length > 3)
                        {
                            TableName = dataproperty[0].ToString().Replace(Environment.NewLine, "");
                            PkFiledNname = dataproperty[1].ToString();
                            PkFieldValues = dataproperty[2].ToString();
                            // The static copies are what InsertIntoTable and UpdateTable pass to
                            // the error log, since those methods receive no key parameters.
                            pk_Filed_Nname = dataproperty[1].ToString();
                            pk_Filed_Value = dataproperty[2].ToString();
                        }
                       

                        #endregion Data Extraction Cell

                        Utility.WriteLogFile(TableName + " found in packet", SynchImport.LogFilePath);
                        // Assembly and patch records end the whole packet. The archive is deleted
                        // and true is returned at once, skipping the remaining records, the status
                        // update and the later cleanup of the text and .mcmp files.
                        if (TableName.ToUpper().Trim() == "APPASSEMBLY" || TableName.ToUpper().Trim() == "SYNCHASSEMBLY" || TableName.ToUpper().Trim() == "APPPATCH" || TableName.ToUpper().Trim() == "DBASSEMBLY")
                        {
                            File.Delete(Path + "\\" + System.IO.Path.GetFileNameWithoutExtension(fileName) + ".rar");
                            return true;
                        }
                        else
                        {
                            if (!String.IsNullOrWhiteSpace(TableName))
                            {
                                // Table data has its single quotes doubled so that the values can
                                // sit inside SQL string literals. SQL_UPDATE text is executed as
                                // written, with only "??" removed.
                                if (TableName.ToUpper().Trim() != "SQL_UPDATE")
                                    fieldNameNValues = dataproperty[3].ToString().Replace("'", "''");
                                else
                                    fieldNameNValues = dataproperty[3].ToString().Replace("??", "");
                            }



                            // This branch handles ordinary table records: it builds a primary-key
                            // WHERE clause from the column types of the target table, then either
                            // inserts or updates.
                            if (TableName.ToUpper().Trim() != "ATTACHMENT" && TableName.ToUpper().Trim() != "SQL_UPDATE" && !String.IsNullOrWhiteSpace(TableName) && TableName.ToUpper().Trim() != "SQL_STATEMENT" 
                                && TableName.ToUpper().Trim() != "SQL_RESULT" && TableName.ToUpper().Trim()!="LOGFILE")
                            {
                                #region IF Not Attachment
                                DataTable dt = null;
                                try
                                {
                                    // The returned table is used only for its column DataTypes,
                                    // which decide below how each value is quoted.
                                    dt = DataHelper.GetTableDataType(TableName);
                                    Utility.WriteLogFile("Getting tables data type  "+TableName, SynchImport.LogFilePath);
                                    int i = 0;
                                    // Starting with "1=1" lets each key column be added with " and
                                    // ". With names "ID##VESSEL_ID", values "5##12" and int
                                    // columns, the result is " where  1=1  and   ID=5 and
                                    // VESSEL_ID=12".
                                    WhereCondition = " where  1=1 ";
                                    //Conctenate Where condition

                                    foreach (string where in PkFiledNname.Split(new string[] { "##" }, StringSplitOptions.None))
                                    {
                                        
                                        WhereCondition = WhereCondition + " and   " + where + "=";
                                        // Key names and values are matched by position after
                                        // splitting on "##"; i is the position. A value list
                                        // shorter than the name list makes the indexer throw into
                                        // the catch below.
                                        if (dt.Columns[where].DataType == typeof(string))
                                        {
                                          WhereCondition=WhereCondition+"'"+  PkFieldValues.Split(new string[] { "##" }, StringSplitOptions.None)[i]+"'";
                                        }
                                        else if (dt.Columns[where].DataType == typeof(int) || dt.Columns[where].DataType == typeof(decimal) || dt.Columns[where].DataType == typeof(double))
                                        {
                                            // Numeric key values are inserted without quotes.
                                            WhereCondition += PkFieldValues.Split(new string[] { "##" }, StringSplitOptions.None)[i];
                                        }
                                        else if (dt.Columns[where].DataType == typeof(DateTime))
                                        {
                                            try
                                            {
                                                // Date keys are normalised to "yyyy/MMM/dd HH:mm",
                                                // for example "2020/Jan/05 14:30".
                                                WhereCondition = WhereCondition + "'" + Convert.ToDateTime(PkFieldValues.Split(new string[] { "##" }, StringSplitOptions.None)[i]).ToString("yyyy/MMM/dd HH:mm") + "'";
                                            }
                                            catch
                                            {
                                                // A value that cannot be parsed as a date is used as
                                                // a quoted literal, as written.
                                                WhereCondition = WhereCondition + "'" + PkFieldValues.Split(new string[] { "##" }, StringSplitOptions.None)[i] + "'";
                                            }
                                        }
                                        else
                                        {
                                            // Any other column type, such as bool or Guid, is
                                            // compared as a quoted literal.
                                            WhereCondition = WhereCondition + "'" + PkFieldValues.Split(new string[] { "##" }, StringSplitOptions.None)[i] + "'";
                                        }
                                        i++;
                                        Utility.WriteLogFile("Packet Where Condition" + WhereCondition, SynchImport.LogFilePath);
                                      
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A lookup failure only marks the packet as failed. Execution
                                    // still falls through to the existence check below, with the
                                    // WHERE text built so far and dt possibly null.
                                    IsSuccess = false;
                                    Utility.WriteLogFile(" Not found " + TableName, SynchImport.LogFilePath);
                                }

                                // The existence query decides between a full INSERT of all fields
                                // and an UPDATE limited by the same WHERE clause.
                                if (!DataHelper.IsRecordExists(TableName, WhereCondition))
                                {
                                        InsertIntoTable(TableName, fieldNameNValues, dt);
                                }
                                else
                                {
                                       UpdateTable(TableName, fieldNameNValues, dt, WhereCondition);
                                }
                                #endregion IF Not Attachment
                            }
                            else if (!String.IsNullOrWhiteSpace(TableName) && TableName == "SQL_STATEMENT")
                            {
                                Utility.WriteLogFile("Sql Statement Recived in Packets", SynchImport.LogFilePath);
                                // These three branches compare the table name exactly, without the
                                // upper-casing and trimming used above, so other spellings of
                                // these names fall through to the final raw-SQL branch.
                                GetDataUsingSqlStatement(TableName, fieldNameNValues, VesselId, PkFiledNname, PkFieldValues);
                            }
                            else if (!String.IsNullOrWhiteSpace(TableName) && TableName == "SQL_RESULT")
                            {
                                Utility.WriteLogFile("Sql Statement Recived in Packets", SynchImport.LogFilePath);
                                // Result records are handed to the DataHelper counterpart through
                                // the wrapper at the end of this class, with the vessel id
                                // converted to a string.
                                ReadSqlStatementResult(TableName, fieldNameNValues, VesselId, PkFiledNname, PkFieldValues);
                            }
                            else if (!String.IsNullOrWhiteSpace(TableName) && TableName == "LOGFILE")
                            {
                                Utility.WriteLogFile("Log request Recived in Packets", SynchImport.LogFilePath);
                                // The LOGFILE record's field data is passed on as the log file
                                // request, together with the vessel id taken from the archive
                                // name.
                                DataHelper.GetLogFiles(fieldNameNValues,VesselId);

                            }
                            else if (!String.IsNullOrWhiteSpace(TableName) && TableName == "ATTACHMENT")
                            {
                            }
                            else if (!String.IsNullOrWhiteSpace(TableName))
                            {
                                // SQL_UPDATE records, and the SQL_* and LOGFILE names in any other
                                // spelling, end up here. Their text is executed as a whole
                                // statement after each '#' is turned into a single quote.
                                Utility.WriteLogFile(fieldNameNValues, SynchImport.LogFilePath);
                                SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, fieldNameNValues.Replace("#","'"));
                                if (fieldNameNValues.ToUpper().Contains("JOT_SYNC_PACKET_STATUS"))
                                {
                                    // The archive call receives everything from the first
                                    // lower-case "where" to the end of the statement. If there is
                                    // none, IndexOf returns -1, Substring throws and the record is
                                    // logged as failed.
                                    string WhereClaue=fieldNameNValues.Substring(fieldNameNValues.IndexOf("where"),fieldNameNValues.Length-fieldNameNValues.IndexOf("where"));
                                    DataHelper.MoveRecordsToArchiveTable(WhereClaue);
                                }

                               
                            }
                        }
                        #endregion Insert  Into Table
                    }
                    catch (Exception ex)
                    {
                        // Any failure in a record is logged under the current table and key. The
                        // packet is also marked as already imported, so a later copy of the same
                        // archive is not replayed.
                        IsSuccess = false;
                        if (Utility.IsOffice() == 0)
                        {
                            // On this side quotes are stripped from the field data before it is
                            // logged; the office branch below strips them only from the message.
                            DataHelper.Update_Error_Log_From_Ship(TableName, pk_Filed_Nname, pk_Filed_Value, fieldNameNValues.Replace("'", ""), Vessel_ID, fieldNameNValues.Replace("'", ""), ex.Message.ToString().Replace("'", ""), Company_ID,Packet_Name);
                            DataHelper.Update_Already_Importd_PacketStatus(Convert.ToString(Vessel_ID), Packet_Name);
                        }
                        else
                        {
                            DataHelper.Update_Error_Log_From_office(TableName, pk_Filed_Nname, pk_Filed_Value, fieldNameNValues, Vessel_ID, fieldNameNValues, ex.Message.ToString().Replace("'", ""), Company_ID,Packet_Name);
                            DataHelper.Update_Already_Importd_PacketStatus(Convert.ToString(Vessel_ID), Packet_Name);
                        }
                        Utility.WriteLogFile(ex.Message + TableName, SynchImport.LogFilePath);
                    }
                    try {
                        // An archive row is written for every record that has a table name,
                        // including records that failed above. Errors here are only logged and do
                        // not change IsSuccess.
                        if(TableName.Length>0)
                        InsertImportedDataintoArchiveTable(VesselId, TableName, PkFiledNname, PkFieldValues, fieldNameNValues,fileName); } catch (Exception ex) { Utility.WriteLogFile("Data Inserting into Archive failed", SynchImport.LogFilePath); }
                }
                
                #endregion Reading Packet Data
            }
            // Only a fully successful packet has its status updated before the files are removed.
            if (IsSuccess)
            {
                Utility.WriteLogFile("Update_PacketStatus", SynchImport.LogFilePath);
                DataHelper.Update_PacketStatus(dtVessel, fileName);
                File.Delete(Path + "\\" + fileName);
                File.Delete(Path + "\\" + fileName + ".mcmp");
                File.Delete(Path + "\\" + System.IO.Path.GetFileNameWithoutExtension(fileName) + ".rar");
                Utility.WriteLogFile("Packet Deleted", SynchImport.LogFilePath);

            }
            // On failure on the IsOffice() == 0 side, today's log file is published as an
            // attachment and a notification SQL batch is queued.
            if (!IsSuccess && Utility.IsOffice()==0)
            {
                string SourceFilePath = SynchImport.LogFilePath;
                string filename = DateTime.Today.ToString("yyyyMMdd")+".txt";
                // The log file is named after today's date, for example "20240105.txt", and is
                // copied over any earlier copy of the same name in the fixed Feedback folder.
                File.Copy(SourceFilePath+"\\"+ filename, System.IO.Path.Combine(@"C:\JotApps\Apps\Uploads\Feedback\", "FBK_LOGFILE_" + filename),true);
                DataHelper.INSERTNOTRECIVEDATTACHMENTFILES("FBK_LOGFILE_" + filename, Vessel_ID);

                #region Send Failure Notification
                // The notification reads Rows[0] of the vessel detail, so a missing vessel makes
                // this throw out of the method.
                DataTable dtVes = DataHelper.GetVessel_Detail(VesselId.ToString());
                string VesselName=dtVes.Rows[0]["VESSEL_NAME"].ToString();
                string Subject = " Log File Received from "+VesselName;
                
                StringBuilder SBSteins = new StringBuilder();
                // The body is HTML text that is embedded in the SQL string below.
                string mailbody = "Dear Support Team,<br/><br/>";
                             mailbody += "<br/>";
                             mailbody += "Log File received from "+ VesselName+" Vessel. <br/>";
                             mailbody += "Error in Packet "+ fileName + ". <br/>";
                             mailbody += "please find attached file. <br/>";



                // This SQL is itself stored as a quoted value inside the INSERT built further
                // down, so every quote it needs is written doubled and becomes single once stored.
                string sql = " DECLARE @MAXID	INT,@U_ID varchar(200),@MAILBODY varchar(max)";
                // New ids are the current maximum plus one, and 1 for an empty table.
                sql += " SELECT @MAXID = ISNULL(MAX(ID), 0) + 1 FROM TBL_DTL_INF_MAIL";
                sql += " SET @U_ID =  newid();";
                sql += " SET @MAILBODY =''" + mailbody+"''";

                        // The body is passed through the JOT_FN_EMAIL_TEMPLATE function together
                        // with a fresh GUID before it is stored.
                        sql += " SET @MAILBODY =  [dbo].[JOT_FN_EMAIL_TEMPLATE] (@MAILBODY,@U_ID)";

                 sql += " INSERT INTO TBL_DTL_INF_MAIL(ID,Subject,Mail_To,Mail_Body,Mail_Type,Created_By,DATE_CREATED,Active_Status)";
                                 // The subject is prefixed with the name of the database on which
                                 // the SQL runs.
                                 sql += " VALUES(@MAXID, DB_NAME()+'' - " + Subject + "'', ''support@helpdesk.example'',@MAILBODY, 128, 1, getdate(), 1)";



                // This batch is appended to the mail SQL and runs in the same batch, which is how
                // it can refer to @MAXID as the MAIL_ID.
                string AttachInsert = " DECLARE @MAXID2 INT,@Application_Path Varchar(1000),@File_Name1 Varchar(500)";
             AttachInsert += " SELECT @MAXID2 = ISNULL(MAX(ID),0)+1 FROM TBL_DTL_CRW_ATTACHMENT";
               // The attachment path is the active installation path of the current company with
               // "\Uploads\Feedback\FBK_LOGFILE_<date>.txt" appended.
               AttachInsert += " SET @Application_Path = (Select App_Installation_Path from [Jot_Synch].[dbo].[TBL_DTL_SYNC_APPLICATION] where Comapny_ID="+Utility.CompanyID()+" AND Active_Status=1)";
               AttachInsert += " SET @File_Name1=''\\Uploads\\Feedback\\''+''FBK_LOGFILE_" + filename + "''";
               AttachInsert += " SET @Application_Path = @Application_Path+@File_Name1";
               AttachInsert += " INSERT INTO TBL_DTL_CRW_ATTACHMENT(ID,MAIL_ID,ATTACHMENT,ATTACHMENT_PATH,DATE_CREATED,CREATED_BY)";
               AttachInsert += " VALUES(@MAXID2,@MAXID,@Application_Path,''FBK_LOGFILE_" + filename + "'',GETDATE(),6)";
                // Both batches are stored as Data_Details of a TBL_DTL_DATA_SYNCH row named
                // SQL_UPDATE, the same table name that the final branch of the record loop runs as
                // raw SQL. The row is linked to the vessel from the archive name.
                SBSteins.Append(" declare @ID1 int \r\n" +
                                       "                                       SET @ID1=(select isnull(max(ID)+1,1) from TBL_DTL_DATA_SYNCH) \r\n" +
                                       "                                       INSERT INTO TBL_DTL_DATA_SYNCH(ID,TABLE_NAME,Data_Details,Vessel_ID,CREATED_BY,DATE_CREATED,ACTIVE_STATUS)\r\n" +
                                       "                                       values(@ID1,'SQL_UPDATE','" +sql +AttachInsert+
                    "'," + VesselId.ToString() + ",1,getdate(),1)");

                // The queued row is written straight to the JOT database and is not run through
                // SqlHelper.
                using (SqlConnection conn = new SqlConnection(SynchConfigSettings.JOTConnection))
                {
                    using (SqlCommand cm = new SqlCommand(SBSteins.ToString()))
                    {
                        cm.Connection = conn;
                        conn.Open();
                        cm.ExecuteNonQuery();
                        conn.Close();
                    }
                }
                #endregion Send Failure Notification
            }
            // This cleanup runs for success and failure alike. File.Delete does not throw when a
            // file is already gone, so repeating the deletes from the success branch does no harm.
            File.Delete(Path + "\\" + fileName + ".mcmp");
            File.Delete(Path + "\\" + fileName);
            File.Delete(Path + "\\" + System.IO.Path.GetFileNameWithoutExtension(fileName) + ".rar");
            return IsSuccess;

        }
        /// <summary>
        /// Builds and runs one INSERT from "name##value" pairs separated by "~^". Each value is
        /// quoted or left bare according to the column's DataType in dtTableFields. If the
        /// statement fails, a quote-doubled copy is rebuilt and written to the error log instead of
        /// being rethrown.
        /// </summary>
        private static void InsertIntoTable(string tableName, string fieldNameValues, DataTable dtTableFields)
        {
            // The values builder is not cleared here; it relies on Synchronize having cleared it
            // before this record.
            InsertFields.Clear();
            Utility.WriteLogFile("Record Inserting INTO " + tableName, SynchImport.LogFilePath);
            InsertFields.Append(" insert into " + tableName + "(");
            InsertValue.Append(" values(");
            // Example: "ID##5~^NAME##Abc~^DT##" holds three fields, and DT has an empty value.
            foreach (string fld in fieldNameValues.Split(new string[] { "~^" }, StringSplitOptions.None))
            {
                try
                {
                    // When a field name is not a column, the indexer returns null and DataType
                    // throws. The catch then logs the pair, and that field is left out of both
                    // lists.
                    if (dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(int) || dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(decimal) || dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(double))
                    {
                        InsertFields.Append("[" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[0] + "],");
                        if (fld.Split(new string[] { "##" }, StringSplitOptions.None)[1].Trim() == "")
                            InsertValue.Append("null,");
                        else
                            InsertValue.Append(fld.Split(new string[] { "##" }, StringSplitOptions.None)[1] + ",");
                    }
                    else if (dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(DateTime))
                    {
                        // Dates are parsed and reformatted as "yyyy-MM-dd HH:mm". An unparsable
                        // date throws and drops the field through the catch.
                        InsertFields.Append("[" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[0] + "],");
                        if (fld.Split(new string[] { "##" }, StringSplitOptions.None)[1].Trim() == "")
                            InsertValue.Append("null,");
                        else
                            InsertValue.Append("'"+Convert.ToDateTime(fld.Split(new string[] { "##" }, StringSplitOptions.None)[1]).ToString("yyyy-MM-dd HH:mm") + "',");
                    }
                    else
                    {
                        InsertFields.Append("[" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[0] + "],");
                        if (fld.Split(new string[] { "##" }, StringSplitOptions.None)[1].Trim() == "")
                            InsertValue.Append("null,");
                        else
                        {
                            // A text value reading NULL in any case is written as the SQL keyword;
                            // any other text is quoted.
                            if (fld.Split(new string[] { "##" }, StringSplitOptions.None)[1].ToUpper().Trim() != "NULL")
                            {
                                InsertValue.Append("'" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[1] + "',");
                            }
                            else
                            {
                                InsertValue.Append(fld.Split(new string[] { "##" }, StringSplitOptions.None)[1] + ",");
                            }
                        }
                    }
                }
                catch
                {
                    // Only the raw pair is logged; the statement is still built from the remaining
                    // fields.
                    Utility.WriteLogFile(fld, SynchImport.LogFilePath);   
                }
            }
            try
            {
                // Both builders end in a trailing comma that is removed here. For the example
                // above, with ID as int, NAME as string and DT as a date, this gives " insert into
                // T([ID],[NAME],[DT]) values(5,'Abc',null)".
                InsertFields = InsertFields.Remove(InsertFields.Length - 1, 1);
                InsertValue = InsertValue.Remove(InsertValue.Length - 1, 1);
                string TXT = InsertFields + ")" + InsertValue + ")";
                Utility.WriteLogFile(TXT, SynchImport.LogFilePath);
                SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text,TXT);
            }
            catch (Exception ex)
            {
                // The failed statement is rebuilt with quotes doubled so that it can be stored
                // inside a SQL string by the error-log helper, together with the database message
                // with its quotes removed.
                string ists = "";
                string Message_ErrorLog = ex.Message.ToString();
                //Fields Are Not matin so rebuild Fields String
                InsertFields_Errolog.Clear();
                InsertValue_Errolog.Clear();
                Utility.WriteLogFile("Record Inserting INTO " + tableName, SynchImport.LogFilePath);
                // The rebuilt text is kept only for the log and is never executed.
                InsertFields_Errolog.Append(" insert into " + tableName + "(");
                InsertValue_Errolog.Append(" values(");
                foreach (string fld in fieldNameValues.Split(new string[] { "~^" }, StringSplitOptions.None))
                {
                    ists = "";
                    try
                    {
                        if (dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(int) || dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(decimal) || dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(double))
                        {
                            InsertFields_Errolog.Append("[" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[0] + "],");
                            if (fld.Split(new string[] { "##" }, StringSplitOptions.None)[1].Trim() == "")
                                InsertValue_Errolog.Append("null,");
                            else
                                InsertValue_Errolog.Append(fld.Split(new string[] { "##" }, StringSplitOptions.None)[1] + ",");
                        }
                        else if (dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(int) || dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(decimal) || dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(double))
                        {
                            InsertFields_Errolog.Append("[" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[0] + "],");
                            if (fld.Split(new string[] { "##" }, StringSplitOptions.None)[1].Trim() == "")
                                InsertValue_Errolog.Append("null,");
                            else
                                InsertValue_Errolog.Append(fld.Split(new string[] { "##" }, StringSplitOptions.None)[1] + ",");
                        }
                        else if (dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(DateTime))
                        {
                            // In the logged copy, dates and text are wrapped in doubled quotes,
                            // unlike the single quotes of the executed statement.
                            InsertFields_Errolog.Append("[" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[0] + "],");
                            if (fld.Split(new string[] { "##" }, StringSplitOptions.None)[1].Trim() == "")
                                InsertValue_Errolog.Append("null,");
                            else
                                InsertValue_Errolog.Append("''"+Convert.ToDateTime(fld.Split(new string[] { "##" }, StringSplitOptions.None)[1]).ToString("yyyy-MM-dd HH:mm") + "'',");
                        }
                        else
                        {
                            InsertFields_Errolog.Append("[" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[0] + "],");
                            if (fld.Split(new string[] { "##" }, StringSplitOptions.None)[1].Trim() == "")
                                InsertValue_Errolog.Append("null,");
                            else
                                InsertValue_Errolog.Append("''" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[1] + "'',");
                        }
                    }
                    catch
                    {
                    }
                }
                try
                {
                    // If nothing was appended, removing the last character can throw. The empty
                    // catch then leaves ists as an empty string.
                    InsertFields_Errolog = InsertFields_Errolog.Remove(InsertFields_Errolog.Length - 1, 1);
                    InsertValue_Errolog = InsertValue_Errolog.Remove(InsertValue_Errolog.Length - 1, 1);
                    ists = InsertFields_Errolog + ")" + InsertValue_Errolog + ")";
                }
                catch (Exception ext) { }
                // The failure is logged under the static key and packet context set by
                // Synchronize. The exception is not rethrown, so the record is not counted as
                // failed in Synchronize.
                if (Utility.IsOffice() == 0)
                {
                    DataHelper.Update_Error_Log_From_Ship(tableName, pk_Filed_Nname, pk_Filed_Value, fieldNameValues, Vessel_ID, ists,Message_ErrorLog.Replace("'",""), Company_ID, Packet_Name);
                }
                else
                {
                    DataHelper.Update_Error_Log_From_office(tableName, pk_Filed_Nname, pk_Filed_Value, fieldNameValues, Vessel_ID, ists, Message_ErrorLog.Replace("'", ""), Company_ID, Packet_Name);
                }
                // The inner exception is logged when there is one, otherwise the exception itself.
                Utility.WriteLogFile((ex.InnerException ?? ex).ToString(), SynchImport.LogFilePath);
            }
        }

        /// <summary>
        /// Builds "update T set [A]=1,[B]='x'", runs it with the WHERE clause from Synchronize, and
        /// on failure writes a quote-doubled copy to the error log. Field handling matches
        /// InsertIntoTable.
        /// </summary>
        private static void UpdateTable(string tableName, string fieldNameValues,DataTable dtTableFields,string whereCondition)
        {
            string ists = "";
            Utility.WriteLogFile("Record already exist in " + tableName, SynchImport.LogFilePath);
            // The builder is expected to be empty here, which Synchronize ensures by clearing it
            // before each record.
            Updatestring.Append("update " + tableName + " set ");
            foreach (string fld in fieldNameValues.Split(new string[] { "~^" }, StringSplitOptions.None))
            {
                try
                {
                    if (dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(int) || dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(decimal) || dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(double))
                    {
                        Updatestring.Append("[" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[0] + "]=");
                        if (fld.Split(new string[] { "##" }, StringSplitOptions.None)[1].Trim() == "")
                            Updatestring.Append("null,");
                        else
                            Updatestring.Append(fld.Split(new string[] { "##" }, StringSplitOptions.None)[1] + ",");
                    }
                    else if (dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(DateTime))
                    {
                        // The date format here ends with a space inside the quotes, for example
                        // '2024-01-05 14:30 '.
                        Updatestring.Append("[" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[0] + "]=");
                        if (fld.Split(new string[] { "##" }, StringSplitOptions.None)[1].Trim() == "")
                            Updatestring.Append("null,");
                        else
                            Updatestring.Append("'"+Convert.ToDateTime(fld.Split(new string[] { "##" }, StringSplitOptions.None)[1]).ToString("yyyy-MM-dd HH:mm ") + "',");
                    }
                    else
                    {
                        Updatestring.Append("[" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[0] + "]=");
                        // For text columns, both an empty value and the word null in any case
                        // become SQL null.
                        if (fld.Split(new string[] { "##" }, StringSplitOptions.None)[1].Trim() == "" || fld.Split(new string[] { "##" }, StringSplitOptions.None)[1].Trim().ToLower()=="null")
                            Updatestring.Append("null,");
                        else
                            Updatestring.Append("'"+fld.Split(new string[] { "##" }, StringSplitOptions.None)[1] + "',");
                    }
                }
                catch 
                {
                    // A field whose name is not a column, or whose date cannot be parsed, is
                    // logged and left out of the SET list.
                    Utility.WriteLogFile(fld, SynchImport.LogFilePath); 
                }
            }
            if (Updatestring.Length > 0)
            {
                try
                {
                    // The trailing comma is removed and the WHERE text is joined with a single
                    // space.
                    Updatestring = Updatestring.Remove(Updatestring.Length - 1, 1);
                    Utility.WriteLogFile(Updatestring.ToString() + " " + whereCondition, SynchImport.LogFilePath);
                    ists = Updatestring.ToString() + " " + whereCondition;
                    SqlHelper.ExecuteNonQuery(SynchConfigSettings.JOTConnection, CommandType.Text, Updatestring.ToString() + " " + whereCondition);
                    // Clearing after success keeps the next record from starting with this
                    // statement.
                    Updatestring.Length = 0;
                }
                catch (Exception ex)
                {
                    string Message_ErrorLog = ex.Message.ToString();
                    // This builder is cleared only in Synchronize before each record, which is
                    // enough because it is built at most once per record.
                    Updatestring_Error_Log.Append("update " + tableName + " set ");
                    foreach (string fld in fieldNameValues.Split(new string[] { "~^" }, StringSplitOptions.None))
                    {
                        try
                        {
                            if (dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(int) || dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(decimal) || dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(double))
                            {
                                Updatestring_Error_Log.Append("[" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[0] + "]=");
                                if (fld.Split(new string[] { "##" }, StringSplitOptions.None)[1].Trim() == "")
                                    Updatestring_Error_Log.Append("null,");
                                else
                                    Updatestring_Error_Log.Append(fld.Split(new string[] { "##" }, StringSplitOptions.None)[1] + ",");
                            }
                            else if (dtTableFields.Columns[fld.Split(new string[] { "##" }, StringSplitOptions.None)[0]].DataType == typeof(DateTime))
                            {
                                Updatestring_Error_Log.Append("[" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[0] + "]=");
                                if (fld.Split(new string[] { "##" }, StringSplitOptions.None)[1].Trim() == "")
                                    Updatestring_Error_Log.Append("null,");
                                else
                                    Updatestring_Error_Log.Append("''"+Convert.ToDateTime(fld.Split(new string[] { "##" }, StringSplitOptions.None)[1]).ToString("yyyy-MM-dd HH:mm ") + "'',");
                            }
                            else
                            {
                                Updatestring_Error_Log.Append("[" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[0] + "]=");
                                if (fld.Split(new string[] { "##" }, StringSplitOptions.None)[1].Trim() == "")
                                    Updatestring_Error_Log.Append("null,");
                                else
                                    Updatestring_Error_Log.Append("''" + fld.Split(new string[] { "##" }, StringSplitOptions.None)[1] + "'',");
                            }
                        }
                        catch 
                        {

                        }
                    }
                    // The last trailing comma is removed before the WHERE text is added.
                    Updatestring_Error_Log = Updatestring_Error_Log.Remove(Updatestring_Error_Log.Length - 1, 1);
                    ists = Updatestring_Error_Log.ToString() + " " + whereCondition;
                    // As with inserts, the failure is logged and swallowed, so Synchronize does
                    // not count it.
                    if (Utility.IsOffice() == 0)
                    {
                        DataHelper.Update_Error_Log_From_Ship(tableName, pk_Filed_Nname, pk_Filed_Value, fieldNameValues, Vessel_ID, ists, Message_ErrorLog.Replace("'", ""), Company_ID,Packet_Name);
                    }
                    else
                    {
                        DataHelper.Update_Error_Log_From_office(tableName, pk_Filed_Nname, pk_Filed_Value, fieldNameValues, Vessel_ID, ists, Message_ErrorLog.Replace("'", ""), Company_ID, Packet_Name);
                    }
                }
            }
            
        }

        /// <summary>
        /// Places the files that arrived with a packet. On the IsOffice() == 0 side, each file
        /// listed by GetSynchFiles for the vessel is copied into folders named in its row, and some
        /// archives are unpacked there. Then any files still in SourcePath are moved to folders
        /// chosen by prefix rules. Any exception outside the inner try blocks is logged and ends
        /// the method.
        /// </summary>
        public static void MoveAttachments(string SourcePath,int Company_ID)
        {
            try{
             DataTable dt1 = DataHelper.Get_CompanyInfo(Company_ID);
            SynchConfigSettings synchSettings = new SynchConfigSettings();
            // The file list is keyed by the static Vessel_ID string that Synchronize set for the
            // packet just processed.
            DataTable dtDataDetails = DataHelper.GetSynchFiles(Vessel_ID);
           
            if (dtDataDetails.Rows.Count > 0)
            {
                string strAttachmentFileName;
                foreach (DataRow row in dtDataDetails.Rows)
                {
                    strAttachmentFileName = row["File_Name"].ToString();
                    // The test joins SourcePath and the name by plain concatenation, so a row is
                    // handled only when that combined path does not exist.
                    if (!File.Exists(SourcePath + strAttachmentFileName))
                    {
                        // On the other side the listed rows are skipped, and only the prefix-rule
                        // sweep further down applies.
                        if (Utility.IsOffice() == 0)
                        {
                             // The extension keeps its dot, for example ".rar". It is compared
                             // upper-cased, so ".RAR" and ".rar" both match.
                             FileInfo file = new FileInfo(strAttachmentFileName);
      string extension = file.Extension;
                            // Rows split by Server_or_Email_PC ("1" or "2") and by whether the
                            // name contains "part" anywhere, compared case-sensitively. Each of
                            // the four combinations has its own branch.
                            if (row["Server_or_Email_PC"].ToString() == "1" && !strAttachmentFileName.Contains("part"))
                            {
                                string CreatedAttachmentFilePath = Path.Combine(SourcePath, strAttachmentFileName);
                                // For a "1" row, the destination is App_Path\Ship_Path. A "2" row
                                // uses Ship_Path alone.
                                string AttachmentSourcePath = Path.Combine(row["App_Path"].ToString()+"\\"+ row["Ship_Path"].ToString(), strAttachmentFileName);
                                File.Copy(CreatedAttachmentFilePath, AttachmentSourcePath,true);
                                DataHelper.UpdateIsProcessedInSynchFileTable(row["GUID"].ToString(), Vessel_ID);
                                File.Delete(CreatedAttachmentFilePath);

                                // The unpacked copy replaces the archive: after UnZip the copied
                                // .rar is deleted from the destination.
                                if (extension.ToUpper() == ".RAR" && row["IS_UNRAR"].ToString() == "1")
                                {
                                    SynchronizerZip.UnZip(row["App_Path"].ToString() + "\\" + row["Ship_Path"].ToString(), strAttachmentFileName);
                                    File.Delete(AttachmentSourcePath);
                                }
                            }
                            else if (row["Server_or_Email_PC"].ToString() == "2" && !strAttachmentFileName.Contains("part"))
                            {
                                
                                    string CreatedAttachmentFilePath = Path.Combine(SourcePath, strAttachmentFileName);
                                    // Same as the "1" case, with the destination taken only from
                                    // Ship_Path.
                                    string AttachmentSourcePath = Path.Combine(row["Ship_Path"].ToString(), strAttachmentFileName);
                                    File.Copy(CreatedAttachmentFilePath, AttachmentSourcePath,true);
                                    DataHelper.UpdateIsProcessedInSynchFileTable(row["GUID"].ToString(), Vessel_ID);
                                    File.Delete(CreatedAttachmentFilePath);
                                    if (extension.ToUpper() == ".RAR" && row["IS_UNRAR"].ToString() == "1")
                                    {
                                        SynchronizerZip.UnZip(row["Ship_Path"].ToString(), strAttachmentFileName);
                                        File.Delete(AttachmentSourcePath);
                                    }
                                   
                                }
                            else if (row["Server_or_Email_PC"].ToString() == "1" && strAttachmentFileName.Contains("part"))
                            {
                                if (extension.ToUpper() == ".RAR" && row["IS_UNRAR"].ToString() == "1")
                                {
                             // The batch file is written next to the destination, named after the
                             // archive without ".rar", for example "Docs.part2.bat".
                             string batchFileToExecute = row["App_Path"].ToString()+"\\"+row["Ship_Path"].ToString()+"\\"+strAttachmentFileName.Replace(".rar","")+".bat";
                                
                                try
                                {
                                    // "Docs.part2.rar" splits into {"Docs", "part2", "rar"}. Names
                                    // with fewer than three dot-separated parts make the index
                                    // below throw into the catch.
                                    string[] filename = strAttachmentFileName.Split('.');
                                    int tempresult;
                                string CreatedAttachmentFilePath = Path.Combine(SourcePath, strAttachmentFileName);
                                string AttachmentSourcePath = Path.Combine(row["App_Path"].ToString() + "\\" + row["Ship_Path"].ToString(), strAttachmentFileName);
                                File.Copy(CreatedAttachmentFilePath, AttachmentSourcePath,true);


                                // The batch first changes to the drive of the current directory:
                                // for "D:\App" the part before ':' is "D".
                                string MyCurrentPath = Environment.CurrentDirectory;


                                string[] Drive = MyCurrentPath.Split(':');

                                TextWriter tsw = new StreamWriter(batchFileToExecute);
                                tsw.WriteLine(Drive[0].ToString()+":");
                                tsw.WriteLine("cd\\");

                                tsw.WriteLine("cd /d " + row["App_Path"].ToString()+"\\"+row["Ship_Path"].ToString());
                                // Extraction always starts from the first volume: "Docs.part2.rar"
                                // leads to "unrar x -r Docs.part1.rar -o+", so whichever part's
                                // row comes first triggers the full extraction.
                                tsw.WriteLine("unrar x -r " + filename[0] + ".part1." + filename[2] + " -o+");
                                  tsw.Close();

                                Process oProcess = new Process();
                                oProcess.EnableRaisingEvents = false;
                                oProcess.StartInfo.FileName = batchFileToExecute;
                                oProcess.StartInfo.CreateNoWindow = true;
                                oProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                // The method waits for the batch to finish so that its exit code
                                // can decide the cleanup.
                                oProcess.Start();
                                oProcess.WaitForExit();
                                tempresult = oProcess.ExitCode;
                                oProcess.Close();
                                // On exit code 0, every "Docs*.rar" file in the destination is
                                // deleted, which removes all volumes there; the copy in SourcePath
                                // is left in place. On a non-zero code, only the SourcePath copy
                                // is deleted. Both outcomes mark the row as processed.
                                if (tempresult == 0)
                                {
                                    
                                    string[] files =Directory.GetFiles(row["App_Path"].ToString() + "\\" + row["Ship_Path"].ToString(), filename[0].ToString() + "*." + filename[2].ToString());
                                    foreach (string fila in files)
                                    {
                                        File.Delete(fila);
                                    }
                                    DataHelper.UpdateIsProcessedInSynchFileTable(row["GUID"].ToString(), Vessel_ID);
                                }
                                else
                                {
                                    File.Delete(CreatedAttachmentFilePath);
                                    DataHelper.UpdateIsProcessedInSynchFileTable(row["GUID"].ToString(), Vessel_ID);
                                }
                                
                               
                                }
                                
                                catch (Exception ex)
                                {
                                    Utility.WriteLogFile(ex.Message, SynchImport.LogFilePath);
                                } finally{
                                     // The batch file is removed whether extraction succeeded,
                                     // failed or threw.
                                     if (File.Exists(batchFileToExecute)) File.Delete(batchFileToExecute);
                                    }
                                }
                                else
                                {
                                    string CreatedAttachmentFilePath = Path.Combine(SourcePath, strAttachmentFileName);
                                    string AttachmentSourcePath = Path.Combine(row["App_Path"].ToString() + "\\" + row["Ship_Path"].ToString(), strAttachmentFileName);
                                    File.Copy(CreatedAttachmentFilePath, AttachmentSourcePath,true);
                                    DataHelper.UpdateIsProcessedInSynchFileTable(row["GUID"].ToString(), Vessel_ID);
                                    File.Delete(CreatedAttachmentFilePath);
                                }

                            }
                            else if (row["Server_or_Email_PC"].ToString() == "2" && strAttachmentFileName.Contains("part"))
                            {
                                if (extension.ToUpper() == ".RAR" && row["IS_UNRAR"].ToString() == "1")
                                {
                             // For "2" rows, the batch is written in Ship_Path and extracts the
                             // archive named in the row itself, not the first volume.
                             string batchFileToExecute = row["Ship_Path"].ToString()+"\\"+strAttachmentFileName.Replace(".rar","")+".bat";
                                
                                try
                                {
                                    string[] filename = strAttachmentFileName.Split('.');
                                    int tempresult;
                                string CreatedAttachmentFilePath = Path.Combine(SourcePath, strAttachmentFileName);
                                string AttachmentSourcePath = Path.Combine(row["Ship_Path"].ToString(), strAttachmentFileName);
                                File.Copy(CreatedAttachmentFilePath, AttachmentSourcePath, true);

                                string MyCurrentPath = Environment.CurrentDirectory;


                                string[] Drive = MyCurrentPath.Split(':');

                                TextWriter tsw = new StreamWriter(batchFileToExecute);
                                tsw.WriteLine(Drive[0].ToString()+":");
                                tsw.WriteLine("cd\\");

                                tsw.WriteLine("cd /d " +  row["Ship_Path"].ToString());
                               tsw.WriteLine("unrar x -r -o+ " + strAttachmentFileName);

                                  tsw.Close();

                                Process oProcess = new Process();
                                oProcess.EnableRaisingEvents = false;
                                oProcess.StartInfo.FileName =batchFileToExecute;
                                oProcess.StartInfo.CreateNoWindow = true;
                                oProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                oProcess.Start();
                                oProcess.WaitForExit();
                                tempresult = oProcess.ExitCode;
                                oProcess.Close();
                                if (tempresult == 0)
                                {
                                    // This pattern has a dot after the base name ("Docs.*.rar"),
                                    // unlike the "1" branch.
                                    string[] files =Directory.GetFiles(row["Ship_Path"].ToString(), filename[0].ToString()+".*." + filename[2].ToString());
                                    foreach (string fila in files)
                                    {
                                        File.Delete(fila);
                                    }
                                }
                                // Here the source copy is deleted and the row marked processed
                                // whatever the exit code was.
                                File.Delete(CreatedAttachmentFilePath); 
                                DataHelper.UpdateIsProcessedInSynchFileTable(row["GUID"].ToString(), Vessel_ID);
                                }
                                
                                catch (Exception ex)
                                {
                                    Utility.WriteLogFile(ex.Message, SynchImport.LogFilePath);
                                }finally{
                                     if (File.Exists(batchFileToExecute)) File.Delete(batchFileToExecute);
                                    }
                                }
                                else
                                {
                                    string CreatedAttachmentFilePath = Path.Combine(SourcePath, strAttachmentFileName);
                                    string AttachmentSourcePath = Path.Combine(row["Ship_Path"].ToString(), strAttachmentFileName);
                                    File.Copy(CreatedAttachmentFilePath, AttachmentSourcePath, true);
                                    DataHelper.UpdateIsProcessedInSynchFileTable(row["GUID"].ToString(), Vessel_ID);
                                    File.Delete(CreatedAttachmentFilePath);
                                }

                            }
                        }
                    }
                }
                
            }
            // Any files still in SourcePath at this point go through the company's attachment
            // rules.
            DirectoryInfo dir = new DirectoryInfo(SourcePath);
            if (dir.GetFiles().Length > 0)
            {

                // Each rule row gives a file-name prefix in VARIABLE and a destination folder in
                // VARIABLE_VALUE. OfficeAttachment is converted to an integer for the query.
                DataTable dt = DataHelper.Get_AttachmentsRules(Company_ID, Utility.ConvertToInteger(synchSettings.OfficeAttachment));
                foreach (DataRow rw in dt.Rows)
                {
                  
                    // When SycnService is true, no folder is created and the files matched below
                    // are left where they are.
                    if (!synchSettings.SycnService == true)
                    {
                        if (!Directory.Exists(rw["VARIABLE_VALUE"].ToString()))
                            Directory.CreateDirectory(rw["VARIABLE_VALUE"].ToString());
                    }
                    // A file matching more than one rule prefix is moved by the first rule that
                    // matches; later rules no longer find it.
                    foreach (var file in dir.GetFiles(Convert.ToString(rw["VARIABLE"]) + "*"))
                    {
                        try
                        {
                            if (synchSettings.SycnService == true)
                            {

                            }
                            else
                            {
                                // Setting only the Archive attribute replaces the others, which
                                // clears ReadOnly so that the delete after the copy can succeed.
                                File.SetAttributes(file.FullName, FileAttributes.Archive);
                                System.IO.File.Copy(file.FullName, Path.Combine(rw["VARIABLE_VALUE"].ToString(), file.Name),true);
                                file.Delete();
                            }

                        }
                        catch (Exception ex) { Utility.WriteLogFile(ex.Message +" Trace :: "+ ex.StackTrace, SynchImport.LogFilePath); }
                    }

                }
            }
            }catch(Exception ex)
            {
                Utility.WriteLogFile(ex.Message + " Trace :: "+ ex.StackTrace, SynchImport.LogFilePath);
            }
        }
        /// <summary>
        /// Clears the given flags with a bitwise AND NOT: ReadOnly|Archive with ReadOnly removed
        /// gives Archive.
        /// </summary>
        private static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            return attributes & ~attributesToRemove;
        }

        /// <summary>
        /// Runs one Directory.GetFiles call per '|'-separated pattern, for example "*.txt|*.rar". A
        /// file matching two patterns appears twice; the sort uses the default string comparer.
        /// </summary>
        public static string[] GetAllFiles(string path, string searchPattern, SearchOption searchOption)
        {
            string[] searchPatterns = searchPattern.Split('|');
            List<string> files = new List<string>();
            foreach (string sp in searchPatterns)
                files.AddRange(Directory.GetFiles(path, sp, searchOption));
            files.Sort();
            return files.ToArray();
        }

        /// <summary>
        /// Looks through SourcePath for upgrade archives. A sync upgrade is run at once through its
        /// own batch file. Application, patch and database upgrades are gathered into one batch
        /// that runs once after the loop. All batches are written to SourcePath\Batchupdate.bat and
        /// delete themselves as their last command.
        /// </summary>
        public static void CheckForApplicationUpdtaes(string SourcePath)
        {
            // The folder is listed again here, so it picks up archives left after the packet
            // imports, and each one is recognised by a substring test on its full path.
            string[] files = Directory.GetFiles(SourcePath, "*.RAR");
            string BatchContentsUpdate = "";
            string BatchContentsApplicationUpdate="";
            // The date-named file, for example "20240105.txt", is the log that the DB script run
            // appends to and that is requested at the end.
            string Filetxt = DateTime.Today.ToString("yyyyMMdd") + ".txt";
            string DbPassword = "";

            Utility.WriteLogFile(files.ToString(), SynchImport.LogFilePath);
                foreach (string item in files)
            {

                Utility.WriteLogFile(item, SynchImport.LogFilePath);
                Utility.WriteLogFile("BatchScript", SynchImport.LogFilePath);
                // Sync Software Update 
                if (item.Contains("JotSync_Upgrade.rar"))
                {

                    // The configured server paths are joined without a separator in most lines, so
                    // the settings need a trailing backslash.
                    BatchContentsUpdate = BatchContentsUpdate + "  move /y " + SourcePath + "\\JotSync_Upgrade.rar " + SynchConfigSettings.SYNCHASSEMBLYSERVER_PATH+" \n";

                    // taskkill /f ends every running process with this image name before the files
                    // it uses are replaced.
                    BatchContentsUpdate=BatchContentsUpdate+"\n taskkill /im JotSynchronizer.exe /f \n";
                    BatchContentsUpdate = BatchContentsUpdate + " unrar x " + SynchConfigSettings.SYNCHASSEMBLYSERVER_PATH + "JotSync_Upgrade.rar " + SynchConfigSettings.SYNCHASSEMBLYSERVER_PATH + " -y \n";
                    BatchContentsUpdate = BatchContentsUpdate + "\n del " + SynchConfigSettings.SYNCHASSEMBLYSERVER_PATH + "\\JotSync_Upgrade.rar" + " /F /Q";
                    BatchContentsUpdate = BatchContentsUpdate + "\n del " + SynchConfigSettings.SYNCHASSEMBLYSERVER_PATH + "\\JotSynchronizer.exe" + " /F /Q";
                    BatchContentsUpdate = BatchContentsUpdate + "\n del " + SynchConfigSettings.SYNCHASSEMBLYSERVER_PATH + "\\SybeNix.dll" + " /F /Q";
                    // The new binaries arrive under the names ".ex_" and ".dl_". The old ones are
                    // deleted first so that the renames can take their names, and then the
                    // executable is started again.
                    BatchContentsUpdate = BatchContentsUpdate + "\n REN " + SynchConfigSettings.SYNCHASSEMBLYSERVER_PATH + "\\JotSynchronizer.ex_ JotSynchronizer.exe";
                    BatchContentsUpdate = BatchContentsUpdate + "\n REN " + SynchConfigSettings.SYNCHASSEMBLYSERVER_PATH + "\\SybeNix.dl_ SybeNix.dll";
                    BatchContentsUpdate = BatchContentsUpdate + "\n start " + SynchConfigSettings.SYNCHASSEMBLYSERVER_PATH+"JotSynchronizer.exe";
                    BatchContentsUpdate = BatchContentsUpdate + "\n del " + SourcePath + "\\Batchupdate.bat" + " /F /Q";
 



                    Utility.WriteLogFile(BatchContentsUpdate, SynchImport.LogFilePath);
                    // This batch is written and awaited inside the loop, so it finishes before any
                    // later archive is handled.
                    File.WriteAllText(SourcePath + "\\Batchupdate.bat", BatchContentsUpdate);
                    Process oProcess = new Process();
                    oProcess.EnableRaisingEvents = true;
                    oProcess.StartInfo.FileName = SourcePath + "\\Batchupdate.bat";
                    oProcess.StartInfo.CreateNoWindow = true;
                    oProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    oProcess.Start();
                    oProcess.WaitForExit();
                    oProcess.Close();
                    BatchContentsUpdate = "";

                }

                // Application Update
                if (item.Contains("JotApp_Upgrade.rar"))
                {
                    try
                    {
                        // The "server" file under the AppPath setting holds a path. Its first
                        // backslash-separated segment, minus the first character, is used as the
                        // host of the UNC copy targets.
                        string ApplicationServerPath = File.ReadAllText(ConfigurationManager.AppSettings["AppPath"] + "\\server");
                        // FindExePath reads the install folder of a fixed executable from the
                        // registry and throws if it is not registered; the catch below then logs
                        // the failure.
                        string ExePath = FindExePath("msaccess.exe");
                        string[] Keywords = ApplicationServerPath.Split('\\');
                        BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + " \n move /y " + SourcePath + "\\JotApp_Upgrade.rar " + SynchConfigSettings.APPASSEMBLYSERVER_PATH + " \n";
                        BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + "unrar x " + SynchConfigSettings.APPASSEMBLYSERVER_PATH + "JotApp_Upgrade.rar " + SynchConfigSettings.APPASSEMBLYSERVER_PATH + " -y \n";
                        // For server text "Xhost\dir" the target becomes \\host\TalriZo$\. If the
                        // first segment is empty, Remove throws after the move and unrar lines
                        // were already appended, and those lines stay in the batch.
                        BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + "\n copy /y " + SynchConfigSettings.APPASSEMBLYSERVER_PATH + "TalriZo.accde  \\\\" + Keywords[0].Remove(0, 1) + "\\TalriZo$\\  \n";
                        BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + "\n copy /y " + SynchConfigSettings.APPASSEMBLYSERVER_PATH + "TalriZo.accde  \\\\" + Keywords[0].Remove(0, 1) + "\\TalriZo$\\Help\\  \n";
                        // After copying, the batch changes to the executable's folder and opens
                        // the new file with it before deleting the archive.
                        BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + "\n cd\\ \n cd "+ExePath+" \n msaccess.exe " + SynchConfigSettings.APPASSEMBLYSERVER_PATH + "TalriZo.accde";
                        BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + "\n del " + SynchConfigSettings.APPASSEMBLYSERVER_PATH + "\\JotApp_Upgrade.rar" + " /F /Q";
                        BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + "\n del " + SourcePath + "\\Batchupdate.bat" + " /F /Q";

                    }
                    catch (Exception ex) { Utility.WriteLogFile("JotApp_Upgrade Failed -" + ex.Message, SynchImport.LogFilePath); }


                }
                // Application Update
                if (item.Contains("Jot_Patch.rar"))
                {
                    // The patch archive is unpacked into APPPATCHSERVER_PATH and its
                    // Jot_Patch.accdb is opened with the same executable.
                    BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + "  move /y " + SourcePath + "\\Jot_Patch.rar " + SynchConfigSettings.APPPATCHSERVER_PATH+" \n";
                    BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + " unrar x " + SynchConfigSettings.APPPATCHSERVER_PATH + "Jot_Patch.rar " + SynchConfigSettings.APPPATCHSERVER_PATH +" -y \n";
                    string ExePath = FindExePath("msaccess.exe");
                    BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + "\n cd\\ \n cd " + ExePath + " \n msaccess.exe " + SynchConfigSettings.APPPATCHSERVER_PATH + "Jot_Patch.accdb";
                    BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + "\n del " + SynchConfigSettings.APPPATCHSERVER_PATH + "\\Jot_Patch.rar" + " /F /Q";
                    BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + "\n del " + SourcePath + "\\Batchupdate.bat" + " /F /Q";
                    

                }

                // DB Scripts Update
                if (item.Contains("Jot_DBUpgrade.rar"))
                {
                    // The DB upgrade unpacks its .sql scripts into DBAssemblySERVER_PATH.
                    BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + "  move /y " + SourcePath + "\\Jot_DBUpgrade.rar " + SynchConfigSettings.DBAssemblySERVER_PATH + " \n";
                    BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + "unrar x " + SynchConfigSettings.DBAssemblySERVER_PATH + "Jot_DBUpgrade.rar " + SynchConfigSettings.DBAssemblySERVER_PATH + " -y \n";

                    /**** Read Connecting from Database ****/

                    SqlConnectionStringBuilder jotConnectionString = new SqlConnectionStringBuilder(SynchConfigSettings.JOTConnection);
                    // The server and password for sqlcmd come from the JOT connection string. The
                    // password is also kept so it can be masked in the log.
                    string DatasourceIP = jotConnectionString.DataSource;
                    DbPassword = jotConnectionString.Password;
                    // Read Data FRom Folder
                    BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + " for %%G in (" + SynchConfigSettings.DBAssemblySERVER_PATH + "*.sql) do sqlcmd /S " + DatasourceIP + " -U sa -P " + jotConnectionString.Password + " /d  " + jotConnectionString.InitialCatalog + " -i\"%%G\" >> " + SynchImport.LogFilePath + "\\" + Filetxt;
                    BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + "\n del " + SynchConfigSettings.DBAssemblySERVER_PATH + "\\Jot_DBUpgrade.rar" + " /F /Q";
                    BatchContentsApplicationUpdate = BatchContentsApplicationUpdate + "\n del " + SourcePath + "\\Batchupdate.bat" + " /F /Q";

                }
            }
            // Nothing runs unless one of the application, patch or DB archives was found.
            if (BatchContentsApplicationUpdate.Length > 0)
            {
                string LoggedContents = BatchContentsApplicationUpdate;
                // The batch is logged with the database password replaced by "****"; the file
                // written to disk keeps the real password.
                if (!String.IsNullOrEmpty(DbPassword))
                    LoggedContents = LoggedContents.Replace(DbPassword, "****");
                Utility.WriteLogFile( LoggedContents, SynchImport.LogFilePath);
                File.WriteAllText(SourcePath + "\\Batchupdate.bat", BatchContentsApplicationUpdate);
                Process oProcess1 = new Process();
                oProcess1.EnableRaisingEvents = true;
                oProcess1.StartInfo.FileName = SourcePath + "\\Batchupdate.bat";
                oProcess1.StartInfo.CreateNoWindow = true;
                oProcess1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                oProcess1.Start();
                oProcess1.WaitForExit();
                oProcess1.Close();
                // The batch and every upgrade archive are deleted after the run. File.Delete does
                // not throw when one of them is already gone.
                File.Delete(SourcePath + "\\Batchupdate.bat");
                File.Delete(SynchConfigSettings.SYNCHASSEMBLYSERVER_PATH + "JotSync_Upgrade.rar ");
                File.Delete(SynchConfigSettings.APPASSEMBLYSERVER_PATH + "JotApp_Upgrade.rar");
                File.Delete(SynchConfigSettings.APPPATCHSERVER_PATH + "Jot_Patch.rar");
                File.Delete(SynchConfigSettings.DBAssemblySERVER_PATH + "Jot_DBUpgrade.rar");
               
                // Requests today's log, which now holds the sqlcmd output, under its base name
                // ("20240105") for the vessel from the last imported archive.
                DataHelper.GetLogFiles(Path.GetFileNameWithoutExtension(Filetxt), VesselId);
            }
            

        }
        /// <summary>
        /// The exe argument is not used: the subkey is always the fixed App Paths entry. If that
        /// key or its Path value is missing, the call throws a NullReferenceException.
        /// </summary>
        public static string FindExePath(string exe)
        {
            RegistryKey Key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\MSACCESS.exe");
            object Value = Key.GetValue("Path");
            return Value.ToString();
        }
        /// <summary>
        /// Looks up the Content Type value under HKEY_CLASSES_ROOT for the extension and falls back
        /// to "application/unknown" when the key or value is absent.
        /// </summary>
        public static string GetMimeTypeByWindowsRegistry(string fileNameOrExtension)
        {
            string mimeType = "application/unknown";
            // "report.PDF" becomes ".pdf"; a bare "PDF" becomes ".PDF", which still matches
            // because registry key names are case-insensitive.
            string ext = (fileNameOrExtension.Contains(".")) ? Path.GetExtension(fileNameOrExtension).ToLower() : "." + fileNameOrExtension;
            RegistryKey regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ext);
            if (regKey != null && regKey.GetValue("Content Type") != null)
                mimeType = regKey.GetValue("Content Type").ToString();
            return mimeType;
        }
        #region Insert Into Imported archive
        /// <summary>
        /// Passes a record straight to DataHelper. Synchronize calls it once per record that has a
        /// table name and catches its errors there.
        /// </summary>
        public static void InsertImportedDataintoArchiveTable(int VesselId, string TableName, string PkFielNames, string PkFieldValues, string DataDetails,string PacketName)
        {
            DataHelper.InsertImportedDataintoArchiveTable(VesselId, TableName, PkFielNames, PkFieldValues, DataDetails,PacketName);
        }
        #endregion Insert Into Imported archive
        #region GetVessel
        /// <summary>
        /// Returns 0 both when no vessel row exists and when the lookup throws, so callers cannot
        /// tell these cases apart.
        /// </summary>
        public static int GetVesselIDByShortName(string ShortName)
        {
            int VesselID = 0;
            try
            {
                DataTable dtVessel = DataHelper.GetVessel(ShortName);
                if (dtVessel.Rows.Count > 0)
                {
                    VesselID = Utility.ConvertToInteger(dtVessel.Rows[0]["ID"]);
                }
            }
            catch (Exception ex)
            {
                Utility.WriteLogFile("Error while retiriving to Vessel infromation", SynchImport.LogFilePath);
            }
            return VesselID;
        }
        #endregion GetVessel

        /// <summary>
        /// Converts the vessel id to a string and forwards an SQL_RESULT record to DataHelper
        /// unchanged.
        /// </summary>
        public static void ReadSqlStatementResult(string tableName, string fieldNameValues,int VesselId, string pkFiledNname,string pkFiledValue)
        {
           
          DataHelper.ReadSqlStatementResult(tableName, fieldNameValues, VesselId.ToString(), pkFiledNname, pkFiledValue);
           

        }

        
    }
}
