/*
 * Creates QR-code payment orders through the app server for a signed-in user, and later asks the
 * server whether they were paid. CreateOrderAsync builds a local trade number, reads an account
 * token from the current user's Tag, uploads the order and returns the server's TradeUrl as the QR
 * content. QueryPayStateAsync looks the order up again by that same trade number.
 */
using Torlavex.AppBase.Pay;
using Torlavex.Models.App;
using Torlavex.Server;
using Torlavex.Server.Models;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Torlavex.AppBase
{
    internal class LenovoQrcodePay : PayBase, IQrcodePay
    {
        public override string GroupName => "L_Pay_Lenovo";

        public override string PayIcon => "";
        public override string PayName => "L_Pay_Lenovo";
        public override Color? BrandColor => null;


        /// <summary>
        /// The login and goods-type checks run before any network call, so a logged-out user or a
        /// Times good never creates a server order. A failed upload throws PaymentException
        /// carrying the raw response body.
        /// </summary>
        public async Task<QrcodeModel> CreateOrderAsync(OrderInfo orderInfo, GoodsInfo goods)
        {
            //微支付服务器订单
            if (AppManager.Current.Account.IsLogin == false)
            {
                throw new Common.PaymentException("not login");
            }

            if (goods.GoodsType == GoodsType.Times)
            {
                throw new Common.PaymentException("lenovo qrcode payment does not support times goods.");
            }

            #region 上传联想支付服务器订单

            // Local time to the millisecond (17 digits) plus a random suffix from 1000 to 9999
            // gives a 21-character trade number. The suffix only makes it less likely that two
            // orders in the same millisecond collide.
            var orderId = $"{DateTime.Now:yyyyMMddHHmmssfff}{_random.Next(1000, 10000)}";

            var loginInfo = GetLenovoLoginInfo();

            // FirstInstall and LastUpdate are read as Unix milliseconds and converted to local
            // time. InstallDate joins both as yyyy-MM-dd HH:mm:ss stamps separated by a hyphen.
            var firstInstallTime = DateTimeOffset.FromUnixTimeMilliseconds(AppManager.Current.AppInfo.FirstInstall).LocalDateTime;
            var lastUpdateTime = DateTimeOffset.FromUnixTimeMilliseconds(AppManager.Current.AppInfo.LastUpdate).LocalDateTime;

            var createOrderParams = new CreateOrderByLenovoQrcodeParams
            {
                UserId = AppManager.Current.Account.User.LoginId,//微支付所在平台账号
                Token = loginInfo?.Token ?? "AAA",                //联想账号Token

                GoodsId = goods.Id,
                OutTradeNo = orderId,
                GoodsName = goods.OrgName + "-" + AppManager.Current.AppInfo.Platform.GetPaymentSuffix(),
                GoodsDesc = goods.OrgName + "-" + AppManager.Current.AppInfo.Platform.GetPaymentSuffix(),
                VipType = goods.VipType,
                Price = goods.Price,
                Prices = goods.Price.ToString(),
                InstallDate = $"{firstInstallTime:yyyy-MM-dd HH:mm:ss}-{lastUpdateTime:yyyy-MM-dd HH:mm:ss}",
                Version = AppManager.Current.AppInfo.Version,

                PurchasingType = "subscrible"
            };

            PayAnalysisEx.InitPayAnalysisParams(AppManager.Current, createOrderParams);

            var uploadLenovoOrderResult = await ServerApiHelper.CreateOrderByLenovoQrcodeAsync(createOrderParams, AppManager.Current.ServerAppConfig);

            if (uploadLenovoOrderResult.IsOk == false)
            {
                throw new Common.PaymentException(uploadLenovoOrderResult.SourceContent);
            }
            #endregion

            // OutTradeNo is the locally built number, not one from the server, and
            // QueryPayStateAsync depends on it. Tag keeps the whole server response.
            var result = new QrcodeModel
            {
                OutTradeNo = orderId,
                Qrcode = uploadLenovoOrderResult.Data.TradeUrl,
                PayType = orderInfo.PayType,
                Tag = uploadLenovoOrderResult.Data,
            };
            return result;
        }

        public async Task<PayState> QueryPayStateAsync(QrcodeModel model)
        {
            var queryResult = await ServerApiHelper.QueryOrderStateAsync(new QueryOrderStateParams
            {
                DataSource = OrderDataSource.Lenovo,
                OutTradeNo = model.OutTradeNo,
            }, AppManager.Current.ServerAppConfig);

            return queryResult.PayState;
        }

        public override void Loaded()
        {
        }

        public override void Unloaded()
        {

        }

        /// <summary>
        /// Turns the untyped Tag into LenovoSdkLoginInfoData by serializing it to JSON and parsing
        /// that back, which works for any object whose fields match by name. A null Tag returns
        /// null, and so does any exception, such as a missing user or bad JSON.
        /// </summary>
        private LenovoSdk.Models.LenovoSdkLoginInfoData GetLenovoLoginInfo()
        {
            try
            {
                var tag = AppManager.Current.Account.User.Tag;
                if (tag == null)
                {
                    return null;
                }
                return Newtonsoft.Json.JsonConvert.DeserializeObject<LenovoSdk.Models.LenovoSdkLoginInfoData>(
                    Newtonsoft.Json.JsonConvert.SerializeObject(tag));
            }
            catch
            {
                return null;
            }
        }

        Random _random = new Random();
    }

    public static class LenovoQrcodePayEx
    {
        public static void RegisterLenovoQrcodePay(this IPaymentManager mgr)
        {
            var payMgr = new LenovoQrcodePay();
            mgr.RegisterQrcodePay(PayType.Lenovo, payMgr);
        }
    }
}
