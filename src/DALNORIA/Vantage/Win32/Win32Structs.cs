using System;
using System.Runtime.InteropServices;

namespace DALNORIA.Vantage.Win32
{
    /// <summary>
    /// List view column, as LVM_SETCOLUMN takes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct LVCOLUMN
    {
        public uint mask;
        public int fmt;
        public int cx;
        public IntPtr pszText;
        public int cchTextMax;
        public int iSubItem;
        public int iImage;
        public int iOrder;
    }

    /// <summary>
    /// Picture description for OleCreatePictureIndirect, which nothing calls.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PICTDESC
    {
    }
}
