using System;
using System.IO;
using System.Text.Json;
using DesktopArrangeOnly.Models;

namespace DesktopArrangeOnly.Services;

/// <summary>
/// 读写漫游 AppData 下的 DesktopArrangeOnly\config.json
/// </summary>
public sealed class ConfigStore
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly string configPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "DesktopArrangeOnly",
        "config.json");

    /// <summary>
    /// 文件不存在或无法读取时返回新的设置
    /// </summary>
    public AppConfig Load()
    {
        try
        {
            return File.Exists(configPath)
                ? JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(configPath), JsonOptions) ?? new AppConfig()
                : new AppConfig();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return new AppConfig();
        }
    }

    public void Save(AppConfig config)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(configPath)!);
        File.WriteAllText(configPath, JsonSerializer.Serialize(config, JsonOptions));
    }
}
