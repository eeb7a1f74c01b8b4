/*
 * Runs an async function on the WPF dispatcher thread and returns its result.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Torlavex.UI
{
    public static class UIEx
    {
        /// <summary>
        /// 在应用的 WPF 调度线程上运行；没有调度线程或已在其上时直接运行
        /// </summary>
        public static Task<T> RunOnUI<T>(Func<Task<T>> func)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                return func();
            }
            // InvokeAsync yields a task of the inner task; Unwrap gives one task that finishes
            // when the function's own task does.
            return dispatcher.InvokeAsync(func).Task.Unwrap();
        }
    }
}
