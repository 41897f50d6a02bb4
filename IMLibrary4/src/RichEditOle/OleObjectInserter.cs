/*
 * Embeds controls, files and existing OLE objects into a MyExtRichTextBox through the control's
 * IRichEditOle interface, and repaints the areas where embedded objects sit. Each insert follows
 * the same steps: create compound storage on an in-memory byte array, get the rich edit's client
 * site, and fill an REOBJECT with position, class, storage and object. It then calls InsertObject
 * and releases the local COM references. The IRichEditOle is fetched once by a window message and
 * cached for every later call.
 */
namespace RichEditOle
{
    using NativeOle;
    using IMLibrary4;
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    internal class OleObjectInserter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OleObjectInserter(MyExtRichTextBox rtb)
        {
            this.richTextBox = rtb;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InsertControl(Control ctrl)
        {
            if (ctrl != null)
            {
                ILockBytes pLockBytes;
                IStorage pStorage;
                IOleClientSite pOleClientSite;
                // The class ID comes from the control's managed type, so all instances of one type
                // share it.
                Guid clsID = Marshal.GenerateGuidForType(ctrl.GetType());
                NativeMethods.CreateILockBytesOnHGlobal(IntPtr.Zero, true, out pLockBytes);
                NativeMethods.StgCreateDocfileOnILockBytes(pLockBytes, 0x1012, 0, out pStorage);
                this.GetRichEditOle().GetClientSite(out pOleClientSite);
                // Controls go in at the caret (SelectionStart), whereas InsertFile and
                // InsertOleObject append at TextLength. dwUser is 1 here, 0 for files, and the
                // caller's tag in InsertOleObject.
                REOBJECT lpreobject = new REOBJECT {
                    cp = this.richTextBox.SelectionStart,
                    clsid = clsID,
                    pstg = pStorage,
                    poleobj = Marshal.GetIUnknownForObject(ctrl),
                    polesite = pOleClientSite,
                    dvAspect = 1,
                    dwFlags = 2,
                    dwUser = 1
                };
                this.GetRichEditOle().InsertObject(lpreobject);
                // GetIUnknownForObject added a reference that the REOBJECT only borrowed, so it is
                // dropped once InsertObject has returned.
                Marshal.Release(lpreobject.poleobj);
                Marshal.ReleaseComObject(pLockBytes);
                Marshal.ReleaseComObject(pOleClientSite);
                Marshal.ReleaseComObject(pStorage);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool InsertFile(string fName)
        {
            ILockBytes pLockBytes;
            IStorage pStorage;
            IOleClientSite pOleClientSite;
            NativeMethods.CreateILockBytesOnHGlobal(IntPtr.Zero, true, out pLockBytes);
            NativeMethods.StgCreateDocfileOnILockBytes(pLockBytes, 0x1012, 0, out pStorage);
            this.GetRichEditOle().GetClientSite(out pOleClientSite);
            // A null pObj after OleCreateFromFile is how failure is detected. In that case the
            // byte array, client site and storage already created are released and false is
            // returned.
            object pObj = null;
            FORMATETC lpformatetc = new FORMATETC {
                cfFormat = (CLIPFORMAT) 0,
                ptd = IntPtr.Zero,
                dwAspect = DVASPECT.DVASPECT_CONTENT,
                lindex = -1,
                tymed = TYMED.TYMED_NULL
            };
            Guid riid = new Guid(ResourceStrings.StringTable.GetString(0x7ce));
            Guid rclsid = new Guid(ResourceStrings.StringTable.GetString(0x81e));
            NativeMethods.OleCreateFromFile(ref rclsid, fName, ref riid, 1, ref lpformatetc, pOleClientSite, pStorage, out pObj);
            if (pObj == null)
            {
                Marshal.ReleaseComObject(pLockBytes);
                Marshal.ReleaseComObject(pOleClientSite);
                Marshal.ReleaseComObject(pStorage);
                return false;
            }
            IOleObject pOleObj = (IOleObject) pObj;
            Guid pClsid = new Guid();
            pOleObj.GetUserClassID(ref pClsid);
            NativeMethods.OleSetContainedObject(pOleObj, true);
            REOBJECT lpreobject = new REOBJECT {
                cp = this.richTextBox.TextLength,
                clsid = pClsid,
                pstg = pStorage,
                poleobj = Marshal.GetIUnknownForObject(pOleObj),
                polesite = pOleClientSite,
                dvAspect = 1,
                dwFlags = 2,
                dwUser = 0
            };
            this.GetRichEditOle().InsertObject(lpreobject);
            Marshal.Release(lpreobject.poleobj);
            Marshal.ReleaseComObject(pLockBytes);
            Marshal.ReleaseComObject(pOleClientSite);
            Marshal.ReleaseComObject(pStorage);
            Marshal.ReleaseComObject(pOleObj);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public REOBJECT InsertOleObject(IOleObject pOleObj, int tag)
        {
            if (pOleObj == null)
            {
                // Callers get null instead of an REOBJECT when no object is passed, and nothing is
                // created.
                return null;
            }
            ILockBytes pLockBytes;
            IStorage pStorage;
            IOleClientSite pOleClientSite;
            NativeMethods.CreateILockBytesOnHGlobal(IntPtr.Zero, true, out pLockBytes);
            NativeMethods.StgCreateDocfileOnILockBytes(pLockBytes, 0x1012, 0, out pStorage);
            this.GetRichEditOle().GetClientSite(out pOleClientSite);
            Guid pClsid = new Guid();
            pOleObj.GetUserClassID(ref pClsid);
            NativeMethods.OleSetContainedObject(pOleObj, true);
            REOBJECT lpreobject = new REOBJECT {
                cp = this.richTextBox.TextLength,
                clsid = pClsid,
                pstg = pStorage,
                poleobj = Marshal.GetIUnknownForObject(pOleObj),
                polesite = pOleClientSite,
                dvAspect = 1,
                dwFlags = 2,
                dwUser = (uint) tag
            };
            // pOleObj is not released here because the caller passed it in and still owns it; only
            // the reference GetIUnknownForObject added for poleobj is.
            this.GetRichEditOle().InsertObject(lpreobject);
            Marshal.Release(lpreobject.poleobj);
            Marshal.ReleaseComObject(pLockBytes);
            Marshal.ReleaseComObject(pOleClientSite);
            Marshal.ReleaseComObject(pStorage);
            // poleobj, pstg and polesite were released just above, so only the plain fields of the
            // returned REOBJECT, such as cp, clsid and dwUser, are meant to be read.
            return lpreobject;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InvalidateObjectAt(int i)
        {
            REOBJECT lpreobject = new REOBJECT();
            // The REOBJECT is filled from the rich edit's object at index i; only its cp and sizel
            // are used by InvalidateObjectBounds.
            this.GetRichEditOle().GetObject(i, lpreobject, GETOBJECTOPTIONS.REO_GETOBJ_ALL_INTERFACES);
            this.InvalidateObjectBounds(lpreobject);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InvalidateObjectBounds(REOBJECT reobject)
        {
            // The object's top-left corner is the client position of its character index, and its
            // extent comes from GetObjectSize.
            Point clientPos = this.richTextBox.GetPositionFromCharIndex(reobject.cp);
            Rectangle rect = new Rectangle(clientPos, this.GetObjectSize(reobject));
            // false keeps child controls from being invalidated, so only this rectangle of the
            // text box repaints.
            this.richTextBox.Invalidate(rect, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InvalidateObjects()
        {
            int objNum = this.GetRichEditOle().GetObjectCount();
            for (int i = 0; i < objNum; i++)
            {
                REOBJECT lpreobject = new REOBJECT();
                this.GetRichEditOle().GetObject(i, lpreobject, GETOBJECTOPTIONS.REO_GETOBJ_ALL_INTERFACES);
                Point clientPos = this.richTextBox.GetPositionFromCharIndex(lpreobject.cp);
                // Each object gets a fixed 50 by 50 pixel box at its position, not the size
                // GetObjectSize would compute.
                Rectangle rect = new Rectangle(clientPos.X, clientPos.Y, 50, 50);
                this.richTextBox.Invalidate(rect, false);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Size GetObjectSize(REOBJECT reobject)
        {
            using (Graphics graphics = Graphics.FromHwnd(this.richTextBox.Handle))
            {
                Point[] points = new Point[1];
                graphics.PageUnit = GraphicsUnit.Millimeter;
                // sizel is divided by 100 with integer division and treated as millimetres, then
                // converted to device pixels. For example, a width of 2540 becomes 25 mm, roughly
                // 94 pixels on a 96 DPI screen, and any value under 100 becomes 0.
                points[0] = new Point(reobject.sizel.Width / 100, reobject.sizel.Height / 100);
                graphics.TransformPoints(CoordinateSpace.Device, CoordinateSpace.Page, points);
                return new Size(points[0]);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IRichEditOle GetRichEditOle()
        {
            if (this.richEditOle == null)
            {
                // Reading Handle creates the window if it does not exist yet; the interface comes
                // back through lParam because of how SendMessage is declared.
                this.richEditOle = NativeMethods.SendMessage(this.richTextBox.Handle, 0x43c, 0);
            }
            return this.richEditOle;
        }

        private MyExtRichTextBox richTextBox;
        /// <summary>
        /// Null until GetRichEditOle first runs, then reused by every insert and invalidate call.
        /// </summary>
        private IRichEditOle richEditOle;
    }
}
