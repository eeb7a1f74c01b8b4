/*
 * Writes info lines through System.Diagnostics.Trace, so they reach the configured trace listeners
 * as local time with milliseconds, [INFO], [source] and the message.
 */
using System;
using System.Diagnostics;

namespace Torlavex.Common.TorlavexDev
{
    /// <summary>
    /// 开发日志
    /// </summary>
    public static class TorlavexDev
    {
        public static class Logger
        {
            /// <summary>
            /// 写一行信息日志：时间、来源和内容
            /// </summary>
            public static void Info(string message, string source)
            {
                Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [INFO] [{source}] {message}");
            }
        }
    }
}
