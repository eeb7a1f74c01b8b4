using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DesktopArrangeOnly.Models;

namespace DesktopArrangeOnly.Services;

/// <summary>
/// 列出桌面上的项，并说明每项默认的位置和分类
/// </summary>
public sealed class DesktopScanner
{
    private const string ThisPcPath = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
    private const string RecycleBinPath = "::{645FF040-5081-101B-9F08-00AA002F954E}";

    private static readonly HashSet<string> ShortcutExtensions = new(StringComparer.OrdinalIgnoreCase) { ".lnk", ".url" };

    private static readonly HashSet<string> ImageExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp", ".tif", ".tiff", ".ico", ".svg", ".heic"
    };

    private static readonly HashSet<string> DocumentExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".txt", ".md", ".rtf", ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".csv", ".ppt", ".pptx", ".odt", ".ods", ".odp", ".wps", ".et", ".dps"
    };

    /// <summary>
    /// 此电脑、回收站，以及用户桌面和公用桌面上的文件和文件夹（隐藏和系统文件除外）
    /// </summary>
    public IReadOnlyList<DesktopItem> Scan()
    {
        var items = new List<DesktopItem>
        {
            new() { FullPath = ThisPcPath, Name = "此电脑", IsSystemIcon = true },
            new() { FullPath = RecycleBinPath, Name = "回收站", IsSystemIcon = true }
        };

        var desktops = new[]
        {
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory)
        }.Where(Directory.Exists).Distinct(StringComparer.OrdinalIgnoreCase);

        foreach (var desktop in desktops)
        {
            foreach (var entry in new DirectoryInfo(desktop).EnumerateFileSystemInfos())
            {
                if ((entry.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                {
                    items.Add(CreateItem(entry.FullName));
                }
            }
        }

        return items;
    }

    public static DesktopItem CreateItem(string path)
    {
        var isDirectory = Directory.Exists(path);
        var isShortcut = !isDirectory && ShortcutExtensions.Contains(Path.GetExtension(path));
        return new DesktopItem
        {
            FullPath = path,
            Name = IconService.GetDisplayName(path) ?? (isShortcut ? Path.GetFileNameWithoutExtension(path) : Path.GetFileName(path)),
            IsDirectory = isDirectory,
            IsShortcut = isShortcut
        };
    }

    /// <summary>
    /// 系统图标和快捷方式默认留在图标网格上，其余的进分区
    /// </summary>
    public static bool IsDesktopIconItem(DesktopItem item)
    {
        return item.IsSystemIcon || item.IsShortcut;
    }

    public static string GetGroupTitle(string groupKey)
    {
        return groupKey == "AllGroup" ? "桌面文件" : groupKey;
    }

    public static string GetDocumentCategoryTitle(string categoryKey)
    {
        return categoryKey switch
        {
            "All" => "全部",
            "Folders" => "文件夹",
            "Documents" => "文档",
            "Images" => "图片",
            _ => "其他"
        };
    }

    public static string GetDocumentCategoryKey(DesktopItem item)
    {
        var extension = Path.GetExtension(item.FullPath);
        if (item.IsDirectory)
        {
            return "Folders";
        }

        if (ImageExtensions.Contains(extension))
        {
            return "Images";
        }

        return DocumentExtensions.Contains(extension) ? "Documents" : "Other";
    }
}
