using DesktopArrangeOnly.ViewModels;

namespace DesktopArrangeOnly.Models;

/// <summary>
/// 桌面上的一个文件、文件夹、快捷方式或系统图标（此电脑、回收站）
/// </summary>
public sealed class DesktopItem : ViewModelBase
{
    private string name = string.Empty;
    private string fullPath = string.Empty;
    private bool isSelected;
    private bool isFirstSelected;
    private bool isRenaming;
    private bool isCutPending;
    private int desktopRow;
    private int desktopColumn;
    private double desktopLeft;
    private double desktopTop;

    public string Name
    {
        get => name;
        set => Set(ref name, value);
    }

    public string FullPath
    {
        get => fullPath;
        set => Set(ref fullPath, value);
    }

    public bool IsDirectory { get; init; }

    public bool IsShortcut { get; init; }

    public bool IsSystemIcon { get; init; }

    public bool CanRename => !IsSystemIcon;

    public bool CanCopy => !IsSystemIcon;

    public bool CanMove => !IsSystemIcon;

    public bool CanDelete => !IsSystemIcon;

    public bool CanShowInExplorer => !IsSystemIcon;

    public bool IsSelected
    {
        get => isSelected;
        set => Set(ref isSelected, value);
    }

    /// <summary>
    /// 选区的焦点项：范围选择的起点，重命名和属性作用的项
    /// </summary>
    public bool IsFirstSelected
    {
        get => isFirstSelected;
        set => Set(ref isFirstSelected, value);
    }

    public bool IsRenaming
    {
        get => isRenaming;
        set => Set(ref isRenaming, value);
    }

    /// <summary>
    /// 开始重命名时是否选中整个名称（新建的项），否则只选中扩展名前的部分
    /// </summary>
    public bool SelectAllNameOnRename { get; set; }

    public bool IsCutPending
    {
        get => isCutPending;
        set => Set(ref isCutPending, value);
    }

    public int DesktopRow
    {
        get => desktopRow;
        set => Set(ref desktopRow, value);
    }

    public int DesktopColumn
    {
        get => desktopColumn;
        set => Set(ref desktopColumn, value);
    }

    public double DesktopLeft
    {
        get => desktopLeft;
        set => Set(ref desktopLeft, value);
    }

    public double DesktopTop
    {
        get => desktopTop;
        set => Set(ref desktopTop, value);
    }
}
