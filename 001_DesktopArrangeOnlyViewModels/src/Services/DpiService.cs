using System.Runtime.InteropServices;

namespace DesktopArrangeOnly.Services;

public static class DpiService
{
    /// <summary>
    /// 系统 DPI 与 96 的比值
    /// </summary>
    public static double GetScale()
    {
        return GetDpiForSystem() / 96d;
    }

    [DllImport("user32.dll")]
    private static extern uint GetDpiForSystem();
}
