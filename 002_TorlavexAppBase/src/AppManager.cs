/*
 * One process-wide AppManager, reached through Current, holds the environment flag, the account,
 * the server configuration and the app info. The app info is built once, with the instance, from
 * the entry assembly. The install time is the base directory's creation time and the update time
 * is the assembly file's last write time, both in Unix milliseconds.
 */
using System;
using System.IO;
using System.Reflection;
using Torlavex.Models.App;
using Torlavex.Server;

namespace Torlavex.AppBase
{
    /// <summary>
    /// 应用的当前状态：运行环境、账号、应用信息和服务器配置。环境和账号由应用设置。
    /// </summary>
    public class AppManager
    {
        public static AppManager Current { get; } = new AppManager();

        /// <summary>
        /// 是否为测试环境，测试环境使用测试回调地址
        /// </summary>
        public bool IsTestEnvironment { get; set; }

        public Account Account { get; set; } = new Account();

        public AppInfo AppInfo { get; } = CreateAppInfo();

        public ServerAppConfig ServerAppConfig { get; set; } = new ServerAppConfig();

        /// <summary>
        /// 从正在运行的应用取安装时间、更新时间和版本
        /// </summary>
        private static AppInfo CreateAppInfo()
        {
            var assembly = Assembly.GetEntryAssembly() ?? typeof(AppManager).Assembly;
            // Single-file and in-memory assemblies report an empty Location, so the base
            // directory's write time stands in for the update time.
            var path = string.IsNullOrEmpty(assembly.Location) ? AppContext.BaseDirectory : assembly.Location;
            return new AppInfo
            {
                FirstInstall = new DateTimeOffset(Directory.GetCreationTimeUtc(AppContext.BaseDirectory)).ToUnixTimeMilliseconds(),
                LastUpdate = new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds(),
                Platform = PublishPlatform.Lenovo,
                Version = assembly.GetName().Version?.ToString()
            };
        }
    }
}
