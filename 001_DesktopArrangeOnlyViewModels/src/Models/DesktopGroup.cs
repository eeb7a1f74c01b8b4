using System.Collections.ObjectModel;
using DesktopArrangeOnly.ViewModels;

namespace DesktopArrangeOnly.Models;

/// <summary>
/// 桌面上的一个分区：位置、大小、折叠、列表布局、固定，以及按分类显示的项
/// </summary>
public sealed class DesktopGroup : ViewModelBase
{
    private double left;
    private double top;
    private double width;
    private double height;
    private bool isCollapsed;
    private bool isListLayout;
    private bool isPinned;

    public string Key { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public double Left
    {
        get => left;
        set => Set(ref left, value);
    }

    public double Top
    {
        get => top;
        set => Set(ref top, value);
    }

    public double Width
    {
        get => width;
        set => Set(ref width, value);
    }

    public double Height
    {
        get => height;
        set => Set(ref height, value);
    }

    public bool IsCollapsed
    {
        get => isCollapsed;
        set => Set(ref isCollapsed, value);
    }

    public bool IsListLayout
    {
        get => isListLayout;
        set => Set(ref isListLayout, value);
    }

    public bool IsPinned
    {
        get => isPinned;
        set => Set(ref isPinned, value);
    }

    /// <summary>
    /// 选中分类的项
    /// </summary>
    public ObservableCollection<DesktopItem> Items { get; } = [];

    public ObservableCollection<DesktopDocumentCategory> DocumentCategories { get; } = [];

    public bool HasDocumentCategories => DocumentCategories.Count > 0;

    public void RaiseDocumentCategoriesChanged()
    {
        OnPropertyChanged(nameof(HasDocumentCategories));
    }

    /// <summary>
    /// 选中一个分类，并在 Items 中显示它的项
    /// </summary>
    public void SelectDocumentCategory(DesktopDocumentCategory category)
    {
        foreach (var documentCategory in DocumentCategories)
        {
            documentCategory.IsSelected = ReferenceEquals(documentCategory, category);
        }

        Items.Clear();
        foreach (var item in category.Items)
        {
            Items.Add(item);
        }
    }
}

/// <summary>
/// 分区里的一个分类：全部、文件夹、文档、图片、其他
/// </summary>
public sealed class DesktopDocumentCategory : ViewModelBase
{
    private bool isSelected;

    public string Key { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public DesktopGroup? Owner { get; set; }

    public ObservableCollection<DesktopItem> Items { get; } = [];

    public bool IsSelected
    {
        get => isSelected;
        set => Set(ref isSelected, value);
    }
}
