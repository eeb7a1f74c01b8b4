/*
 * Stand-in for the app's pay and account server: the request and result models that the
 * AppBase library sends and reads (see README, "Stand-ins").
 */
using System;
using Torlavex.Models.App;

namespace Torlavex.Server
{
    /// <summary>
    /// 服务器配置，由应用设置
    /// </summary>
    public class ServerAppConfig
    {
    }
}

namespace Torlavex.Server.Models
{
    public enum LenovoAccountType
    {
        MyLenovoId,
        Device,
    }

    public enum OrderDataSource
    {
        Lenovo,
    }

    /// <summary>
    /// 订单的支付分析字段
    /// </summary>
    public class PayAnalysisParams
    {
        public string Channel { get; set; }

        public int InstallDays { get; set; }
    }

    public class LenovoOrderParams : PayAnalysisParams
    {
        public string InstallDate { get; set; }
        public string OutTradeNo { get; set; }
        public decimal Price { get; set; }
        public string Prices { get; set; }
        public string PurchasingType { get; set; }
        public string ProductName { get; set; }
        public string ProductDesc { get; set; }
        public int Count { get; set; }
        public string Ver { get; set; }
        public string UserId { get; set; }
        public LenovoAccountType LenovoAccountType { get; set; }
        public string GoodId { get; set; }
        public string Token { get; set; }
        public string DeviceId { get; set; }
        public VipType VipType { get; set; }
        public int BuyCount { get; set; }
    }

    public class LenovoSubscribeOrderParams : LenovoOrderParams
    {
        public decimal DeductionFee { get; set; }
        public int DeductionPeriod { get; set; }
        public DateTime FirstDeductionDate { get; set; }
        public string ProductId { get; set; }
        public int TrialDays { get; set; }
        public string UserAccount { get; set; }
    }

    public class CreateOrderByLenovoQrcodeParams : PayAnalysisParams
    {
        public string UserId { get; set; }
        public string Token { get; set; }
        public string GoodsId { get; set; }
        public string OutTradeNo { get; set; }
        public string GoodsName { get; set; }
        public string GoodsDesc { get; set; }
        public VipType VipType { get; set; }
        public decimal Price { get; set; }
        public string Prices { get; set; }
        public string InstallDate { get; set; }
        public string Version { get; set; }
        public string PurchasingType { get; set; }
    }

    public class CreateOrderByLenovoQrcodeData
    {
        public string TradeUrl { get; set; }
    }

    public class ApiCommonResult
    {
        public bool IsOk { get; set; }

        /// <summary>
        /// 服务器的原始应答
        /// </summary>
        public string SourceContent { get; set; }
    }

    public class ApiCommonResult<T> : ApiCommonResult
    {
        public T Data { get; set; }
    }

    public class QueryOrderStateParams
    {
        public OrderDataSource DataSource { get; set; }
        public string OutTradeNo { get; set; }
    }

    public class QueryOrderStateResult : ApiCommonResult
    {
        public PayState PayState { get; set; }
    }

    public class LoginByIdParams
    {
        public string LoginPlatform { get; set; }
        public string OpenId { get; set; }
    }

    public class LenovoHistoryOrderQueryParams
    {
        public string AccessToken { get; set; }
    }

    public class LenovoHistoryOrderQueryResult : ApiCommonResult<QueryLenovoHistoryOrderData[]>
    {
    }

    public class QueryLenovoHistoryOrderData
    {
        public string OutTradeNo { get; set; }
        public decimal OrderAmount { get; set; }
    }
}
