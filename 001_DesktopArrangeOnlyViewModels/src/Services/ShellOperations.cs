using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.VisualBasic.FileIO;

namespace DesktopArrangeOnly.Services;

/// <summary>
/// 资源管理器的文件操作：打开、定位、属性、重命名、剪贴板、删除和新建文件夹
/// </summary>
public static class ShellOperations
{
    private const string PreferredDropEffect = "Preferred DropEffect";
    private const int DropEffectCopy = 5;
    private const int DropEffectMove = 2;

    public static void Open(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        try
        {
            Process.Start(new ProcessStartInfo(path.StartsWith("::", StringComparison.Ordinal) ? "shell:" + path : path) { UseShellExecute = true });
        }
        catch (Win32Exception)
        {
        }
    }

    public static void ShowInExplorer(string path)
    {
        if (!string.IsNullOrWhiteSpace(path))
        {
            Process.Start("explorer.exe", $"/select,\"{path}\"");
        }
    }

    public static void ShowProperties(string path)
    {
        var info = new SHELLEXECUTEINFO
        {
            cbSize = Marshal.SizeOf<SHELLEXECUTEINFO>(),
            fMask = SEE_MASK_INVOKEIDLIST,
            lpVerb = "properties",
            lpFile = path,
            nShow = 5
        };
        ShellExecuteEx(ref info);
    }

    /// <summary>
    /// 在原文件夹内改名；新名字的扩展名与原扩展名不同时补上原扩展名
    /// </summary>
    public static bool Rename(string oldPath, string newName, out string newPath)
    {
        newPath = oldPath;
        var isDirectory = Directory.Exists(oldPath);
        var extension = Path.GetExtension(oldPath);
        if (!isDirectory && !string.IsNullOrEmpty(extension) &&
            !Path.GetExtension(newName).Equals(extension, StringComparison.OrdinalIgnoreCase))
        {
            newName += extension;
        }

        if (newName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            return false;
        }

        var targetPath = Path.Combine(Path.GetDirectoryName(oldPath)!, newName);
        if (!string.Equals(targetPath, oldPath, StringComparison.OrdinalIgnoreCase) && (File.Exists(targetPath) || Directory.Exists(targetPath)))
        {
            return false;
        }

        try
        {
            if (isDirectory)
            {
                Directory.Move(oldPath, targetPath);
            }
            else
            {
                File.Move(oldPath, targetPath);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return false;
        }

        newPath = targetPath;
        return true;
    }

    /// <summary>
    /// 以文件列表放上剪贴板，并标明是复制还是剪切，资源管理器粘贴时照此处理
    /// </summary>
    public static void CopyToClipboard(IEnumerable<string> paths, bool cut)
    {
        var files = new StringCollection();
        files.AddRange(paths.ToArray());
        if (files.Count == 0)
        {
            return;
        }

        var data = new DataObject();
        data.SetFileDropList(files);
        data.SetData(PreferredDropEffect, new MemoryStream(BitConverter.GetBytes(cut ? DropEffectMove : DropEffectCopy)));
        Clipboard.SetDataObject(data, true);
    }

    /// <summary>
    /// 把剪贴板上的文件复制（剪切时移动）到文件夹，重名时加“ - 副本”，返回新路径
    /// </summary>
    public static IReadOnlyList<string> PasteFromClipboard(string targetFolder)
    {
        if (!Clipboard.ContainsFileDropList())
        {
            return [];
        }

        var cut = IsCutOnClipboard();
        var pastedPaths = new List<string>();
        foreach (var sourcePath in Clipboard.GetFileDropList().Cast<string>())
        {
            var isDirectory = Directory.Exists(sourcePath);
            if (!isDirectory && !File.Exists(sourcePath) ||
                cut && string.Equals(Path.GetDirectoryName(sourcePath), targetFolder, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var targetPath = GetUniquePath(targetFolder, Path.GetFileName(sourcePath));
            try
            {
                if (isDirectory && cut)
                {
                    FileSystem.MoveDirectory(sourcePath, targetPath, UIOption.OnlyErrorDialogs);
                }
                else if (isDirectory)
                {
                    FileSystem.CopyDirectory(sourcePath, targetPath, UIOption.OnlyErrorDialogs);
                }
                else if (cut)
                {
                    FileSystem.MoveFile(sourcePath, targetPath, UIOption.OnlyErrorDialogs);
                }
                else
                {
                    FileSystem.CopyFile(sourcePath, targetPath, UIOption.OnlyErrorDialogs);
                }

                pastedPaths.Add(targetPath);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
            {
            }
        }

        if (cut)
        {
            Clipboard.Clear();
        }

        return pastedPaths;
    }

    public static void ClearCutFilesOnClipboard()
    {
        if (Clipboard.ContainsFileDropList() && IsCutOnClipboard())
        {
            Clipboard.Clear();
        }
    }

    /// <summary>
    /// 删除到回收站或永久删除（永久删除先请用户确认）；全部删除后为 true
    /// </summary>
    public static bool Delete(string[] paths, bool useRecycleBin)
    {
        if (paths.Length == 0)
        {
            return false;
        }

        var recycle = useRecycleBin ? RecycleOption.SendToRecycleBin : RecycleOption.DeletePermanently;
        var dialogs = useRecycleBin ? UIOption.OnlyErrorDialogs : UIOption.AllDialogs;
        try
        {
            foreach (var path in paths)
            {
                if (Directory.Exists(path))
                {
                    FileSystem.DeleteDirectory(path, dialogs, recycle);
                }
                else if (File.Exists(path))
                {
                    FileSystem.DeleteFile(path, dialogs, recycle);
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or OperationCanceledException)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 新建“新建文件夹”，重名时加序号，返回其路径
    /// </summary>
    public static string? CreateNewFolder(string parentFolder)
    {
        var path = Path.Combine(parentFolder, "新建文件夹");
        for (var number = 2; Directory.Exists(path) || File.Exists(path); number++)
        {
            path = Path.Combine(parentFolder, $"新建文件夹 ({number})");
        }

        try
        {
            Directory.CreateDirectory(path);
            return path;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private static bool IsCutOnClipboard()
    {
        return Clipboard.GetData(PreferredDropEffect) is MemoryStream stream &&
               stream.Length >= 4 &&
               (BitConverter.ToInt32(stream.ToArray(), 0) & DropEffectMove) != 0;
    }

    private static string GetUniquePath(string folder, string fileName)
    {
        var path = Path.Combine(folder, fileName);
        var stem = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName);
        for (var number = 1; File.Exists(path) || Directory.Exists(path); number++)
        {
            path = Path.Combine(folder, number == 1 ? $"{stem} - 副本{extension}" : $"{stem} - 副本 ({number}){extension}");
        }

        return path;
    }

    private const uint SEE_MASK_INVOKEIDLIST = 0x0000000C;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SHELLEXECUTEINFO
    {
        public int cbSize;
        public uint fMask;
        public IntPtr hwnd;
        public string? lpVerb;
        public string? lpFile;
        public string? lpParameters;
        public string? lpDirectory;
        public int nShow;
        public IntPtr hInstApp;
        public IntPtr lpIDList;
        public string? lpClass;
        public IntPtr hkeyClass;
        public uint dwHotKey;
        public IntPtr hIcon;
        public IntPtr hProcess;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);
}
