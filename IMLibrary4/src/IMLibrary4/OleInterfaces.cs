/*
 * COM interop declarations through which a rich edit control's OLE objects are listed and
 * inserted. Each interface carries its IID and derives from IUnknown, so its methods fill vtable
 * slots in declared order. They must not be reordered or dropped before the last one used.
 * Interfaces with no methods serve only as typed pointers. The structs mirror the native layouts
 * field by field.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace IMLibrary4
{
    // COM declarations from the Windows SDK (richole.h, oleidl.h, objidl.h), as far as this
    // library calls them: an interface lists its methods in vtable order up to the last one used.

    [ComImport, Guid("00020D00-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRichEditOle
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of throwing; for GetObjectCount and
        /// GetLinkCount the int is the count itself.
        /// </summary>
        [PreserveSig]
        int GetClientSite(out IOleClientSite lplpolesite);
        [PreserveSig]
        int GetObjectCount();
        [PreserveSig]
        int GetLinkCount();
        /// <summary>
        /// [In, Out] copies the fields the control fills back into the caller's REOBJECT.
        /// </summary>
        [PreserveSig]
        int GetObject(int iob, [In, Out] REOBJECT lpreobject, [MarshalAs(UnmanagedType.U4)] GETOBJECTOPTIONS flags);
        [PreserveSig]
        int InsertObject([In] REOBJECT lpreobject);
    }

    [ComImport, Guid("00000112-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleObject
    {
        /// <summary>
        /// Without PreserveSig, a failing HRESULT from these methods is thrown as an exception.
        /// </summary>
        void SetClientSite(IOleClientSite pClientSite);
        void GetClientSite(out IOleClientSite ppClientSite);
        void SetHostNames([MarshalAs(UnmanagedType.LPWStr)] string szContainerApp, [MarshalAs(UnmanagedType.LPWStr)] string szContainerObj);
        void Close(uint dwSaveOption);
        void SetMoniker(uint dwWhichMoniker, IntPtr pmk);
        void GetMoniker(uint dwAssign, uint dwWhichMoniker, out IntPtr ppmk);
        void InitFromData(IntPtr pDataObject, bool fCreation, uint dwReserved);
        void GetClipboardData(uint dwReserved, out IntPtr ppDataObject);
        void DoVerb(int iVerb, IntPtr lpmsg, IOleClientSite pActiveSite, int lindex, IntPtr hwndParent, IntPtr lprcPosRect);
        void EnumVerbs(out IntPtr ppEnumOleVerb);
        void Update();
        [PreserveSig]
        int IsUpToDate();
        void GetUserClassID(ref Guid pClsid);
    }

    [ComImport, Guid("00000118-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleClientSite
    {
    }

    [ComImport, Guid("0000000B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStorage
    {
    }

    [ComImport, Guid("0000000A-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ILockBytes
    {
    }

    /// <summary>
    /// An object in a rich edit control (REOBJECT).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class REOBJECT
    {
        /// <summary>
        /// Rich edit expects cbStruct to hold the structure's size, so each new REOBJECT carries
        /// its marshaled size.
        /// </summary>
        public int cbStruct = Marshal.SizeOf(typeof(REOBJECT));
        public int cp;
        public Guid clsid;
        public IntPtr poleobj;
        public IStorage pstg;
        public IOleClientSite polesite;
        public Size sizel;
        public uint dvAspect;
        public uint dwFlags;
        public uint dwUser;
    }

    public enum GETOBJECTOPTIONS : uint
    {
        /// <summary>
        /// Asks GetObject to fill poleobj, pstg and polesite together.
        /// </summary>
        REO_GETOBJ_ALL_INTERFACES = 7
    }

    public enum CLIPFORMAT : ushort
    {
    }

    public enum DVASPECT : uint
    {
        DVASPECT_CONTENT = 1
    }

    public enum TYMED : uint
    {
        TYMED_NULL = 0
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FORMATETC
    {
        /// <summary>
        /// The enums' underlying types give the 16-bit and 32-bit widths the native fields have;
        /// sequential layout adds the padding before ptd.
        /// </summary>
        public CLIPFORMAT cfFormat;
        public IntPtr ptd;
        public DVASPECT dwAspect;
        public int lindex;
        public TYMED tymed;
    }
}
