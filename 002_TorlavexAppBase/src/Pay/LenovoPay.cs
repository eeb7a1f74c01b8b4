/*
 * Implements the vendor checkout as a window payment. OpenAsync initializes the vendor SDK once,
 * checks login and configuration, then routes by PayType to a token-based flow or a device-based
 * flow. Both flows build a unique order number and store it in OrderInfo.RefOrderId. They first
 * upload the order to the app's server: as a plain order, or as a recurring-deduction subscription
 * when OrderInfo.DeductionParams holds LenovoDeductionParams. Only after that upload succeeds do
 * they open the SDK checkout with the same order number. Init must run before OpenAsync, since
 * every step reads the stored LenovoPayConfig.
 */
using Newtonsoft.Json;
using Torlavex.AppBase.Common;
using Torlavex.AppBase.Pay;
using Torlavex.LenovoSdk;
using Torlavex.LenovoSdk.Models;
using Torlavex.Models.App;
using Torlavex.Server;
using Torlavex.Server.Models;
using Torlavex.UI;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Torlavex.AppBase.Pay
{
    /// <summary>
    /// One instance serves both PayType.Lenovo_Token and PayType.Lenovo_NotLogin; the two flows
    /// differ in how the buyer is identified and in which SDK call opens the checkout.
    /// </summary>
    class LenovoPay : PayBase, IWindowPay
    {
        /// <summary>
        /// Set by Init and read on every payment for the SDK credentials, the account type and the
        /// callback addresses.
        /// </summary>
        LenovoPayConfig _config;

        public override string GroupName
        {
            get { return "L_Pay_Lenovo"; }
        }

        public override string PayIcon
        {
            get { return ""; }
        }
        public override string PayName
        {
            get { return "L_Pay_Lenovo"; }
        }

        public override Color? BrandColor { get => null; }

        public override void Loaded()
        {

        }
        public override void Unloaded()
        {

        }
        /// <summary>
        /// Only stores the configuration; the SDK itself is initialized on the first OpenAsync from
        /// the AppId, MchId and Key held here.
        /// </summary>
        public void Init(LenovoPayConfig config)
        {
            this._config = config;
        }

        public async Task<bool> OpenAsync(OrderInfo orderInfo, GoodsInfo goods, Window parentWindow = null)
        {
            // LenovoSdkHelper.IsInit is process-wide, so the SDK is initialized on the first
            // payment only and later payments reuse it; a failed init throws with the SDK's last
            // result code before any order is created.
            if (!LenovoSdkHelper.IsInit)
            {
                if (!LenovoSdkHelper.Init(new LenovoSdkConfig
                {
                    AppId = this._config.AppId,
                    MchId = this._config.MchId,
                    Key = this._config.Key
                }))
                {
                    throw new LoginException(string.Format("lenovo sdk init error {0}", LenovoSdkHelper.LastResultCode));
                }
            }
            // Both modes require an app login, because the server order records the account's
            // LoginId as the user.
            if (!AppManager.Current.Account.IsLogin)
            {
                throw new PaymentException("not login");
            }
            if (this._config == null)
            {
                throw new PaymentException("not found lenovopay config");
            }
            // Only the two vendor pay types are handled; any other type reaching this instance
            // raises NotSupportedException.
            if (orderInfo.PayType == PayType.Lenovo_Token)
            {
                return await this.PayByTokenAsync(orderInfo, goods, parentWindow);
            }
            if (orderInfo.PayType == PayType.Lenovo_NotLogin)
            {
                return await this.PayNotLoginAsync(orderInfo, goods, parentWindow);
            }
            throw new NotSupportedException(string.Format("{0} payments are not supported", orderInfo.PayType));
        }

        /// <summary>
        /// Pays with the vendor account token, which is taken from the SDK's current login info;
        /// the account type comes from the configuration.
        /// </summary>
        async Task<bool> PayByTokenAsync(OrderInfo orderInfo, GoodsInfo goods, Window parentWindow = null)
        {
            // The order number is the local time to the millisecond (17 digits) followed by a
            // random value from 1000 to 9999 (4 digits), 21 digits in all. The same value goes to
            // the server as OutTradeNo and to the SDK as MchNo, so the two records match.
            string orderId = string.Format("{0:yyyyMMddHHmmssfff}{1}", DateTime.Now, this._random.Next(1000, 10000));
            // FirstInstall and LastUpdate are Unix milliseconds; converted to local time they form
            // InstallDate as two yyyy-MM-dd HH:mm:ss stamps joined by a hyphen.
            DateTime installTime = DateTimeOffset.FromUnixTimeMilliseconds(AppManager.Current.AppInfo.FirstInstall).LocalDateTime;
            DateTime updateTime = DateTimeOffset.FromUnixTimeMilliseconds(AppManager.Current.AppInfo.LastUpdate).LocalDateTime;
            // Set before any upload, so the caller holds the order number even if a later step
            // throws.
            orderInfo.RefOrderId = orderId;
            LenovoSdkLoginInfoData loginInfo = LenovoSdkHelper.GetLoginInfo();
            LenovoDeductionParams lenovoDeductionParams = orderInfo.DeductionParams as LenovoDeductionParams;
            // With no deduction terms the order is uploaded as a plain order; with terms it is
            // uploaded as a recurring-deduction subscription.
            if (lenovoDeductionParams == null)
            {
                var orderParams = new LenovoOrderParams
                {
                    InstallDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}-{1:yyyy-MM-dd HH:mm:ss}", installTime, updateTime),
                    OutTradeNo = orderId,
                    Price = goods.Price,
                    Prices = goods.Price.ToString(),
                    PurchasingType = goods.GoodsType.ToString().ToLower(),
                    ProductName = goods.OrgName + "-" + PublishPlatformEx.GetPaymentSuffix(AppManager.Current.AppInfo.Platform),
                    ProductDesc = goods.OrgName + "-" + PublishPlatformEx.GetPaymentSuffix(AppManager.Current.AppInfo.Platform),
                    Count = 1,
                    Ver = AppManager.Current.AppInfo.Version,
                    UserId = AppManager.Current.Account.User.LoginId,
                    LenovoAccountType = this._config.LenovoAccountType,
                    GoodId = goods.Id,
                    Token = loginInfo.Token
                };
                // Subscriptions carry the VIP type, while other goods replace GoodId with
                // FunctionId and add BuyCount, so GoodId holds a different id per goods type.
                if (goods.GoodsType == GoodsType.Subscription)
                {
                    orderParams.VipType = goods.VipType;
                }
                else
                {
                    orderParams.GoodId = goods.FunctionId;
                    orderParams.BuyCount = goods.BuyCount;
                }
                PayAnalysisEx.InitPayAnalysisParams(AppManager.Current, orderParams);
                // The server upload must succeed before the checkout opens; a failed result throws
                // with the raw response and the SDK is never called.
                ApiCommonResult commonResult = await ServerApiHelper.UploadLenovoOrderAsync(orderParams, AppManager.Current.ServerAppConfig);
                if (!commonResult.IsOk)
                {
                    throw new PaymentException(commonResult.SourceContent);
                }
            }
            else
            {
                // Goods of type Times are rejected in deduction mode before anything is uploaded.
                if (goods.GoodsType == GoodsType.Times)
                {
                    throw new PaymentException("The deduction mode does not support the times purchase.");
                }
                // Repeats the plain order fields and adds the deduction terms; TrialDays falls
                // back to the days of the goods' VipType when the caller left it null.
                var subscriptionParams = new LenovoSubscribeOrderParams
                {
                    InstallDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}-{1:yyyy-MM-dd HH:mm:ss}", installTime, updateTime),
                    OutTradeNo = orderId,
                    Price = goods.Price,
                    Prices = goods.Price.ToString(),
                    PurchasingType = goods.GoodsType.ToString().ToLower(),
                    ProductName = goods.OrgName + "-" + PublishPlatformEx.GetPaymentSuffix(AppManager.Current.AppInfo.Platform),
                    ProductDesc = goods.OrgName + "-" + PublishPlatformEx.GetPaymentSuffix(AppManager.Current.AppInfo.Platform),
                    Count = 1,
                    Ver = AppManager.Current.AppInfo.Version,
                    UserId = AppManager.Current.Account.User.LoginId,
                    LenovoAccountType = this._config.LenovoAccountType,
                    GoodId = goods.Id,
                    Token = loginInfo.Token,
                    DeductionFee = lenovoDeductionParams.DeductionFee,
                    DeductionPeriod = lenovoDeductionParams.DeductionPeriod,
                    FirstDeductionDate = lenovoDeductionParams.FirstDeductionDate,
                    ProductId = lenovoDeductionParams.ProductId,
                    TrialDays = lenovoDeductionParams.TrialDays ?? goods.VipType.GetDays(),
                    UserAccount = AppManager.Current.Account.User.LoginId,
                    VipType = goods.VipType
                };
                PayAnalysisEx.InitPayAnalysisParams(AppManager.Current, subscriptionParams);
                ApiCommonResult commonResult = await ServerApiHelper.UploadLenovoSubscribeOrderAsync(subscriptionParams, AppManager.Current.ServerAppConfig);
                if (!commonResult.IsOk)
                {
                    throw new PaymentException(commonResult.SourceContent);
                }
            }

            //发起联想支付
            var paramsData = new LenovoSdkOrderParams_PayByToken
            {
                AppId = this._config.AppId,
                MchId = this._config.MchId,
                MchNo = orderId,
                GoodsName = goods.OrgName,
                GoodsCode = goods.Id,
                PayAmount = Convert.ToInt64(goods.Price * 100),
                PayNotify = this._config.PayNotify
            };
            // The SDK takes amounts as the price times 100, so a price of 19.9 becomes 1990 and a
            // deduction fee of 9.9 becomes 990, with Convert.ToInt64 rounding any further
            // fraction. Only in deduction mode are the fixed product code, the period, the first
            // deduction date (as yyyy-MM-dd) and the contract callback added.
            if (lenovoDeductionParams != null)
            {
                paramsData.ProductCode = "COMMON_DK_CASHIER";
                paramsData.DeductionPeriod = lenovoDeductionParams.DeductionPeriod;
                paramsData.DeductionFee = Convert.ToInt64(lenovoDeductionParams.DeductionFee * 100);
                paramsData.FirstDeductionDate = lenovoDeductionParams.FirstDeductionDate.ToString("yyyy-MM-dd");
                paramsData.ProductId = lenovoDeductionParams.ProductId;
                paramsData.ContractNotify = this._config.ContractNotify;
            }
            // The owner handle stays IntPtr.Zero when no parent window is given, or when that
            // window has no native handle yet.
            var ownerHandle = IntPtr.Zero;
            if (parentWindow != null)
            {
                ownerHandle = new WindowInteropHelper(parentWindow).Handle;
            }
            // The SDK checkout is started through UIEx.RunOnUI and awaited until it yields a
            // result.
            LenovoSdkOrderResult result = await UIEx.RunOnUI(async () =>
            {
                return await LenovoSdkHelper.PayByTokenAsync(paramsData, ownerHandle);
            });
            // Only the status value 0x1B86 counts as paid. Every other PayStatus returns false
            // rather than throwing, even though the server order was already recorded.
            return result.PayStatus == 0x1B86;
        }

        /// <summary>
        /// Pays without a vendor account: the device account type is forced, the token is empty and
        /// the app LoginId is sent as DeviceId. The checkout opens through PayAsync instead of
        /// PayByTokenAsync.
        /// </summary>
        async Task<bool> PayNotLoginAsync(OrderInfo orderInfo, GoodsInfo goods, Window parentWindow = null)
        {
            string orderId = string.Format("{0:yyyyMMddHHmmssfff}{1}", DateTime.Now, this._random.Next(1000, 10000));
            DateTime installTime = DateTimeOffset.FromUnixTimeMilliseconds(AppManager.Current.AppInfo.FirstInstall).LocalDateTime;
            DateTime updateTime = DateTimeOffset.FromUnixTimeMilliseconds(AppManager.Current.AppInfo.LastUpdate).LocalDateTime;
            orderInfo.RefOrderId = orderId;
            LenovoDeductionParams lenovoDeductionParams = orderInfo.DeductionParams as LenovoDeductionParams;
            if (lenovoDeductionParams == null)
            {
                var orderParams = new LenovoOrderParams
                {
                    InstallDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}-{1:yyyy-MM-dd HH:mm:ss}", installTime, updateTime),
                    OutTradeNo = orderId,
                    Price = goods.Price,
                    Prices = goods.Price.ToString(),
                    PurchasingType = goods.GoodsType.ToString().ToLower(),
                    ProductName = goods.OrgName + "-" + PublishPlatformEx.GetPaymentSuffix(AppManager.Current.AppInfo.Platform),
                    ProductDesc = goods.OrgName + "-" + PublishPlatformEx.GetPaymentSuffix(AppManager.Current.AppInfo.Platform),
                    Count = 1,
                    Ver = AppManager.Current.AppInfo.Version,
                    UserId = AppManager.Current.Account.User.LoginId,
                    LenovoAccountType = LenovoAccountType.Device,
                    GoodId = goods.Id,
                    Token = "",
                    DeviceId = AppManager.Current.Account.User.LoginId
                };
                if (goods.GoodsType == GoodsType.Subscription)
                {
                    orderParams.VipType = goods.VipType;
                }
                else
                {
                    orderParams.GoodId = goods.FunctionId;
                    orderParams.BuyCount = goods.BuyCount;
                }
                PayAnalysisEx.InitPayAnalysisParams(AppManager.Current, orderParams);
                ApiCommonResult commonResult = await ServerApiHelper.UploadLenovoOrderAsync(orderParams, AppManager.Current.ServerAppConfig);
                if (!commonResult.IsOk)
                {
                    throw new PaymentException(commonResult.SourceContent);
                }
            }
            else
            {
                if (goods.GoodsType == GoodsType.Times)
                {
                    throw new PaymentException("The deduction mode does not support the times purchase.");
                }
                // Carries DeviceId as well, since there is no token to identify the buyer.
                var subscriptionParams = new LenovoSubscribeOrderParams
                {
                    InstallDate = string.Format("{0:yyyy-MM-dd HH:mm:ss}-{1:yyyy-MM-dd HH:mm:ss}", installTime, updateTime),
                    OutTradeNo = orderId,
                    Price = goods.Price,
                    Prices = goods.Price.ToString(),
                    PurchasingType = goods.GoodsType.ToString().ToLower(),
                    ProductName = goods.OrgName + "-" + PublishPlatformEx.GetPaymentSuffix(AppManager.Current.AppInfo.Platform),
                    ProductDesc = goods.OrgName + "-" + PublishPlatformEx.GetPaymentSuffix(AppManager.Current.AppInfo.Platform),
                    Count = 1,
                    Ver = AppManager.Current.AppInfo.Version,
                    UserId = AppManager.Current.Account.User.LoginId,
                    LenovoAccountType = LenovoAccountType.Device,
                    GoodId = goods.Id,
                    Token = "",
                    DeviceId = AppManager.Current.Account.User.LoginId,
                    DeductionFee = lenovoDeductionParams.DeductionFee,
                    DeductionPeriod = lenovoDeductionParams.DeductionPeriod,
                    FirstDeductionDate = lenovoDeductionParams.FirstDeductionDate,
                    ProductId = lenovoDeductionParams.ProductId,
                    TrialDays = lenovoDeductionParams.TrialDays ?? goods.VipType.GetDays(),
                    UserAccount = AppManager.Current.Account.User.LoginId,
                    VipType = goods.VipType
                };
                PayAnalysisEx.InitPayAnalysisParams(AppManager.Current, subscriptionParams);
                ApiCommonResult commonResult = await ServerApiHelper.UploadLenovoSubscribeOrderAsync(subscriptionParams, AppManager.Current.ServerAppConfig);
                if (!commonResult.IsOk)
                {
                    throw new PaymentException(commonResult.SourceContent);
                }
            }

            //发起联想支付
            var paramsData = new LenovoSdkOrderParams_Pay
            {
                AppId = this._config.AppId,
                MchId = this._config.MchId,
                MchNo = orderId,
                GoodsName = goods.OrgName,
                GoodsCode = goods.Id,
                PayAmount = Convert.ToInt64(goods.Price * 100),
                PayNotify = this._config.PayNotify
            };
            if (lenovoDeductionParams != null)
            {
                paramsData.ProductCode = "COMMON_DK_CASHIER";
                paramsData.DeductionPeriod = lenovoDeductionParams.DeductionPeriod;
                paramsData.DeductionFee = Convert.ToInt64(lenovoDeductionParams.DeductionFee * 100);
                paramsData.FirstDeductionDate = lenovoDeductionParams.FirstDeductionDate.ToString("yyyy-MM-dd");
                paramsData.ProductId = lenovoDeductionParams.ProductId;
                // Unlike the token flow, the device flow also sends the LoginId as UserId and
                // UserAccount along with the deduction terms.
                paramsData.UserId = AppManager.Current.Account.User.LoginId;
                paramsData.UserAccount = AppManager.Current.Account.User.LoginId;
                paramsData.ContractNotify = this._config.ContractNotify;
            }
            var ownerHandle = IntPtr.Zero;
            if (parentWindow != null)
            {
                ownerHandle = new WindowInteropHelper(parentWindow).Handle;
            }
            LenovoSdkOrderResult result = await UIEx.RunOnUI(async () =>
            {
                return await LenovoSdkHelper.PayAsync(paramsData, ownerHandle);
            });
            // Same paid test as the token flow.
            return result.PayStatus == 0x1B86;
        }
        /// <summary>
        /// Shared by both flows for the random suffix of the order number.
        /// </summary>
        Random _random = new Random();
    }
}
