using System.Windows;
using DesktopArrangeOnly.Models;
using DesktopArrangeOnly.Services;

namespace DesktopArrangeOnly;

public partial class App : Application
{
    /// <summary>
    /// 启动时从配置文件读入的设置
    /// </summary>
    public static AppConfig Config { get; private set; } = new();

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var configStore = new ConfigStore();
        Config = configStore.Load();
    }
}
