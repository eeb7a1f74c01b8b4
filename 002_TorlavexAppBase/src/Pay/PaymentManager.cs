/*
 * In-memory registry behind IPaymentManager, with one dictionary each for attached values, window
 * payments and QR-code payments. Setting or registering a key again replaces the earlier entry.
 * Each lookup returns null for a missing key instead of throwing, so callers must check the
 * result.
 */
using System.Collections.Generic;
using Torlavex.Models.App;

namespace Torlavex.AppBase.Pay
{
    /// <summary>
    /// 支付管理：应用创建一个实例，注册支付方式后按 PayType 取出使用
    /// </summary>
    public class PaymentManager : IPaymentManager
    {
        /// <summary>
        /// Keys compare as ordinal strings, and a null key throws ArgumentNullException in both Set
        /// and Get.
        /// </summary>
        private readonly Dictionary<string, object> _attachedProperties = new Dictionary<string, object>();
        private readonly Dictionary<PayType, IWindowPay> _windowPays = new Dictionary<PayType, IWindowPay>();
        private readonly Dictionary<PayType, IQrcodePay> _qrcodePays = new Dictionary<PayType, IQrcodePay>();

        public void SetAttachedPropertyValue(string key, object value)
        {
            _attachedProperties[key] = value;
        }

        public object GetAttachedPropertyValue(string key)
        {
            return _attachedProperties.TryGetValue(key, out var value) ? value : null;
        }

        public void RegisterWindowPay(PayType payType, IWindowPay pay)
        {
            // Indexer assignment rather than Add, so registering a PayType twice replaces the
            // earlier payment instead of throwing.
            _windowPays[payType] = pay;
        }

        public void RegisterQrcodePay(PayType payType, IQrcodePay pay)
        {
            _qrcodePays[payType] = pay;
        }

        /// <summary>
        /// 取出为该 PayType 注册的窗口支付，未注册时为 null
        /// </summary>
        public IWindowPay GetWindowPay(PayType payType)
        {
            return _windowPays.TryGetValue(payType, out var pay) ? pay : null;
        }

        /// <summary>
        /// 取出为该 PayType 注册的扫码支付，未注册时为 null
        /// </summary>
        public IQrcodePay GetQrcodePay(PayType payType)
        {
            return _qrcodePays.TryGetValue(payType, out var pay) ? pay : null;
        }
    }
}
