/*
 * Stand-in for the vendor's PC SDK: the models that the AppBase library passes to and reads from
 * LenovoSdkHelper (see README, "Stand-ins").
 */
namespace Torlavex.LenovoSdk.Models
{
    public class LenovoSdkConfig
    {
        public long AppId { get; set; }
        public long MchId { get; set; }
        public string Key { get; set; }
    }

    public class LenovoSdkLoginInfoData
    {
        public string Token { get; set; }
    }

    /// <summary>
    /// 收银台和扫码下单的共同参数，金额以分计
    /// </summary>
    public abstract class LenovoSdkOrderParams
    {
        public long AppId { get; set; }
        public long MchId { get; set; }
        public string MchNo { get; set; }
        public string GoodsName { get; set; }
        public string GoodsCode { get; set; }
        public long PayAmount { get; set; }
        public string PayNotify { get; set; }
        public string ProductCode { get; set; }
        public int DeductionPeriod { get; set; }
        public long DeductionFee { get; set; }
        public string FirstDeductionDate { get; set; }
        public string ProductId { get; set; }
        public string ContractNotify { get; set; }
    }

    public class LenovoSdkOrderParams_PayByToken : LenovoSdkOrderParams
    {
    }

    public class LenovoSdkOrderParams_Pay : LenovoSdkOrderParams
    {
        public string UserId { get; set; }
        public string UserAccount { get; set; }
    }

    public class LenovoSdkOrderParams_PayByDeviceID : LenovoSdkOrderParams
    {
        public string DeviceId { get; set; }
    }

    public class LenovoSdkOrderResult
    {
        /// <summary>
        /// 支付状态，0x1B86 为已支付
        /// </summary>
        public int PayStatus { get; set; }
    }

    public class LenovoSdkQrcodeOrderResult
    {
        /// <summary>
        /// 二维码的内容
        /// </summary>
        public string Qrcode { get; set; }
    }
}

namespace Torlavex.LenovoSdk.Models.Distribution
{
    public class LenovoSdkPromotionalAppListParams
    {
        public string UserId { get; set; }
        public string EntryPos { get; set; }
        public string NotifyUrl { get; set; }
    }

    public class LenovoSdkDownloadAppParams
    {
        public string UserId { get; set; }
        public string EntryPos { get; set; }
        public string NotifyUrl { get; set; }
        public string SoftId { get; set; }
        public string SoftName { get; set; }
        public string ImPkgId { get; set; }
        public string ImPkgName { get; set; }
    }
}

namespace Torlavex.LenovoApi.Models.LenovoDistribution
{
    /// <summary>
    /// 应用商店下发的推广应用
    /// </summary>
    public class LenovoDistributionPromotionalApp
    {
        public string SoftId { get; set; }
        public string SoftName { get; set; }
        public string ImPkgId { get; set; }
        public string PkgDesc { get; set; }
    }
}
