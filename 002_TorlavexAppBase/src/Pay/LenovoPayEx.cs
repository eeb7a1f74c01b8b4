/*
 * Registers one LenovoPay for both vendor pay types and stores the configuration on the payment
 * manager under the key "LenovoPayConfig", where LenovoOrderRefund reads it back.
 */
using Torlavex.Models.App;

namespace Torlavex.AppBase.Pay
{
    /// <summary>
    /// LenovoPay 扩展类
    /// </summary>
    public static class LenovoPayEx
    {
        /// <summary>
        /// 注册 Lenovo 支付
        /// </summary>
        /// <param name="mgr"></param>
        /// <param name="config">支付配置</param>
        public static void RegisterLenovoPay(this IPaymentManager mgr, LenovoPayConfig config)
        {
            // The callback addresses are switched before Init, so the payment instance only ever
            // sees the pair that matches the environment.
            if (AppManager.Current.IsTestEnvironment)
            {
                config.PayNotify = "https://testpay.example/appPay/api/lenovo/order/payCallback";
                config.ContractNotify = "https://testpay.example/appPay/api/lenovo/order/contractCallback";
            }
            var lenovoPay = new LenovoPay();
            lenovoPay.Init(config);

            mgr.SetAttachedPropertyValue("LenovoPayConfig", config);

            mgr.RegisterWindowPay(PayType.Lenovo_Token, lenovoPay);
            mgr.RegisterWindowPay(PayType.Lenovo_NotLogin, lenovoPay);
        }
    }
}
