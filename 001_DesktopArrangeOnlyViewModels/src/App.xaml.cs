using System.Windows;
using DesktopArrangeOnly.Models;
using DesktopArrangeOnly.Services;
using DesktopArrangeOnly.ViewModels;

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

        var viewModel = new MainViewModel(configStore);
        MainWindow = new MainWindow(viewModel);
        MainWindow.Show();
        DesktopWindowService.SetNativeDesktopIconsVisible(!Config.HideNativeDesktopIcons);
        Exit += (_, _) =>
        {
            viewModel.Save();
            DesktopWindowService.SetNativeDesktopIconsVisible(true);
        };
        _ = viewModel.RefreshAsync();
    }
}
