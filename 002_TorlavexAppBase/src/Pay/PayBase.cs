/*
 * PayBase gives what a payment-choice screen shows (group, icon, name and optional brand colour)
 * plus Loaded and Unloaded hooks. IWindowPay completes a payment in a cashier window and reports
 * success as a bool. IQrcodePay creates a QR-code order, and the returned QrcodeModel is passed
 * back to query its PayState.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Torlavex.Models.App;

namespace Torlavex.AppBase.Pay
{
    /// <summary>
    /// 支付方式的基类：分组、图标、名称、品牌色，以及在支付界面加载和卸载时的处理
    /// </summary>
    public abstract class PayBase
    {
        public abstract string GroupName { get; }

        public abstract string PayIcon { get; }

        public abstract string PayName { get; }

        public abstract Color? BrandColor { get; }

        public abstract void Loaded();

        public abstract void Unloaded();
    }

    /// <summary>
    /// 打开收银台窗口完成支付
    /// </summary>
    public interface IWindowPay
    {
        Task<bool> OpenAsync(OrderInfo orderInfo, GoodsInfo goods, Window parentWindow = null);
    }

    /// <summary>
    /// 生成二维码订单并查询其支付状态
    /// </summary>
    public interface IQrcodePay
    {
        Task<QrcodeModel> CreateOrderAsync(OrderInfo orderInfo, GoodsInfo goods);

        Task<PayState> QueryPayStateAsync(QrcodeModel model);
    }
}
