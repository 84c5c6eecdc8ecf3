using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace SybeNix
{
    /// <summary>Envelope of an inbox message as returned by MailApi.Next.</summary>
    public class MailEnvelop
    {
        public string id;
        public DateTime date;
        public string fromdisplayname;
        public string fromemailaddress;
        public string subject;
        public bool unread;
        public int atts;
    }

    /// <summary>Attachment of a read message: path is a temp file handed over by MAPI, name its original file name.</summary>
    public class MailAttach
    {
        public string name;
        public string path;
    }

    /// <summary>Simple MAPI (MAPI32.DLL) client used to read and send packets through AmosConnect on board.</summary>
    public class MailApi
    {
        #region Simple MAPI Definitions

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int reserved;
            public string subject;
            public string noteText;
            public string messageType;
            public string dateReceived;
            public string conversationID;
            public int flags;
            public IntPtr originator;
            public int recipCount;
            public IntPtr recips;
            public int fileCount;
            public IntPtr files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiRecipDesc
        {
            public int reserved;
            public int recipClass;
            public string name;
            public string address;
            public int eIDSize;
            public IntPtr entryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct MapiFileDesc
        {
            public int reserved;
            public int flags;
            public int position;
            public string path;
            public string name;
            public IntPtr type;
        }

        private const int SUCCESS_SUCCESS = 0;
        private const int MAPI_TO = 1;
        private const int MAPI_CC = 2;
        private const int MAPI_UNREAD = 0x1;
        private const int MAPI_LOGON_UI = 0x1;
        private const int MAPI_NEW_SESSION = 0x2;
        private const int MAPI_ENVELOPE_ONLY = 0x40;
        private const int MAPI_PEEK = 0x80;
        private const int MAPI_LONG_MSGID = 0x4000;

        private static readonly string[] MapiErrors = {
            "OK", "User abort", "General MAPI failure", "MAPI login failure", "Disk full", "Insufficient memory",
            "Access denied", "-unknown-", "Too many sessions", "Too many files were specified", "Too many recipients were specified",
            "A specified attachment was not found", "Attachment open failure", "Attachment write failure", "Unknown recipient",
            "Bad recipient type", "No messages", "Invalid message", "Text too large", "Invalid session", "Type not supported",
            "A recipient was specified ambiguously", "Message in use", "Network failure", "Invalid edit fields",
            "Invalid recipients", "Not supported" };

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPILogon(IntPtr hwnd, string profileName, string password, int flags, int reserved, out IntPtr session);

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPIFindNext(IntPtr session, IntPtr hwnd, string messageType, string seedMessageID, int flags, int reserved, StringBuilder messageID);

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPIReadMail(IntPtr session, IntPtr hwnd, string messageID, int flags, int reserved, out IntPtr message);

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPIDeleteMail(IntPtr session, IntPtr hwnd, string messageID, int flags, int reserved);

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        [DllImport("MAPI32.DLL")]
        private static extern int MAPIFreeBuffer(IntPtr buffer);

        #endregion

        #region Session

        private IntPtr session = IntPtr.Zero;
        private IntPtr winHandle = IntPtr.Zero;
        private int lastError = 0;
        private string findSeed = null;
        private string previousSeed = null;
        private readonly List<MapiRecipDesc> recipients = new List<MapiRecipDesc>();
        private readonly List<MapiFileDesc> attachments = new List<MapiFileDesc>();

        public bool Logon(IntPtr hwnd)
        {
            winHandle = hwnd;
            lastError = MAPILogon(hwnd, null, null, MAPI_LOGON_UI | MAPI_NEW_SESSION, 0, out session);
            if (lastError != SUCCESS_SUCCESS) session = IntPtr.Zero;
            return lastError == SUCCESS_SUCCESS;
        }

        /// <summary>Starts the inbox walk over and drops pending recipients and attachments.</summary>
        public void Reset()
        {
            findSeed = null;
            previousSeed = null;
            recipients.Clear();
            attachments.Clear();
            lastError = SUCCESS_SUCCESS;
        }

        public string Error()
        {
            if (lastError >= 0 && lastError < MapiErrors.Length)
                return "MAPI error [" + lastError + "] " + MapiErrors[lastError];
            return "MAPI error [" + lastError + "]";
        }

        #endregion

        #region Read Mail

        /// <summary>Envelope of the next inbox message (the message stays unread); false when there is none left.</summary>
        public bool Next(ref MailEnvelop env)
        {
            StringBuilder id = new StringBuilder(512);
            lastError = MAPIFindNext(session, winHandle, null, findSeed, MAPI_LONG_MSGID, 0, id);
            if (lastError != SUCCESS_SUCCESS) return false;
            previousSeed = findSeed;
            findSeed = id.ToString();

            IntPtr ptr = IntPtr.Zero;
            lastError = MAPIReadMail(session, winHandle, findSeed, MAPI_PEEK | MAPI_ENVELOPE_ONLY, 0, out ptr);
            if (lastError != SUCCESS_SUCCESS) return false;
            try
            {
                MapiMessage msg = (MapiMessage)Marshal.PtrToStructure(ptr, typeof(MapiMessage));
                if (env == null) env = new MailEnvelop();
                env.id = findSeed;
                env.subject = msg.subject ?? "";
                env.unread = (msg.flags & MAPI_UNREAD) != 0;
                env.atts = msg.fileCount;
                env.date = ParseMapiDate(msg.dateReceived);
                env.fromdisplayname = "";
                env.fromemailaddress = "";
                if (msg.originator != IntPtr.Zero)
                {
                    MapiRecipDesc from = (MapiRecipDesc)Marshal.PtrToStructure(msg.originator, typeof(MapiRecipDesc));
                    env.fromdisplayname = from.name ?? "";
                    env.fromemailaddress = from.address ?? "";
                }
            }
            finally
            {
                MAPIFreeBuffer(ptr);
            }
            return true;
        }

        /// <summary>Body of the message; attachments are handed over as temp files (null when none).</summary>
        public string Read(string id, out MailAttach[] atts)
        {
            atts = null;
            IntPtr ptr = IntPtr.Zero;
            lastError = MAPIReadMail(session, winHandle, id, 0, 0, out ptr);
            if (lastError != SUCCESS_SUCCESS) return null;
            try
            {
                MapiMessage msg = (MapiMessage)Marshal.PtrToStructure(ptr, typeof(MapiMessage));
                if (msg.fileCount > 0 && msg.files != IntPtr.Zero)
                {
                    int size = Marshal.SizeOf(typeof(MapiFileDesc));
                    atts = new MailAttach[msg.fileCount];
                    for (int i = 0; i < msg.fileCount; i++)
                    {
                        MapiFileDesc file = (MapiFileDesc)Marshal.PtrToStructure(new IntPtr(msg.files.ToInt64() + i * size), typeof(MapiFileDesc));
                        atts[i] = new MailAttach();
                        atts[i].path = file.path;
                        atts[i].name = String.IsNullOrEmpty(file.name) ? Path.GetFileName(file.path) : file.name;
                    }
                }
                return msg.noteText;
            }
            finally
            {
                MAPIFreeBuffer(ptr);
            }
        }

        public bool Delete(string id)
        {
            if (String.IsNullOrEmpty(id)) return false;
            lastError = MAPIDeleteMail(session, winHandle, id, 0, 0);
            if (lastError != SUCCESS_SUCCESS) return false;
            // the deleted message can no longer seed MAPIFindNext: continue from the one before it
            if (id == findSeed) findSeed = previousSeed;
            return true;
        }

        private static DateTime ParseMapiDate(string date)
        {
            DateTime result;
            if (DateTime.TryParseExact((date ?? "").Trim(), new[] { "yyyy/MM/dd HH:mm", "yyyy/MM/dd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            return DateTime.MinValue;
        }

        #endregion

        #region Send Mail

        public void AddRecip(string name, string address, bool cc)
        {
            MapiRecipDesc recip = new MapiRecipDesc();
            recip.recipClass = cc ? MAPI_CC : MAPI_TO;
            recip.name = name;
            recip.address = address;
            recipients.Add(recip);
        }

        public void Attach(string filePath)
        {
            MapiFileDesc file = new MapiFileDesc();
            file.position = -1;
            file.path = filePath;
            file.name = Path.GetFileName(filePath);
            attachments.Add(file);
        }

        /// <summary>Sends to the added recipients with the attached files, which are then cleared.</summary>
        public bool Send(string subject, string body)
        {
            MapiMessage msg = new MapiMessage();
            msg.subject = subject;
            msg.noteText = body;
            try
            {
                msg.recipCount = recipients.Count;
                msg.recips = ToNative(recipients);
                msg.fileCount = attachments.Count;
                msg.files = ToNative(attachments);
                lastError = MAPISendMail(session, winHandle, msg, 0, 0);
            }
            finally
            {
                FreeNative<MapiRecipDesc>(msg.recips, recipients.Count);
                FreeNative<MapiFileDesc>(msg.files, attachments.Count);
                recipients.Clear();
                attachments.Clear();
            }
            return lastError == SUCCESS_SUCCESS;
        }

        private static IntPtr ToNative<T>(List<T> items)
        {
            if (items.Count == 0) return IntPtr.Zero;
            int size = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(size * items.Count);
            for (int i = 0; i < items.Count; i++)
                Marshal.StructureToPtr(items[i], new IntPtr(ptr.ToInt64() + i * size), false);
            return ptr;
        }

        private static void FreeNative<T>(IntPtr ptr, int count)
        {
            if (ptr == IntPtr.Zero) return;
            int size = Marshal.SizeOf(typeof(T));
            for (int i = 0; i < count; i++)
                Marshal.DestroyStructure(new IntPtr(ptr.ToInt64() + i * size), typeof(T));
            Marshal.FreeHGlobal(ptr);
        }

        #endregion
    }
}
