/*
 * Tests the desktop scanner and the config store against a throwaway home folder. Each test gets a
 * new temporary folder holding Desktop and .config, with HOME pointed at it and XDG_CONFIG_HOME
 * cleared, and Dispose puts HOME back and deletes the folder. One test checks which names a scan
 * lists, which of them count as desktop icons and how items are sorted into categories. The other
 * two save and reload a config, and check the defaults that come back when the file is missing or
 * is not valid JSON.
 */
using System;
using System.IO;
using System.Linq;
using DesktopArrangeOnly.Models;
using DesktopArrangeOnly.Services;
using Xunit;

namespace DesktopArrangeOnly.Tests;

/// <summary>
/// The scanner and the config store read the user's folders: each test points HOME at a folder of
/// its own, with a Desktop and a roaming AppData (.config) inside.
/// </summary>
public sealed class DesktopTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for every test, so each test gets its own folder and none
    /// can see another's desktop or config file.
    /// </summary>
    private readonly string home = Directory.CreateTempSubdirectory("desktop-arrange-").FullName;
    /// <summary>
    /// Field initializers run before the constructor body, so this reads HOME before it is
    /// overwritten below. A null here means HOME was unset, and setting null in Dispose removes it
    /// again.
    /// </summary>
    private readonly string? previousHome = Environment.GetEnvironmentVariable("HOME");

    public DesktopTests()
    {
        Directory.CreateDirectory(Path.Combine(home, "Desktop"));
        Directory.CreateDirectory(Path.Combine(home, ".config"));
        Environment.SetEnvironmentVariable("HOME", home);
        // On Unix, .NET looks up the roaming AppData folder in XDG_CONFIG_HOME before falling back
        // to HOME/.config. Clearing it keeps the folder under this test's home.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", previousHome);
        // The recursive delete also removes anything the scanner or the config store wrote while
        // the test ran.
        Directory.Delete(home, recursive: true);
    }

    private string Desktop(string name) => Path.Combine(home, "Desktop", name);

    [Fact]
    public void Scan_ListsTheDesktopWithSystemIcons_AndSortsItemsIntoGridAndCategories()
    {
        Directory.CreateDirectory(Desktop("Projects"));
        foreach (var file in new[] { "Report.DOCX", "photo.jpg", "setup.exe", "Browser.lnk", ".hidden.txt" })
        {
            File.WriteAllText(Desktop(file), "x");
        }
        // The file is both dot-prefixed and marked Hidden, and the assertion below expects it to
        // be missing from the scan.
        File.SetAttributes(Desktop(".hidden.txt"), FileAttributes.Hidden);

        var items = new DesktopScanner().Scan().ToDictionary(item => item.Name);

        // The hidden file is dropped, the .lnk shortcut is listed without its extension, and other
        // files keep their extensions. The Recycle Bin and This PC system icons are added. Ordinal
        // order sorts the Chinese names last because their code points are above ASCII.
        Assert.Equal(["Browser", "Projects", "Report.DOCX", "photo.jpg", "setup.exe", "回收站", "此电脑"], items.Keys.Order(StringComparer.Ordinal));
        // Only the shortcut and the two system icons count as desktop icons; the folder and the
        // plain files do not.
        Assert.Equal(["Browser", "回收站", "此电脑"], items.Values.Where(DesktopScanner.IsDesktopIconItem).Select(item => item.Name).Order(StringComparer.Ordinal));
        Assert.Equal("Folders", DesktopScanner.GetDocumentCategoryKey(items["Projects"]));
        // "DOCX" in upper case still lands in Documents, so the extension match is expected to
        // ignore case.
        Assert.Equal("Documents", DesktopScanner.GetDocumentCategoryKey(items["Report.DOCX"]));
        Assert.Equal("Images", DesktopScanner.GetDocumentCategoryKey(items["photo.jpg"]));
        Assert.Equal("Other", DesktopScanner.GetDocumentCategoryKey(items["setup.exe"]));
    }

    [Fact]
    public void ConfigStore_KeepsTheLayoutAcrossStarts()
    {
        var config = new AppConfig { IconSize = 64, HideNativeDesktopIcons = true };
        config.GroupLayouts.Add(new GroupLayout { Key = "AllGroup", Left = 900, Top = 5, Width = 305, Height = 600, IsPinned = true });
        config.DesktopGroupAssignments.Add(new DesktopGroupAssignment { Path = Desktop("a.txt"), GroupKey = "AllGroup", CategoryKey = "Documents" });
        config.DesktopIconLayouts.Add(new DesktopIconLayout { Path = Desktop("b.lnk"), Row = 3, Column = 1 });

        new ConfigStore().Save(config);
        // A second ConfigStore reads the data back, so the values must come through the saved file
        // and not from the state of the first instance.
        var loaded = new ConfigStore().Load();

        // The item width and height are never set here, yet after loading with icon size 64 they
        // are expected to be 92 and 106.
        Assert.Equal((64d, true, 92d, 106d), (loaded.IconSize, loaded.HideNativeDesktopIcons, loaded.DesktopIconItemWidth, loaded.DesktopIconItemHeight));
        Assert.Equal((900d, 600d, true), (loaded.GroupLayouts.Single().Left, loaded.GroupLayouts.Single().Height, loaded.GroupLayouts.Single().IsPinned));
        Assert.Equal("Documents", loaded.DesktopGroupAssignments.Single().CategoryKey);
        Assert.Equal((3, 1), (loaded.DesktopIconLayouts.Single().Row, loaded.DesktopIconLayouts.Single().Column));
    }

    [Fact]
    public void ConfigStore_FallsBackToFreshSettings_WhenTheFileIsMissingOrBroken()
    {
        // No file exists yet, so Load is expected to return fresh settings, with an icon size of
        // 48.
        Assert.Equal(48d, new ConfigStore().Load().IconSize);

        var path = Path.Combine(home, ".config", "DesktopArrangeOnly", "config.json");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // The file gets broken JSON; Load must not throw and must return the same fresh settings,
        // with no group layouts.
        File.WriteAllText(path, "{ not json");

        var loaded = new ConfigStore().Load();
        Assert.Equal(48d, loaded.IconSize);
        Assert.Empty(loaded.GroupLayouts);
    }
}
