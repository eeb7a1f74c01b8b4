/*
 * Adds order history and refund calls to the payment manager. History is queried through the app's
 * server with the account token, while refunds go straight to the vendor API with the merchant
 * credentials that RegisterLenovoPay stored.
 */
using Torlavex.AppBase.Pay;
using Torlavex.LenovoApi;
using Torlavex.LenovoApi.Models;
using Torlavex.Server;
using Torlavex.Server.Models;
using Torlavex.UI;
using System;
using System.Threading.Tasks;

namespace Torlavex.AppBase.LenovoPay
{
    /// <summary>
    /// 支付系统的支付方式扩展类
    /// </summary>
    public static class LenovoPayMethodEx
    {
        /// <summary>
        /// 获取当前用户联想的历史消费订单
        /// </summary>
        /// <param name="payment"></param>
        /// <returns></returns>
        public async static Task<QueryLenovoHistoryOrderData[]> GetLenovoHistoryOrders(this IPaymentManager payment)
        {
            // Login is required because the query uses the account's access token. A failed query
            // throws with the raw response, and a missing data array becomes an empty one, so
            // callers can iterate without a null check.
            if (!AppManager.Current.Account.IsLogin)
            {
                throw new Exception("Unlogin");
            }
            LenovoHistoryOrderQueryResult result = await ServerApiHelper.LenovoHistoryOrderQueryAsync(new LenovoHistoryOrderQueryParams()
            {
                AccessToken = AppManager.Current.Account.User.Token
            }, AppManager.Current.ServerAppConfig);
            if (!result.IsOk)
            {
                throw new Exception(result.SourceContent);
            }
            if (result.Data == null)
            {
                return new QueryLenovoHistoryOrderData[] { };
            }
            return result.Data;
        }

        /// <summary>
        /// 退款历史订单
        /// </summary>
        /// <param name="payment"></param>
        /// <param name="orderData"></param>
        public async static Task<bool> LenovoOrderRefund(this IPaymentManager payment, QueryLenovoHistoryOrderData orderData)
        {
            // Reads the configuration stored by RegisterLenovoPay, so registration must come
            // first.
            LenovoPayConfig lenovoPayConfig = payment.GetAttachedPropertyValue("LenovoPayConfig") as LenovoPayConfig;
           
            // Refunds the full order amount times 100, cut to an int, so 12.5 becomes 1250;
            // OutTradeNo must be numeric, because decimal.Parse throws otherwise (its 21 digits
            // do not fit a long).
            var lenovoOrder = new LenovoOrderRefundParams
            {
                TradeNo = decimal.Parse(orderData.OutTradeNo),
                RefundAmount = (int)(orderData.OrderAmount * 100)
            };

            LenovoOrderRefundResult result = await LenovoApiHelper.LenovoOrderRefundAsync(lenovoOrder, new LenovoApiConfig
            {
                AppId = lenovoPayConfig.AppId,
                MchId = lenovoPayConfig.MchId,
                PrivateKey = lenovoPayConfig.Key
            });
            // A failure throws with the raw response, so the method never returns false.
            if (!result.IsOk)
            {
                throw new Exception(result.SourceContent);
            }
            return true;
        }
    }
}
