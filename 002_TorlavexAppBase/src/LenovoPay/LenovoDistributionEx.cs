/*
 * Rejects a null configuration with ArgumentException and otherwise hands it to
 * LenovoDistributionManager.Instance; the payment manager itself is left unchanged.
 */
using System;

namespace Torlavex.AppBase.LenovoPay
{
    /// <summary>
    /// 联想分发的扩展类
    /// </summary>
    public static class LenovoDistributionEx
    {
        /// <summary>
        /// 注册联想分发
        /// </summary>
        /// <param name="mgr"></param>
        /// <param name="config">配置</param>
        public static void RegisterLenovoDistribution(this Torlavex.AppBase.Pay.IPaymentManager mgr, LenovoDistributionConfig config)
        {
            if (config == null)
            {
                throw new ArgumentException("Lenovo 分发配置不能为空。", "config");
            }

            LenovoDistributionManager.Instance.SetConfig(config);
        }
    }
}
