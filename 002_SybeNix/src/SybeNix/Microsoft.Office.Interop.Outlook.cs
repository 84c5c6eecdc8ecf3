using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Microsoft.Office.Interop.Outlook
{
    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlAttachmentType")]
    public enum OlAttachmentType
    {
        olByReference = 4,
        olByValue = 1,
        olEmbeddeditem = 5,
        olOLE = 6
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlDefaultFolders")]
    public enum OlDefaultFolders
    {
        olFolderCalendar = 9,
        olFolderConflicts = 19,
        olFolderContacts = 10,
        olFolderDeletedItems = 3,
        olFolderDrafts = 0x10,
        olFolderInbox = 6,
        olFolderJournal = 11,
        olFolderJunk = 0x17,
        olFolderLocalFailures = 0x15,
        olFolderManagedEmail = 0x1d,
        olFolderNotes = 12,
        olFolderOutbox = 4,
        olFolderRssFeeds = 0x19,
        olFolderSentMail = 5,
        olFolderServerFailures = 0x16,
        olFolderSyncIssues = 20,
        olFolderTasks = 13,
        olFolderToDo = 0x1c,
        olPublicFoldersAllPublicFolders = 0x12
    }

    [TypeIdentifier("00062fff-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Outlook.OlItemType")]
    public enum OlItemType
    {
        olAppointmentItem = 1,
        olContactItem = 2,
        olDistributionListItem = 7,
        olJournalItem = 4,
        olMailItem = 0,
        olNoteItem = 5,
        olPostItem = 6,
        olTaskItem = 3
    }

    [ComImport, TypeIdentifier, Guid("00063006-0000-0000-C000-000000000046")]
    public interface MAPIFolder
    {
        [DispId(0x2103)]
        Folders Folders { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x2103)][return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x3100)]
        Items Items { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3100)][return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x3001)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3001)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3001)][param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }

    [ComImport, TypeIdentifier, Guid("00063001-0000-0000-C000-000000000046")]
    public interface _Application
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x111)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Explorer ActiveExplorer();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10a)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateItem([In] OlItemType ItemType);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x110)]
        [return: MarshalAs(UnmanagedType.Interface)]
        NameSpace GetNamespace([In, MarshalAs(UnmanagedType.BStr)] string Type);
    }

    [ComImport, TypeIdentifier, Guid("00063040-0000-0000-C000-000000000046")]
    public interface _Folders : IEnumerable
    {
        [DispId(0)]
        MAPIFolder this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)][return: MarshalAs(UnmanagedType.Interface)] get; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x5f)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MAPIFolder Add([In, MarshalAs(UnmanagedType.BStr)] string Name, [Optional, MarshalAs(UnmanagedType.Struct), In] object Type);
    }

    [ComImport, TypeIdentifier, Guid("00063002-0000-0000-C000-000000000046")]
    public interface _NameSpace
    {
        [DispId(0x2103)]
        Folders Folders { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x2103)][return: MarshalAs(UnmanagedType.Interface)] get; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x2106)]
        void Logoff();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x2105)]
        void Logon([Optional, In, MarshalAs(UnmanagedType.Struct)] object Profile, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Password, [Optional, MarshalAs(UnmanagedType.Struct), In] object ShowDialog, [MarshalAs(UnmanagedType.Struct), Optional, In] object NewSession);
    }

    [ComImport, TypeIdentifier, Guid("0006303C-0000-0000-C000-000000000046")]
    public interface Attachments : IEnumerable
    {
        [DispId(80)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(80)] get; }
        [DispId(0)]
        Attachment this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)][return: MarshalAs(UnmanagedType.Interface)] get; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x65)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Attachment Add([In, MarshalAs(UnmanagedType.Struct)] object Source, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Type, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Position, [Optional, In, MarshalAs(UnmanagedType.Struct)] object DisplayName);
    }

    [ComImport, TypeIdentifier, Guid("00063007-0000-0000-C000-000000000046")]
    public interface Attachment
    {
        [DispId(0x3704)]
        string FileName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3704)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x68)]
        void SaveAsFile([In, MarshalAs(UnmanagedType.BStr)] string Path);
    }

    [ComImport, TypeIdentifier, Guid("00063001-0000-0000-C000-000000000046")]
    public interface Application : _Application
    {
    }

    [ComImport, TypeIdentifier, Guid("00063002-0000-0000-C000-000000000046")]
    public interface NameSpace : _NameSpace
    {
    }

    [ComImport, TypeIdentifier, Guid("00063040-0000-0000-C000-000000000046")]
    public interface Folders : _Folders
    {
    }

    [ComImport, TypeIdentifier, Guid("00063003-0000-0000-C000-000000000046")]
    public interface Explorer
    {
        [DispId(0xf00b)]
        NameSpace Session { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf00b)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport, TypeIdentifier, Guid("00063041-0000-0000-C000-000000000046")]
    public interface Items : IEnumerable
    {
        [DispId(80)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(80)] get; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x56)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetFirst();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(100)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Items Restrict([In, MarshalAs(UnmanagedType.BStr)] string Filter);
    }

    [ComImport, TypeIdentifier, Guid("00063034-0000-0000-C000-000000000046")]
    public interface MailItem
    {
        [DispId(0xf815)]
        Attachments Attachments { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf815)][return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x9100)]
        string Body { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x9100)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x9100)][param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0xe06)]
        DateTime ReceivedTime { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe06)] get; }
        [DispId(0x37)]
        string Subject { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x37)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x37)][param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(0xe04)]
        string To { [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe04)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0xe04)][param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf04a)]
        void Delete();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf034)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Move([In, MarshalAs(UnmanagedType.Interface)] MAPIFolder DestFldr);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xf075)]
        void Send();
    }
}
