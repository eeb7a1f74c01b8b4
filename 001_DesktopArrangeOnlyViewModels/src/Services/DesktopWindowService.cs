using System;
using System.Runtime.InteropServices;

namespace DesktopArrangeOnly.Services;

/// <summary>
/// Windows 自己的桌面：刷新，显示或隐藏它的图标
/// </summary>
public static class DesktopWindowService
{
    private const int SHCNE_ASSOCCHANGED = 0x08000000;
    private const uint SHCNF_IDLIST = 0x0000;
    private const int SW_HIDE = 0;
    private const int SW_SHOW = 5;

    public static void RefreshDesktop()
    {
        SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
    }

    public static void SetNativeDesktopIconsVisible(bool visible)
    {
        var listView = FindDesktopListView();
        if (listView != IntPtr.Zero)
        {
            ShowWindow(listView, visible ? SW_SHOW : SW_HIDE);
        }
    }

    /// <summary>
    /// 桌面图标的列表视图在 Progman 下，换过壁纸后在某个 WorkerW 下
    /// </summary>
    private static IntPtr FindDesktopListView()
    {
        var defView = FindWindowEx(FindWindow("Progman", null), IntPtr.Zero, "SHELLDLL_DefView", null);
        var workerW = IntPtr.Zero;
        while (defView == IntPtr.Zero && (workerW = FindWindowEx(IntPtr.Zero, workerW, "WorkerW", null)) != IntPtr.Zero)
        {
            defView = FindWindowEx(workerW, IntPtr.Zero, "SHELLDLL_DefView", null);
        }

        return defView == IntPtr.Zero ? IntPtr.Zero : FindWindowEx(defView, IntPtr.Zero, "SysListView32", null);
    }

    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindow(string? lpClassName, string? lpWindowName);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string? lpszClass, string? lpszWindow);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
}
