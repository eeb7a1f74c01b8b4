namespace Torlavex.Models.App
{
    /// <summary>
    /// 支付方式
    /// </summary>
    public enum PayType
    {
        /// <summary>
        /// 联想扫码支付（由应用服务器下单）
        /// </summary>
        Lenovo,
        /// <summary>
        /// 联想收银台，联想账号授权
        /// </summary>
        Lenovo_Token,
        /// <summary>
        /// 联想收银台，非联想账号
        /// </summary>
        Lenovo_NotLogin,
        /// <summary>
        /// 联想 SDK 扫码，联想账号授权
        /// </summary>
        LenovoQrcode_Token,
        /// <summary>
        /// 联想 SDK 扫码，非联想账号
        /// </summary>
        LenovoQrcode_NotLogin,
        /// <summary>
        /// 联想 SDK 扫码，设备 ID
        /// </summary>
        LenovoQrcode_DeviceId,
    }

    /// <summary>
    /// 商品类型
    /// </summary>
    public enum GoodsType
    {
        /// <summary>
        /// 会员订阅
        /// </summary>
        Subscription,
        /// <summary>
        /// 按次购买
        /// </summary>
        Times,
    }

    /// <summary>
    /// 会员类型
    /// </summary>
    public enum VipType
    {
        None,
        Month,
        Quarter,
        Year,
    }

    public static class VipTypeEx
    {
        /// <summary>
        /// 会员类型对应的天数
        /// </summary>
        public static int GetDays(this VipType vipType)
        {
            switch (vipType)
            {
                case VipType.Month:
                    return 30;
                case VipType.Quarter:
                    return 90;
                case VipType.Year:
                    return 365;
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// 支付状态
    /// </summary>
    public enum PayState
    {
        Unpaid,
        Paid,
    }

    /// <summary>
    /// 一次支付的订单信息
    /// </summary>
    public class OrderInfo
    {
        public PayType PayType { get; set; }

        /// <summary>
        /// 支付方式生成的订单号
        /// </summary>
        public string RefOrderId { get; set; }

        /// <summary>
        /// 扣费参数，如 LenovoDeductionParams
        /// </summary>
        public object DeductionParams { get; set; }
    }

    /// <summary>
    /// 商品信息
    /// </summary>
    public class GoodsInfo
    {
        public string Id { get; set; }

        public string OrgName { get; set; }

        public decimal Price { get; set; }

        public GoodsType GoodsType { get; set; }

        public VipType VipType { get; set; }

        /// <summary>
        /// 按次商品的功能 ID
        /// </summary>
        public string FunctionId { get; set; }

        public int BuyCount { get; set; }
    }

    /// <summary>
    /// 二维码订单
    /// </summary>
    public class QrcodeModel
    {
        public string OutTradeNo { get; set; }

        /// <summary>
        /// 二维码的内容
        /// </summary>
        public string Qrcode { get; set; }

        public PayType PayType { get; set; }

        public object Tag { get; set; }
    }
}
