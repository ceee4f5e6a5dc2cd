/*
 * Interop layout of the Windows shell SHFILEINFO structure, which holds a file's icon handle, icon
 * index, attributes, display name and type name.
 */
using System;
using System.Runtime.InteropServices;

namespace eDoctor.easyFileExplorer
{
    /// <summary>
    /// CharSet.Ansi marshals both strings as single-byte ANSI text, so this layout must be paired
    /// with the ANSI form of the shell call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        /// <summary>
        /// An inline fixed buffer of 260 characters, the Windows MAX_PATH length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }
}
