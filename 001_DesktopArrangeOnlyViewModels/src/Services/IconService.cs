using System;
using System.Runtime.InteropServices;

namespace DesktopArrangeOnly.Services;

public static class IconService
{
    private const uint SHGFI_DISPLAYNAME = 0x000000200;

    /// <summary>
    /// 资源管理器显示的名称（按设置隐藏扩展名等）；没有 Windows 外壳或外壳给不出时为 null
    /// </summary>
    public static string? GetDisplayName(string path)
    {
        if (!OperatingSystem.IsWindows())
        {
            return null;
        }

        var info = new SHFILEINFO();
        var result = SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf<SHFILEINFO>(), SHGFI_DISPLAYNAME);
        return result == IntPtr.Zero || string.IsNullOrEmpty(info.szDisplayName) ? null : info.szDisplayName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);
}
