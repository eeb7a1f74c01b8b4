/*
 * Stand-in for the vendor's refund API (see README, "Stand-ins"): it checks the merchant
 * credentials and the refund amount and answers as the API would; no money moves.
 */
using System.Threading.Tasks;
using Torlavex.LenovoApi.Models;

namespace Torlavex.LenovoApi
{
    public static class LenovoApiHelper
    {
        public static Task<LenovoOrderRefundResult> LenovoOrderRefundAsync(LenovoOrderRefundParams refundParams, LenovoApiConfig config)
        {
            string reason = null;
            if (config.AppId <= 0 || config.MchId <= 0 || string.IsNullOrWhiteSpace(config.PrivateKey))
            {
                reason = "merchant credentials are required";
            }
            else if (refundParams.RefundAmount <= 0)
            {
                reason = "refund amount must be positive";
            }
            return Task.FromResult(new LenovoOrderRefundResult
            {
                IsOk = reason == null,
                SourceContent = reason ?? $"refunded {refundParams.RefundAmount} of {refundParams.TradeNo}"
            });
        }
    }
}

namespace Torlavex.LenovoApi.Models
{
    public class LenovoApiConfig
    {
        public long AppId { get; set; }
        public long MchId { get; set; }
        public string PrivateKey { get; set; }
    }

    public class LenovoOrderRefundParams
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public decimal TradeNo { get; set; }

        /// <summary>
        /// 退款金额，以分计
        /// </summary>
        public int RefundAmount { get; set; }
    }

    public class LenovoOrderRefundResult
    {
        public bool IsOk { get; set; }
        public string SourceContent { get; set; }
    }
}
