/*
 * Gathers Win32 window-style, message, dialog-code, TreeView, ListView and header constants, along
 * with P/Invoke declarations for user32, olepro32 and comctl32. Callers use these to reparent,
 * subclass and message native windows, and to build OLE pictures. The SetWindowLong overloads
 * route a delegate or pointer to SetWindowLongPtr in a 64-bit process and to SetWindowLong in a
 * 32-bit one. The constants mix Int32, Int64 and UInt32, so they often need a cast to match the
 * chosen SendMessage overload.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace DALNORIA.Vantage.Win32
{
    [ComVisible(false)]
    public static class Win32API
    {
        #region Window Styles
        /// <summary>
        /// Negative indexes select which window attribute GetWindowLong and SetWindowLong read or
        /// write; for example, GWL_WNDPROC (-4) is the window procedure that the subclassing
        /// overloads below replace.
        /// </summary>
        public const Int32 GWL_WNDPROC = -4;
        public const Int32 GWL_HINSTANCE = -6;
        public const Int32 GWL_HWNDPARENT = -8;
        public const Int32 GWL_STYLE = -16;
        public const Int32 GWL_EXSTYLE = -20;
        public const Int32 GWL_USERDATA = -21;
        public const Int32 GWL_ID = -12;

        public const Int64 WS_OVERLAPPED = 0x00000000L;
        public const Int64 WS_POPUP = 0x80000000L;
        public const Int64 WS_CHILD = 0x40000000L;
        public const Int64 WS_MINIMIZE = 0x20000000L;
        public const Int64 WS_VISIBLE = 0x10000000L;
        public const Int64 WS_DISABLED = 0x8000000L;
        public const Int64 WS_CLIPSIBLINGS = 0x4000000L;
        public const Int64 WS_CLIPCHILDREN = 0x2000000L;
        public const Int64 WS_MAXIMIZE = 0x1000000L;
        public const Int64 WS_CAPTION = 0xC00000L;       /* WS_BORDER | WS_DLGFRAME  */
        public const Int64 WS_BORDER = 0x800000L;
        public const Int64 WS_DLGFRAME = 0x400000L;
        public const Int64 WS_VSCROLL = 0x200000L;
        public const Int64 WS_HSCROLL = 0x100000L;
        public const Int64 WS_SYSMENU = 0x80000L;
        public const Int64 WS_THICKFRAME = 0x40000L;
        /// <summary>
        /// WS_GROUP equals WS_MINIMIZEBOX and WS_TABSTOP equals WS_MAXIMIZEBOX, so the meaning of
        /// these bits depends on whether the window is a dialog control or a window with a caption.
        /// </summary>
        public const Int64 WS_GROUP = 0x20000L;
        public const Int64 WS_TABSTOP = 0x10000L;

        public const Int64 WS_MINIMIZEBOX = 0x20000L;
        public const Int64 WS_MAXIMIZEBOX = 0x10000L;
        #endregion

        #region Window Messages

        public const Int32 WM_NULL = 0x0000;
        public const Int32 WM_CREATE = 0x0001;
        public const Int32 WM_DESTROY = 0x0002;
        public const Int32 WM_MOVE = 0x0003;
        public const Int32 WM_SIZE = 0x0005;
        public const Int32 WM_ACTIVATE = 0x0006;

        public const Int32 WM_SETFOCUS = 0x0007;
        public const Int32 WM_KILLFOCUS = 0x0008;
        public const Int32 WM_ENABLE = 0x000A;
        public const Int32 WM_SETREDRAW = 0x000B;
        public const Int32 WM_SETTEXT = 0x000C;
        public const Int32 WM_GETTEXT = 0x000D;
        public const Int32 WM_GETTEXTLENGTH = 0x000E;
        public const Int32 WM_PAINT = 0x000F;
        public const Int32 WM_CLOSE = 0x0010;
        public const Int32 WM_KEYDOWN = 0x0100;
        public const Int32 WM_SYSKEYDOWN = 0x0104;
        public const Int32 WM_KEYUP = 0x0101;
        public const Int32 WM_CHAR = 0x0102;

        /// <summary>
        /// These mouse messages are typed Int64, unlike the Int32 messages above, so a cast is
        /// needed before passing them to any SendMessage overload.
        /// </summary>
        public const Int64 WM_LBUTTONDOWN = 0x0201;
        public const Int64 WM_LBUTTONUP = 0x0202;
        public const Int64 WM_LBUTTONDBLCLK = 0x0203;
        public const Int64 WM_RBUTTONDOWN = 0x0204;
        public const Int64 WM_RBUTTONUP = 0x0205;
        public const Int64 WM_RBUTTONDBLCLK = 0x0206;
        public const Int64 WM_MBUTTONDOWN = 0x0207;
        public const Int64 WM_MBUTTONUP = 0x0208;
        public const Int64 WM_MBUTTONDBLCLK = 0x0209;
        public const Int64 WM_GETDLGCODE = 0x0087;
        #endregion
        #region TreeView Messages

        public const Int64 TV_FIRST = 0x1100;
        /// <summary>
        /// 0x1100 + 15, which is 0x110F.
        /// </summary>
        public const Int64 TVM_GETEDITCONTROL = (TV_FIRST + 15);
        #endregion
        #region  Windows Extended Styles
        public const Int64 WS_EX_DLGMODALFRAME = 0x00000001L;
        public const Int64 WS_EX_NOPARENTNOTIFY = 0x00000004L;
        public const Int64 WS_EX_TOPMOST = 0x00000008L;
        public const Int64 WS_EX_ACCEPTFILES = 0x00000010L;
        public const Int64 WS_EX_TRANSPARENT = 0x00000020L;
        public const Int64 WS_EX_MDICHILD = 0x00000040L;
        public const Int64 WS_EX_TOOLWINDOW = 0x00000080L;
        public const Int64 WS_EX_WINDOWEDGE = 0x00000100L;
        public const Int64 WS_EX_CLIENTEDGE = 0x00000200L;
        public const Int64 WS_EX_CONTEXTHELP = 0x00000400L;
        public const Int64 WS_EX_RIGHT = 0x00001000L;
        /// <summary>
        /// WS_EX_LEFT, WS_EX_LTRREADING and WS_EX_RIGHTSCROLLBAR are zero, meaning they are the
        /// defaults; testing them with a bitwise AND always yields 0.
        /// </summary>
        public const Int64 WS_EX_LEFT = 0x00000000L;
        public const Int64 WS_EX_RTLREADING = 0x00002000L;
        public const Int64 WS_EX_LTRREADING = 0x00000000L;
        public const Int64 WS_EX_LEFTSCROLLBAR = 0x00004000L;
        public const Int64 WS_EX_RIGHTSCROLLBAR = 0x00000000L;

        public const Int64 WS_EX_CONTROLPARENT = 0x00010000L;
        public const Int64 WS_EX_STATICEDGE = 0x00020000L;
        public const Int64 WS_EX_APPWINDOW = 0x00040000L;

        public const Int64 WS_EX_OVERLAPPEDWINDOW = (WS_EX_WINDOWEDGE | WS_EX_CLIENTEDGE);
        public const Int64 WS_EX_PALETTEWINDOW = (WS_EX_WINDOWEDGE | WS_EX_TOOLWINDOW | WS_EX_TOPMOST);

        public const Int64 DLGC_WANTARROWS = 0x0001;	/* Control wants arrow keys         */
        public const Int64 DLGC_WANTTAB = 0x0002;		/* Control wants tab keys           */
        public const Int64 DLGC_WANTALLKEYS = 0x0004;	/* Control wants all keys           */
        /// <summary>
        /// Shares the value 0x0004 with DLGC_WANTALLKEYS, so the two cannot be told apart in a
        /// WM_GETDLGCODE result.
        /// </summary>
        public const Int64 DLGC_WANTMESSAGE = 0x0004;	/* Pass message to control          */
        public const Int64 DLGC_HASSETSEL = 0x0008;	/* Understands EM_SETSEL message    */
        public const Int64 DLGC_DEFPUSHBUTTON = 0x0010;	/* Default pushbutton               */
        public const Int64 DLGC_UNDEFPUSHBUTTON = 0x0020;	/* Non-default pushbutton           */
        public const Int64 DLGC_RADIOBUTTON = 0x0040;	/* Radio button                     */
        public const Int64 DLGC_WANTCHARS = 0x0080;	/* Want WM_CHAR messages            */
        public const Int64 DLGC_STATIC = 0x0100;	/* Static item: don't include       */
        public const Int64 DLGC_BUTTON = 0x2000;	/* Button item: can be checked      */

        #endregion
        #region ListView Constants

        public const Int32 LVM_FIRST = 0x1000;      // ListView messages
        /// <summary>
        /// Each ListView message is an offset from LVM_FIRST; for example, 0x1000 + 14 gives
        /// 0x100E, and LVM_GETHEADER below gives 0x101F.
        /// </summary>
        public const Int32 LVM_GETITEMRECT = (LVM_FIRST + 14);
        public const Int32 LVM_GETSTRINGWIDTHW = (LVM_FIRST + 87);
        public const UInt32 LVM_GETHEADER = (UInt32)(LVM_FIRST + 31);

        // Header messages
        public const UInt32 HDM_SETIMAGELIST = 0x1200 + 8;

        // LVM_SETCOLUMN mask types
        public const UInt32 LVM_SETCOLUMN = (UInt32)(LVM_FIRST + 26);
        public const UInt32 LVCF_FMT = 0x0001;
        public const UInt32 LVCF_IMAGE = 0x0010;

        // Column format values
        public const Int32 LVCFMT_IMAGE = 0x0800;
        public const Int32 LVCFMT_BITMAP_ON_RIGHT = 0x1000;
        #endregion

        #region Procedures

        /// <summary>
        /// Returns IntPtr.Zero when the window has no parent.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        /// <summary>
        /// Sets the owner through the GWL_HWNDPARENT slot; the int argument binds to the extern
        /// Int32 overload rather than the pointer-sized wrapper below.
        /// </summary>
        public static int SetOwner(IntPtr hWnd, System.IntPtr hNewWnd)
        {
            return SetWindowLong(hWnd, GWL_HWNDPARENT, hNewWnd.ToInt32());
        }
        /// <summary>
        /// Returns the previous parent handle, or IntPtr.Zero on failure.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern Int64 GetWindowLong(IntPtr hWnd, int flag);

        [DllImport("User32.dll")]
        public static extern Int32 SetWindowLong(IntPtr hWnd, int nIndex, Int32 hNewWnd);

        /// <summary>
        /// Returns the handle that had focus before, which a caller can keep in order to restore
        /// it.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        /// <summary>
        /// The overloads differ only in parameter types, so the argument types at the call site
        /// decide which one binds; the LVCOLUMN overload marshals the structure by reference for
        /// column updates.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, UInt32 wParam, UInt32 lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(System.IntPtr hwnd, Int32 uMsg, Int32 wParam, IntPtr lParam);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 msg, UInt32 wParam, ref LVCOLUMN lParam);

        // for command messages where parameters are passed by value
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, Int32 uMsg, IntPtr wParam, IntPtr lParam);

        //declare various api for a subclass, if return is IntPtr use this
        [DllImport("user32", EntryPoint = "CallWindowProc")]
        public static extern int CallWindowProcA(IntPtr lpPrevWndFunc, IntPtr hwnd, int MSG, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Window procedures use the stdcall convention on 32-bit Windows. The delegate must stay
        /// referenced while installed, or the collector can free it while native code still calls
        /// it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate Int64 Win32WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// SetWindowLong takes a 32-bit LONG, so a 64-bit process goes through SetWindowLongPtr,
        /// which 32-bit user32 does not export.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, Win32WndProc newProc)
        {
            // Turns the delegate into a native-callable function pointer, then defers to the
            // IntPtr overload so that pointer-size dispatch happens in one place.
            return SetWindowLong(hWnd, nIndex, Marshal.GetFunctionPointerForDelegate(newProc));
        }
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr newProc)
        {
            // The returned value is the slot's previous contents; for GWL_WNDPROC, that is the old
            // window procedure, to be kept for chaining and for restoring later.
            return IntPtr.Size == 8 ? SetWindowLongPtr(hWnd, nIndex, newProc) : SetWindowLong32(hWnd, nIndex, newProc);
        }
        [DllImport("user32", EntryPoint = "SetWindowLong")]
        private static extern IntPtr SetWindowLong32(IntPtr hWnd, int nIndex, IntPtr newProc);
        [DllImport("user32")]
        private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr newProc);

        //FindWindow finds window, returns pointer
        [DllImport( "user32.dll" )]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern UInt32 GetSysColor(int nIndex);

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into a thrown exception, which is why the
        /// return is void and the picture comes back through the out parameter; fOwn = true makes
        /// the picture destroy the handle when it is released.
        /// </summary>
        [DllImport("olepro32.dll", PreserveSig = false)]
        public static extern void OleCreatePictureIndirect(ref PICTDESC pPictDesc, ref Guid riid, bool fOwn, out stdole.IPictureDisp ppvObj);
        /// <summary>
        /// The comctl32 function takes a handle, a pointer-sized bitmap id, a UINT and an int, and
        /// returns a bitmap handle.
        /// </summary>
        [DllImport("comctl32.dll")]
        public static extern IntPtr CreateMappedBitmap(IntPtr hInstance, IntPtr iBitmap, UInt32 wFlags, ref ColorMap lpColorMap, Int32 iNumMaps);
        #endregion
    }
}
