/*
 * Pulls import packets out of mail and then unpacks them from the import folder for one company.
 * ImportPacket loads that company's settings and log path into static fields, optionally reads
 * mail, then hands the import folder to the unzip step. ReadPacketFromEmail chooses one of three
 * readers: the office Outlook reader, the vessel Outlook reader, or the MailApi reader. Each
 * reader saves matching attachments to disk and then moves, empties or deletes the source mail.
 * The Outlook readers return how many filtered items were not reached, and callers keep calling
 * them until that count is zero. Every method depends on ImportPacket having set ConfigSettings
 * and LogFilePath first.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using System.Configuration;

namespace SybeNix
{
    public class SynchImport
    {
        #region Variable Declaration
        /// <summary>
        /// Set by ImportPacket for the company being imported; the readers read SycnImportPath from
        /// it, so calling them before ImportPacket leaves it null.
        /// </summary>
        private static SynchConfigSettings ConfigSettings;
        /// <summary>
        /// Log target for every WriteLogFile call in this class; it stays empty until ImportPacket
        /// copies it from the company settings.
        /// </summary>
        public static string LogFilePath = "";
        private static string InboxMailID = null;
        /// <summary>
        /// Mail account name written by ReadPacketFromEmail. ReadInboxUsingOutlook opens its inbox
        /// from this field, not from its own parameter, so the field must be set before that call.
        /// </summary>
        private static string InboxEmailOutlook;
        private static string IsEmailEanbled;
        #endregion

        #region Import Execuation

        /// <summary>
        /// Mail is read only when IsManualImport is not 1. For example, 1 skips straight to
        /// unzipping files already placed in the import folder, while 0 or any other value fetches
        /// mail first. The unzip result string is returned unchanged.
        /// </summary>
        public static string ImportPacket(int ComapnyID, MailApi MailApi, int IsManualImport)
        {
            // Settings are rebuilt on every call, so a later call for another company replaces the
            // shared static settings and log path.
            ConfigSettings = new SynchConfigSettings(ComapnyID);
            LogFilePath = ConfigSettings.SycnLogPath;
            Utility.WriteLogFile("Config Settings retrieved ", LogFilePath);
            if (IsManualImport != 1)
                ReadPacketFromEmail(ComapnyID, MailApi);

            string Attachments = SybeNix.ImportPacketClass.ImportPacketUnZip(ConfigSettings.SycnImportPath, ComapnyID);
            return Attachments;
        }
        /// <summary>
        /// Chooses the mail source. A nonzero IsOffice result uses the office account from
        /// settings. Otherwise the first row of the company's vessel mail table supplies the
        /// account, and ReadOutlook decides between Outlook and MailApi.
        /// </summary>
        private static void ReadPacketFromEmail(int ComapnyID, MailApi MailApi)
        {
            Utility.WriteLogFile("Retrieving Email Settings", LogFilePath);
            if (Utility.IsOffice() != 0)
            {
                InboxEmailOutlook = SynchConfigSettings.OfficeEmail;
                Utility.WriteLogFile(InboxEmailOutlook, LogFilePath);
                IsEmailEanbled = "1";
                Utility.WriteLogFile("Reading Outlook Inbox", LogFilePath);
                int item = 1;
                // The office reader returns the number of filtered items it did not get through.
                // Repeating until it returns zero or less lets later passes pick up what an
                // earlier pass left behind.
                do
                {
                    item = SybeNix.SynchImport.ReadOfficeInboxUsingOutlook(InboxEmailOutlook);
                } while (item > 0);
            }
            else
            {
                DataTable emails = DataHelper.Get_VesselEmail(ComapnyID);
                // Only row 0 is used; a company with no vessel mail row makes Rows[0] throw, and
                // nothing in this method catches it.
                InboxEmailOutlook = emails.Rows[0]["Email_ID1"].ToString();
                IsEmailEanbled = emails.Rows[0]["EMAIL_ENABLED"].ToString();
                Utility.WriteLogFile(InboxEmailOutlook, LogFilePath);
                if (Utility.ReadOutlook() == 1)
                {
                    Utility.WriteLogFile("Reading Outlook Inbox", LogFilePath);
                    int emailCount = 1;
                    // Same repeat-until-zero contract as the office branch, here driven by
                    // ReadInboxUsingOutlook's return value.
                    do
                    {
                        emailCount = SybeNix.SynchImport.ReadInboxUsingOutlook(InboxEmailOutlook);
                    } while (emailCount > 0);
                }
                else
                {
                    Utility.WriteLogFile("Reading Amosconnect Inbox", LogFilePath);
                    ReadInboxForAmosConnect(MailApi, ComapnyID);
                }
            }
        }
        /// <summary>
        /// Handles one pass over the vessel inbox. It keeps only items from the office sender whose
        /// subject contains the marker text. Each match is moved into a Jot_Temp subfolder, every
        /// attachment there is saved to the import folder, and the subfolder is then emptied. The
        /// return value counts the items this pass did not visit.
        /// </summary>
        public static int ReadInboxUsingOutlook(string InboxEmail)
        {
            Utility.WriteLogFile("Email Reading Started", LogFilePath);
            JOTMailSettings emailSettings = new JOTMailSettings();
            Microsoft.Office.Interop.Outlook.Application Olapplication = emailSettings.CreateOrAttachToOutlookApplication();

            // The store is looked up by the account name in the static field, and its "Inbox"
            // subfolder is opened. An unknown account name throws here, outside any try block.
            MAPIFolder inboxFolder = Olapplication.ActiveExplorer().Session.Folders[InboxEmailOutlook].Folders["Inbox"];

            Utility.WriteLogFile("Email from " + InboxEmailOutlook, LogFilePath);
            Items inboxItems = inboxFolder.Items;
            MailItem newEmail = null;
            MailItem detachment = null;
            string FromEmailOutlook = SynchConfigSettings.OfficeEmail;
            // Restrict narrows the collection to mail whose sender address equals the office
            // address. The address is pasted into the filter text between single quotes.
            inboxItems = inboxItems.Restrict("[SenderEmailAddress] ='" + FromEmailOutlook + "'");
            Utility.WriteLogFile("Count of Email : " + inboxItems.Count.ToString(), LogFilePath);

            // Starts at the filtered count and is decremented once per visited item. A full pass
            // returns 0, while an exception escaping the loop returns the number still unvisited.
            int numberOfEmail = inboxItems.Count;
            Folders oFolder = inboxFolder.Folders;
            MAPIFolder MovedFolder = null;
            Items newEmailItems = null;
            // Once set to true, this flag is never cleared for the rest of this call. That blocks
            // emptying Jot_Temp for all later items in the pass.
            bool saveFailed = false;
            try
            {
                foreach (object collectionItem in inboxItems)
                {
                    try
                    {
                        Utility.WriteLogFile("collectionItem", LogFilePath);
                        numberOfEmail--;
                        newEmail = collectionItem as MailItem;
                        Utility.WriteLogFile("newEmail", LogFilePath);
                        // The subject check is case-sensitive here, unlike the upper-cased checks
                        // in the office readers.
                        if (newEmail != null && newEmail.Subject.Contains("JOT Update from"))
                        {
                            Utility.WriteLogFile("Email found", LogFilePath);
                            // Jot_Temp is searched for by name among the inbox subfolders. It is
                            // created only if it is absent, so repeated runs reuse the same
                            // folder.
                            foreach (MAPIFolder item in inboxFolder.Folders)
                            {
                                if (item.Name == "Jot_Temp")
                                {
                                    MovedFolder = item;
                                }
                            }
                            if (MovedFolder == null)
                            {
                                // Creates Jot_Temp as a mail folder under the inbox.
                                MovedFolder = (MAPIFolder)oFolder.Add("Jot_Temp", OlDefaultFolders.olFolderInbox);
                            }
                            newEmail.Move(MovedFolder);
                            newEmailItems = MovedFolder.Items;
                            Utility.WriteLogFile("Email Moved in Jot_Temp", LogFilePath);
                            // Every item now in Jot_Temp is processed, not only the one just
                            // moved. This also picks up anything left there by an earlier pass
                            // that failed to save.
                            foreach (var item in newEmailItems)
                            {
                                detachment = item as MailItem;
                                try
                                {
                                    if (detachment.Attachments.Count > 0)
                                    {
                                        // Outlook attachment collections are 1-based, so a mail
                                        // with 2 attachments is read at indexes 1 and 2. Each file
                                        // is saved under its own name in the import folder, in
                                        // place of any file with the same name.
                                        for (int i = 1; i <= detachment.Attachments.Count; i++)
                                        {
                                            detachment.Attachments[i].SaveAsFile(ConfigSettings.SycnImportPath + "\\" + detachment.Attachments[i].FileName);
                                        }
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    saveFailed = true;
                                    Utility.WriteLogFile("Failed while saving packet in Import folder", LogFilePath);

                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Utility.WriteLogFile("Failing at level 2", LogFilePath);

                    }
                    // Runs after every visited item, matching or not, once Jot_Temp is known. It
                    // deletes the first item until the folder is empty. Skipping this after a save
                    // failure keeps the mail there for the next pass.
                    if (MovedFolder != null && !saveFailed)
                    {
                        MailItem detachment1 = null;
                        while (MovedFolder.Items.Count > 0)
                        {
                            detachment1 = (MailItem)MovedFolder.Items.GetFirst();
                            detachment1.Delete();
                        }
                    }
                }



            }
            catch (System.Exception ex)
            {
                // Only the first 11 characters of the message are compared. A message starting
                // with "Cannot save" shows a prompt naming the import folder; any other error ends
                // the pass silently.
                string errorGenerated = ex.Message.Substring(0, 11);
                if (errorGenerated == "Cannot save")
                {
                    MessageBox.Show("Create Folder" + ConfigSettings.SycnImportPath);
                }
            }
            return numberOfEmail;

        }
        /// <summary>
        /// Handles one pass over the office inbox. It takes mail whose subject contains either
        /// marker and deletes any received before a fixed cutoff. For newer mail, each attachment
        /// is saved to a folder found from the attachment's name, and the mail is moved to the
        /// "Processed" folder. It returns the count of filtered items not visited, and returns 0 if
        /// setup fails.
        /// </summary>
        public static int ReadOfficeInboxUsingOutlook(string InboxEmail)
        {
            int numberOfEmail = 0;
            try
            {
                Utility.WriteLogFile("Email Reading Started", LogFilePath);
                JOTMailSettings emailSettings = new JOTMailSettings();
                Microsoft.Office.Interop.Outlook.Application Olapplication = emailSettings.CreateOrAttachToOutlookApplication();

                MAPIFolder inboxFolder = Olapplication.ActiveExplorer().Session.Folders[InboxEmail].Folders["Inbox"];
                // Both folders must already exist under the account. If either is missing, the
                // outer catch logs the error and the method returns 0, which ends the caller's
                // loop.
                MAPIFolder Processedbox = Olapplication.ActiveExplorer().Session.Folders[InboxEmail].Folders["Processed"];

                // The company here comes from the application config, not from ImportPacket's
                // argument. Its first vessel mail row is used only for the log line below.
                int CompanyId = Convert.ToInt32(ConfigurationManager.AppSettings["CompanyID"]);
                DataTable emails = DataHelper.Get_VesselEmail(CompanyId);
                string EmailIdOutlook = emails.Rows[0]["Email_ID1"].ToString();

                Utility.WriteLogFile("Email from " + EmailIdOutlook, LogFilePath);
                Items inboxItems = inboxFolder.Items;
                MailItem newEmail = null;

                // The @SQL DASL form lets "like" with % wildcards match the markers anywhere in
                // the subject. Mail matching either marker passes the filter.
                string filter = "@SQL=\"urn:schemas:httpmail:subject\" like '%JOT Update from%' OR \"urn:schemas:httpmail:subject\" like '%MDF Log Update%'";
                inboxItems = inboxItems.Restrict(filter);
                Utility.WriteLogFile("Count of Email : " + inboxItems.Count.ToString(), LogFilePath);

                numberOfEmail = inboxItems.Count;
                try
                {
                    foreach (object collectionItem in inboxItems)
                    {
                        try
                        {
                            Utility.WriteLogFile("collectionItem", LogFilePath);
                            numberOfEmail--;
                            newEmail = collectionItem as MailItem;
                            Utility.WriteLogFile("newEmail", LogFilePath);
                            // The subject is checked again in upper case, so the result does not
                            // depend on the letter case of the markers.
                            if (newEmail != null && (newEmail.Subject.ToUpper().Contains("JOT UPDATE FROM") || newEmail.Subject.ToUpper().Contains("MDF LOG UPDATE")))
                            {
                                Utility.WriteLogFile("Email found", LogFilePath);
                                try
                                {
                                    Utility.WriteLogFile("Count of Email : " + newEmail.ReceivedTime.ToString(), LogFilePath);
                                    // Mail older than the cutoff is deleted without saving its
                                    // attachments or moving it to Processed.
                                    if (newEmail.ReceivedTime < Utility.ConvertDateToNull("2015/03/10"))
                                    {
                                        Utility.WriteLogFile("Deleting Emails ", LogFilePath);
                                        newEmail.Delete();
                                    }
                                    else
                                    {
                                        try
                                        {
                                            Utility.WriteLogFile("else condition", LogFilePath);
                                            if (newEmail.Attachments.Count > 0)
                                            {
                                                for (int i = 1; i <= newEmail.Attachments.Count; i++)
                                                {
                                                    // The target folder is resolved separately for each
                                                    // attachment. One mail can therefore spread its
                                                    // files over several folders.
                                                    string ImportPath = OfficeImportFolder(newEmail.Attachments[i].FileName);
                                                    Utility.WriteLogFile("fileName" + newEmail.Attachments[i].FileName, LogFilePath);
                                                    newEmail.Attachments[i].SaveAsFile(ImportPath + "\\" + newEmail.Attachments[i].FileName);
                                                }
                                            }
                                            // The mail is moved only after all of its attachments
                                            // are saved. If any save or folder lookup throws, the
                                            // mail stays in the inbox and the error is logged.
                                            newEmail.Move(Processedbox);
                                        }
                                        catch (System.Exception ex)
                                        {
                                            Utility.WriteLogFile("Delete Fails" + ex.Message, LogFilePath);
                                        }
                                    }
                                }
                                catch
                                {
                                    Utility.WriteLogFile("Failing at level 1", LogFilePath);
                                }
                            }
                        }
                        catch
                        {
                            Utility.WriteLogFile("Failing at level 2", LogFilePath);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    string errorGenerated = ex.Message.Substring(0, 11);
                    if (errorGenerated == "Cannot save")
                    {
                        MessageBox.Show("Create Folder" + ConfigSettings.SycnImportPath);
                    }
                }
            }
            catch (System.Exception e)
            {
                Utility.WriteLogFile(e.Message, LogFilePath);
            }
            return numberOfEmail;
        }


        /// <summary>
        /// Works like the office reader but is limited to the log-update subject marker. It uses
        /// the account passed in for both the folders and the log line. The return contract is the
        /// same: the count of filtered items not visited, or 0 if setup fails.
        /// </summary>
        public static int ReadOfficeMDFInboxUsingOutlook(string InboxEmail)
        {
            int numberOfEmail = 0;
            try
            {
                Utility.WriteLogFile("Email Reading Started", LogFilePath);
                JOTMailSettings emailSettings = new JOTMailSettings();
                Microsoft.Office.Interop.Outlook.Application Olapplication = emailSettings.CreateOrAttachToOutlookApplication();


                MAPIFolder inboxFolder = Olapplication.ActiveExplorer().Session.Folders[InboxEmail].Folders["Inbox"];
                MAPIFolder Processedbox = Olapplication.ActiveExplorer().Session.Folders[InboxEmail].Folders["Processed"];
                Utility.WriteLogFile("Email from " + InboxEmail, LogFilePath);
                Items inboxItems = inboxFolder.Items;
                MailItem newEmail = null;

                // Unlike the office reader, only the log-update marker is matched here, so mail
                // with the other marker stays in the inbox.
                string filter = "@SQL=\"urn:schemas:httpmail:subject\" like '%MDF Log Update%'";
                inboxItems = inboxItems.Restrict(filter);
                Utility.WriteLogFile("Count of Email : " + inboxItems.Count.ToString(), LogFilePath);

                numberOfEmail = inboxItems.Count;
                try
                {
                    foreach (object collectionItem in inboxItems)
                    {
                        try
                        {
                            Utility.WriteLogFile("collectionItem", LogFilePath);
                            numberOfEmail--;
                            newEmail = collectionItem as MailItem;
                            Utility.WriteLogFile("newEmail", LogFilePath);
                            if (newEmail != null && newEmail.Subject.ToUpper().Contains("MDF LOG UPDATE"))
                            {
                                Utility.WriteLogFile("Eamil found", LogFilePath);

                                try
                                {
                                    Utility.WriteLogFile("Count of Email : " + newEmail.ReceivedTime.ToString(), LogFilePath);
                                    // Mail received before the same fixed cutoff is deleted
                                    // unread, as in the office reader.
                                    if (newEmail.ReceivedTime < Utility.ConvertDateToNull("2015/03/10"))
                                    {
                                        Utility.WriteLogFile("Deleting Emails ", LogFilePath);
                                        newEmail.Delete();
                                    }
                                    else
                                    {
                                        try
                                        {
                                            Utility.WriteLogFile("else condition", LogFilePath);
                                            if (newEmail.Attachments.Count > 0)
                                            {
                                                for (int i = 1; i <= newEmail.Attachments.Count; i++)
                                                {
                                                    string ImportPath = OfficeImportFolder(newEmail.Attachments[i].FileName);
                                                    Utility.WriteLogFile("fileName" + newEmail.Attachments[i].FileName, LogFilePath);
                                                    newEmail.Attachments[i].SaveAsFile(ImportPath + "\\" + newEmail.Attachments[i].FileName);
                                                }
                                            }
                                            // As in the office reader, the move to Processed
                                            // happens only after every attachment has been saved.
                                            newEmail.Move(Processedbox);
                                        }
                                        catch (System.Exception ex)
                                        {
                                            Utility.WriteLogFile("Delete Fails" + ex.Message, LogFilePath);
                                        }
                                    }

                                }
                                catch
                                {
                                    Utility.WriteLogFile("Failing at level 1", LogFilePath);
                                }
                            }
                        }
                        catch
                        {
                            Utility.WriteLogFile("Failing at level 2", LogFilePath);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    string errorGenerated = ex.Message.Substring(0, 11);
                    if (errorGenerated == "Cannot save")
                    {
                        MessageBox.Show("Create Folder" + ConfigSettings.SycnImportPath);
                    }
                }
            }
            catch (System.Exception e)
            {
                Utility.WriteLogFile(e.Message, LogFilePath);
            }
            return numberOfEmail;
        }

        /// <summary>
        /// Reads mail through MailApi until Next reports no more mail. For each envelope whose
        /// subject contains the marker, it reads the body and attachment list. Attachments with
        /// long enough names are moved into the import folder, and the mail is deleted.
        /// </summary>
        public static void ReadInboxForAmosConnect(MailApi MailApi, int Company_ID)
        {
            try
            {
                bool emailFound = false;
                string void_id = "";
                string sender_emailaddress = "";
                string sender_display = "";
                string email_subject = "";
                string email_body = "";
                string receiveddate = "";

                string moveFilePath = "";

                bool isFileAttached = false;
                string strFileName = "";
                string strFilePath = "";
                // Reset runs before the first Next, so the walk through the mailbox starts again
                // on every call.
                MailApi.Reset();
                Utility.WriteLogFile("Email Reading started by MAPI", LogFilePath);
                do
                {
                    MailEnvelop newEnvelop = new MailEnvelop();
                    Utility.WriteLogFile("Email strt 1", LogFilePath);
                    // Each pass starts with a fresh envelope whose subject is preset to the marker
                    // text before Next fills it in.
                    newEnvelop.subject = "JOT UPDATE FROM";


                    try
                    {
                        // First get the email envelope.
                        emailFound = MailApi.Next(ref newEnvelop);
                        Utility.WriteLogFile("Email Environment ID" + void_id, LogFilePath);
                        Utility.WriteLogFile("Email Deleting Start", LogFilePath);
                        if (!String.IsNullOrWhiteSpace(void_id))
                        {
                            Utility.WriteLogFile("Email Deleting", LogFilePath);
                        }


                        // then get the body and attchments.
                        if (emailFound)
                        {
                            // Derived from the read flag and attachment count: a read mail with
                            // attachments gives 2 + 1 = 3, and an unread mail without attachments
                            // gives 0.
                            int email_Atts = 0;
                            if (!newEnvelop.unread) email_Atts = 2;
                            if (newEnvelop.atts != 0) email_Atts++;
                            sender_display = newEnvelop.fromdisplayname;
                            // Upper-casing "SMTP:" leaves it the same, so this strips that exact
                            // upper-case prefix from the sender address.
                            sender_emailaddress = newEnvelop.fromemailaddress.Replace("SMTP:".ToUpper(), "");
                            email_subject = newEnvelop.subject;

                            receiveddate = newEnvelop.date.ToString();

                            MailAttach[] attachInfo = null;
                            isFileAttached = false;
                            if (email_subject.Trim().ToUpper().Contains("JOT UPDATE FROM"))
                            {
                                // The body and attachment list are fetched only for marker mail.
                                // For other mail attachInfo stays null and nothing is moved.
                                email_body = MailApi.Read(newEnvelop.id, out attachInfo);

                                if (attachInfo != null)
                                {
                                    moveFilePath = ConfigSettings.SycnImportPath;
                                    isFileAttached = true;
                                }
                            }

                            if (isFileAttached)
                            {
                                // for loop for attachment in attachinfo
                                foreach (MailAttach attachFile in attachInfo)
                                {
                                    // Only attachments whose names are longer than 12 characters
                                    // are moved. Shorter or missing names are logged and left
                                    // where MailApi put them.
                                    if (attachFile.name != null && attachFile.name.Length > 12)
                                    {
                                        strFileName = attachFile.name;
                                        if (strFileName != null || strFileName.Length > 0)
                                        {
                                            Utility.WriteLogFile("Email 1" + strFileName, LogFilePath);
                                            // File.Move throws when the destination already
                                            // exists, so any earlier copy with the same name is
                                            // deleted first. The new attachment then replaces it.
                                            if (File.Exists(moveFilePath + "/" + attachFile.name)) File.Delete(moveFilePath + "/" + attachFile.name);

                                            File.Move(attachFile.path, moveFilePath + "/" + attachFile.name);
                                            Utility.WriteLogFile("attachment Path " + attachFile.path, LogFilePath);
                                            Utility.WriteLogFile("Moved " + moveFilePath + "\\" + attachFile.name, LogFilePath);
                                        }
                                    }
                                    else
                                    {
                                        Utility.WriteLogFile("else condition 1", LogFilePath);
                                    }

                                }// end loop for attachment 
                            }
                        }

                        //if email_subject containts "jot update from" delete the email
                        if (emailFound && email_subject.Trim().ToUpper().Contains("JOT UPDATE FROM"))
                        {
                            Utility.WriteLogFile("Internal Email Id " + newEnvelop.id, LogFilePath);
                            MailApi.Delete(newEnvelop.id);
                        }
                    }

                    catch (System.Exception ex)
                    {
                        // After an error the loop goes on only if Next had already filled in an
                        // envelope id. This lets one bad message be skipped, while an error before
                        // any id was set ends the loop.
                        emailFound = !String.IsNullOrEmpty(newEnvelop.id);
                        Utility.WriteLogFile(DateTime.Now.ToString() + " ---  " + ex.Message, LogFilePath);
                    }

                } while (emailFound);
                Utility.WriteLogFile("Email Reading End", LogFilePath);
            }

            catch (System.Exception ex)
            {
                Utility.WriteLogFile("Email Reading End", LogFilePath);
            }
        }
        /// <summary>
        /// Maps an attachment name to a folder by its second dash-separated part. For example,
        /// "A-B-C.zip" splits into "A", "B" and "C.zip", and "B" is looked up. The first row's
        /// VARIABLE_VALUE becomes the folder. A name with no dash, or a lookup with no rows,
        /// throws, and the calling reader logs it.
        /// </summary>
        private static string OfficeImportFolder(string FileName)
        {
            string[] fname = FileName.Split('-');
            DataTable SharedPath = DataHelper.GetOfficeImportFolder(fname[1]);
            return SharedPath.Rows[0]["VARIABLE_VALUE"].ToString();

        }

        #endregion
    }
}
