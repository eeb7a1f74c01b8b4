/*
 * Holds the merchant credentials and account type supplied by the app, plus the payment and
 * contract callback addresses, which RegisterLenovoPay replaces in the test environment before
 * LenovoPay reads them.
 */
namespace Torlavex.AppBase.Pay
{
    public class LenovoPayConfig
    {
        public long MchId { get; set; }
        public long AppId { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// 账号类型
        /// </summary>
        public Torlavex.Server.Models.LenovoAccountType LenovoAccountType { get; set; }

        internal string PayNotify { get; set; } = "https://pay.example/appPay/api/lenovo/order/payCallback";
        internal string ContractNotify { get; set; } = "https://pay.example/appPay/api/lenovo/order/contractCallback";
    }
}
