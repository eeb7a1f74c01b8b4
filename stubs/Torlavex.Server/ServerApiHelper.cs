/*
 * Stand-in for the app's pay and account server (see README, "Stand-ins"). It keeps the orders it
 * accepts in memory, refuses a request that lacks its key fields, answers order state and Lenovo
 * history from what it holds, and never marks an order paid: no payment reaches it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Torlavex.Models.App;
using Torlavex.Server.Models;

namespace Torlavex.Server
{
    public static class ServerApiHelper
    {
        private sealed class HeldOrder
        {
            public string OutTradeNo;
            public string Token;
            public decimal Price;
        }

        private static readonly ConcurrentDictionary<string, HeldOrder> _orders = new ConcurrentDictionary<string, HeldOrder>();

        public static Task<ApiCommonResult> UploadLenovoOrderAsync(LenovoOrderParams orderParams, ServerAppConfig config)
        {
            return Task.FromResult(Accept(orderParams.OutTradeNo, orderParams.UserId, orderParams.ProductName, orderParams.Price, orderParams.Token));
        }

        public static Task<ApiCommonResult> UploadLenovoSubscribeOrderAsync(LenovoSubscribeOrderParams orderParams, ServerAppConfig config)
        {
            return UploadLenovoOrderAsync(orderParams, config);
        }

        public static Task<ApiCommonResult<CreateOrderByLenovoQrcodeData>> CreateOrderByLenovoQrcodeAsync(CreateOrderByLenovoQrcodeParams orderParams, ServerAppConfig config)
        {
            var accepted = Accept(orderParams.OutTradeNo, orderParams.UserId, orderParams.GoodsName, orderParams.Price, orderParams.Token);
            return Task.FromResult(new ApiCommonResult<CreateOrderByLenovoQrcodeData>
            {
                IsOk = accepted.IsOk,
                SourceContent = accepted.SourceContent,
                Data = accepted.IsOk
                    ? new CreateOrderByLenovoQrcodeData { TradeUrl = $"lenovopay:qrcode?outTradeNo={orderParams.OutTradeNo}&amount={orderParams.Price}&goods={Uri.EscapeDataString(orderParams.GoodsName)}" }
                    : null
            });
        }

        public static Task<QueryOrderStateResult> QueryOrderStateAsync(QueryOrderStateParams queryParams, ServerAppConfig config)
        {
            var found = queryParams.OutTradeNo != null && _orders.ContainsKey(queryParams.OutTradeNo);
            // PayState is always Unpaid in this stub, since no payment reaches it. The app's pay
            // server reports an order paid once its payment arrives.
            return Task.FromResult(new QueryOrderStateResult
            {
                IsOk = found,
                SourceContent = found ? "ok" : "order not found",
                PayState = PayState.Unpaid
            });
        }

        public static Task<ApiCommonResult> LoginByIdAsync(LoginByIdParams loginParams, ServerAppConfig config)
        {
            if (string.IsNullOrWhiteSpace(loginParams.OpenId) || string.IsNullOrWhiteSpace(loginParams.LoginPlatform))
            {
                return Task.FromResult(Refuse("open id and login platform are required"));
            }
            return Task.FromResult(new ApiCommonResult { IsOk = true, SourceContent = "ok" });
        }

        public static Task<LenovoHistoryOrderQueryResult> LenovoHistoryOrderQueryAsync(LenovoHistoryOrderQueryParams queryParams, ServerAppConfig config)
        {
            if (string.IsNullOrWhiteSpace(queryParams.AccessToken))
            {
                return Task.FromResult(new LenovoHistoryOrderQueryResult { IsOk = false, SourceContent = "access token is required" });
            }
            return Task.FromResult(new LenovoHistoryOrderQueryResult
            {
                IsOk = true,
                SourceContent = "ok",
                Data = _orders.Values
                    .Where(order => order.Token == queryParams.AccessToken)
                    .OrderBy(order => order.OutTradeNo)
                    .Select(order => new QueryLenovoHistoryOrderData { OutTradeNo = order.OutTradeNo, OrderAmount = order.Price })
                    .ToArray()
            });
        }

        /// <summary>
        /// 商品名为“商品-平台后缀”，后缀前须有商品名
        /// </summary>
        private static ApiCommonResult Accept(string outTradeNo, string userId, string goodsName, decimal price, string token)
        {
            if (string.IsNullOrWhiteSpace(outTradeNo))
            {
                return Refuse("out trade no is required");
            }
            if (string.IsNullOrWhiteSpace(userId))
            {
                return Refuse("user id is required");
            }
            if (string.IsNullOrWhiteSpace(goodsName?.Split('-')[0]))
            {
                return Refuse("goods name is required");
            }
            if (price <= 0)
            {
                return Refuse("price must be positive");
            }
            _orders[outTradeNo] = new HeldOrder { OutTradeNo = outTradeNo, Token = token, Price = price };
            return new ApiCommonResult { IsOk = true, SourceContent = "ok" };
        }

        private static ApiCommonResult Refuse(string reason)
        {
            return new ApiCommonResult { IsOk = false, SourceContent = reason };
        }
    }
}
