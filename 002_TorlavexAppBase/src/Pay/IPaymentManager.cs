/*
 * Contract for a payment registry: string-keyed attached values, and one window payment and one
 * QR-code payment per PayType.
 */
using Torlavex.Models.App;

namespace Torlavex.AppBase.Pay
{
    /// <summary>
    /// 支付管理：保存附加属性，按 PayType 注册支付方式
    /// </summary>
    public interface IPaymentManager
    {
        void SetAttachedPropertyValue(string key, object value);

        object GetAttachedPropertyValue(string key);

        void RegisterWindowPay(PayType payType, IWindowPay pay);

        void RegisterQrcodePay(PayType payType, IQrcodePay pay);
    }
}
