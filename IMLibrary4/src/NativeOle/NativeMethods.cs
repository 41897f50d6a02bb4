/*
 * Declares user32 and ole32 entry points that let managed code get a rich edit control's OLE
 * interface and build the in-memory storage and OLE objects it embeds. The ole32 functions return
 * HRESULTs as plain ints, so failures surface only through those values.
 */
namespace NativeOle
{
    using IMLibrary4;
    using System;
    using System.Runtime.InteropServices;

    internal class NativeMethods
    {
        /// <summary>
        /// PreserveSig=false makes the runtime pass the returned interface as a trailing out
        /// pointer in lParam and treat the message result as an HRESULT.
        /// </summary>
        [DllImport("user32.dll", CharSet=CharSet.Auto, EntryPoint="SendMessage", PreserveSig=false)]
        public static extern IRichEditOle SendMessage(IntPtr hWnd, int Msg, int wParam);
        [DllImport("ole32.dll", EntryPoint="CreateILockBytesOnHGlobal")]
        public static extern int CreateILockBytesOnHGlobal(IntPtr hGlobal, [MarshalAs(UnmanagedType.Bool)] bool fDeleteOnRelease, out ILockBytes ppLkbyt);
        [DllImport("ole32.dll", EntryPoint="OleCreateFromFile")]
        public static extern int OleCreateFromFile([In] ref Guid rclsid, [MarshalAs(UnmanagedType.LPWStr)] string lpszFileName, [In] ref Guid riid, uint renderopt, ref FORMATETC lpformatetc, [In, MarshalAs(UnmanagedType.Interface)] IOleClientSite pClientSite, IStorage pStg, [MarshalAs(UnmanagedType.IUnknown)] out object ppvObj);
        [DllImport("ole32.dll", EntryPoint="StgCreateDocfileOnILockBytes")]
        public static extern int StgCreateDocfileOnILockBytes([MarshalAs(UnmanagedType.Interface)] ILockBytes plkbyt, uint grfMode, uint reserved, out IStorage ppstgOpen);
        [DllImport("ole32.dll", EntryPoint="OleSetContainedObject")]
        public static extern int OleSetContainedObject([MarshalAs(UnmanagedType.IUnknown)] object pUnknown, [MarshalAs(UnmanagedType.Bool)] bool fContained);
    }
}
