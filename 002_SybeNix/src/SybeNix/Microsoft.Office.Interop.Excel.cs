using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport, TypeIdentifier, Guid("000208DB-0000-0000-C000-000000000046"), DefaultMember("_Default")]
    public interface Workbooks : IEnumerable
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0xb5), LCIDConversion(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Workbook Add([Optional, MarshalAs(UnmanagedType.Struct), In] object Template);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x115), LCIDConversion(0)]
        void Close();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x783), LCIDConversion(15)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Workbook Open([MarshalAs(UnmanagedType.BStr), In] string Filename, [MarshalAs(UnmanagedType.Struct), In, Optional] object UpdateLinks, [MarshalAs(UnmanagedType.Struct), Optional, In] object ReadOnly, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Format, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Password, [Optional, In, MarshalAs(UnmanagedType.Struct)] object WriteResPassword, [MarshalAs(UnmanagedType.Struct), In, Optional] object IgnoreReadOnlyRecommended, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Origin, [Optional, MarshalAs(UnmanagedType.Struct), In] object Delimiter, [MarshalAs(UnmanagedType.Struct), Optional, In] object Editable, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Notify, [Optional, In, MarshalAs(UnmanagedType.Struct)] object Converter, [Optional, MarshalAs(UnmanagedType.Struct), In] object AddToMru, [In, MarshalAs(UnmanagedType.Struct), Optional] object Local, [Optional, In, MarshalAs(UnmanagedType.Struct)] object CorruptLoad);
    }

    [ComImport, TypeIdentifier, Guid("000208D5-0000-0000-C000-000000000046"), DefaultMember("_Default")]
    public interface _Application
    {
        [DispId(0x23c)]
        Workbooks Workbooks { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x23c)][return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0)]
        string _Default { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(0x157)]
        bool DisplayAlerts { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x157), LCIDConversion(0)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x157), LCIDConversion(0)][param: In] set; }
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x12e)]
        void Quit();
    }

    [ComImport, TypeIdentifier, Guid("000208DA-0000-0000-C000-000000000046")]
    public interface Workbook
    {
    }
}
