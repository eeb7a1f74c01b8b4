namespace Torlavex.AppBase.LenovoPay
{
    /// <summary>
    /// 联想分发的配置
    /// </summary>
    public class LenovoDistributionConfig
    {
        /// <summary>
        /// 商户号
        /// </summary>
        public long MchId { get; set; }
        /// <summary>
        /// 应用ID
        /// </summary>
        public long AppId { get; set; }
        /// <summary>
        /// 应用密钥
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// 支付权益回调地址
        /// </summary>
        public string NotifyUrl { get; set; } = AppManager.Current.IsTestEnvironment ? "https://testpay.example/appPay/api/lenovo/order/benefitsCallback" : "https://pay.example/appPay/api/lenovo/order/benefitsCallback";
    }
}
