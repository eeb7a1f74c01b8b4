/*
 * Fills an order's analysis fields from the app's publish platform name and the whole days since
 * first install.
 */
using System;
using Torlavex.Server.Models;

namespace Torlavex.AppBase
{
    /// <summary>
    /// 订单的支付分析参数
    /// </summary>
    public static class PayAnalysisEx
    {
        /// <summary>
        /// 用应用的发布渠道和安装天数填写订单的分析字段
        /// </summary>
        public static void InitPayAnalysisParams(AppManager app, PayAnalysisParams orderParams)
        {
            orderParams.Channel = app.AppInfo.Platform.ToString();
            // The int cast truncates toward zero: 2.9 days since FirstInstall gives 2.
            orderParams.InstallDays = (int)(DateTimeOffset.UtcNow - DateTimeOffset.FromUnixTimeMilliseconds(app.AppInfo.FirstInstall)).TotalDays;
        }
    }
}
