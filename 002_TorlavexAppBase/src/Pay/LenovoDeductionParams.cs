/*
 * Describes recurring-deduction terms. Putting an instance in OrderInfo.DeductionParams makes
 * LenovoPay upload a subscription order and add these terms to the checkout, with DeductionFee
 * multiplied by 100 and FirstDeductionDate sent as a date only.
 */
using System;

namespace Torlavex.AppBase.Pay
{
    /// <summary>
    /// 联想支付宝扣费支付参数
    /// </summary>
    public class LenovoDeductionParams
    {
        /// <summary>
        /// 代扣金额
        /// </summary>
        public decimal DeductionFee { get; set; }
        /// <summary>
        /// 扣费间隔
        /// </summary>
        public int DeductionPeriod { get; set; }
        /// <summary>
        /// 扣费日期
        /// </summary>
        public DateTime FirstDeductionDate { get; set; }
        /// <summary>
        /// 扣费产品 ID
        /// </summary>
        public string ProductId { get; set; }

        /// <summary>
        /// 体验天数
        /// 如果为 NULL，则使用产品自身的体验时长
        /// </summary>
        public int? TrialDays { get; set; }

        public string ContractNotify { get; set; } = "https://pay.example/appPay/api/lenovo/order/payCallback";
    }
}
