/*
 * Issues QR-code payments through LenovoSdkHelper in three variants: token, not-logged-in and
 * device ID, chosen by the order's PayType. Each variant first uploads a matching order record to
 * the app server, as either a plain order or, when LenovoDeductionParams are attached, a
 * subscription/deduction order. It then asks the SDK for a QR code under the same trade number.
 * Init must supply a LenovoPayConfig before CreateOrderAsync is called. The variant writes its
 * trade number into orderInfo.RefOrderId, and CreateOrderAsync and QueryPayStateAsync later read
 * it back. The registration extensions build an instance, adjust callback settings in test
 * environments and bind it to one or more PayType values.
 */
using Torlavex.AppBase.Pay;
using Torlavex.LenovoSdk;
using Torlavex.LenovoSdk.Models;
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
    internal class LenovoQrcodePayV1 : PayBase, IQrcodePay
    {
        /// <summary>
        /// Set only by Init; CreateOrderAsync throws while it is null. With the full registration,
        /// one config is shared by all three pay types.
        /// </summary>
        Pay.LenovoPayConfig _config;
        public override string GroupName => "L_Pay_Lenovo";

        public override string PayIcon => "";
        public override string PayName => "L_Pay_Lenovo";
        public override Color? BrandColor => null;


        /// <summary>
        /// Stores the reference, not a copy, so later changes to the config object, such as the
        /// test-environment callback overrides, are seen here.
        /// </summary>
        public void Init(Pay.LenovoPayConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// The checks run in this order: login, config, then one-time SDK setup. The SDK is
        /// initialised from the config only when LenovoSdkHelper.IsInit is false, so the first
        /// call's AppId, MchId and Key stay in effect for later instances. A failed init throws
        /// LoginException with the SDK's last result code.
        /// </summary>
        public async Task<QrcodeModel> CreateOrderAsync(OrderInfo orderInfo, GoodsInfo goods)
        {
            if (AppManager.Current.Account.IsLogin == false)
            {
                throw new Common.PaymentException("not login");
            }

            if (_config == null)
            {
                throw new Common.PaymentException("not found lenovopay config");
            }

            if (LenovoSdkHelper.IsInit == false)
            {
                var sdkConfig = new LenovoSdkConfig
                {
                    AppId = _config.AppId,
                    MchId = _config.MchId,
                    Key = _config.Key,
                };
                var ret = LenovoSdkHelper.Init(sdkConfig);
                if (ret == false)
                {
                    throw new LoginException($"lenovo sdk init error {LenovoSdkHelper.LastResultCode}");
                }
            }

            LenovoSdkQrcodeOrderResult payResult = null;
            // Dispatch on PayType. Any type other than the three registered ones throws
            // NotSupportedException before any order is created.
            if (orderInfo.PayType == PayType.LenovoQrcode_Token)
            {
                payResult = await PayByTokenAsync(orderInfo, goods);
            }
            else if (orderInfo.PayType == PayType.LenovoQrcode_NotLogin)
            {
                payResult = await PayNotLoginAsync(orderInfo, goods);
            }
            else if (orderInfo.PayType == PayType.LenovoQrcode_DeviceId)
            {
                payResult = await PayByDeviceIdAsync(orderInfo, goods);
            }
            else
            {
                throw new NotSupportedException($"{orderInfo.PayType} payments are not supported");
            }

            // A missing or blank QR string is treated as failure, even though the server order has
            // already been uploaded by then.
            if (string.IsNullOrWhiteSpace(payResult.Qrcode))
            {
                throw new Common.PaymentException("qrcode pay error");
            }
            // RefOrderId was set by the chosen Pay method, so the QR model carries the same trade
            // number that was uploaded to the server and sent to the SDK.
            var qrcodeModel = new QrcodeModel
            {
                OutTradeNo = orderInfo.RefOrderId,
                Qrcode = payResult.Qrcode,
                PayType = orderInfo.PayType,
                Tag = payResult,
            };
            return qrcodeModel;
        }

        /// <summary>
        /// Token variant. It uses the token from LenovoSdkHelper.GetLoginInfo() and the account
        /// type from the config, and ends with QrcodePayByTokenAsync.
        /// </summary>
        async Task<LenovoSdkQrcodeOrderResult> PayByTokenAsync(OrderInfo orderInfo, GoodsInfo goods)
        {
            // The trade number is a 17-digit millisecond timestamp plus a 4-digit random suffix
            // (1000–9999), 21 characters in all.
            var orderId = $"{DateTime.Now:yyyyMMddHHmmssfff}{_random.Next(1000, 10000)}";

            var firstInstallTime = DateTimeOffset.FromUnixTimeMilliseconds(AppManager.Current.AppInfo.FirstInstall).LocalDateTime;
            var lastUpdateTime = DateTimeOffset.FromUnixTimeMilliseconds(AppManager.Current.AppInfo.LastUpdate).LocalDateTime;
            // This must be set before returning, because CreateOrderAsync reads RefOrderId to fill
            // QrcodeModel.OutTradeNo.
            orderInfo.RefOrderId = orderId;

            var qrcodeLoginInfo = LenovoSdkHelper.GetLoginInfo();

            // When no LenovoDeductionParams are attached, a one-off order is uploaded. Otherwise a
            // subscription order with deduction terms is uploaded instead.
            var ldParams = orderInfo.DeductionParams as Pay.LenovoDeductionParams;
            if (ldParams == null)
            {
                //上传服务器订单
                var lenovoOrderParams = new LenovoOrderParams
                {
                    InstallDate = $"{firstInstallTime:yyyy-MM-dd HH:mm:ss}-{lastUpdateTime:yyyy-MM-dd HH:mm:ss}",
                    OutTradeNo = orderId,
                    Price = goods.Price,
                    Prices = goods.Price.ToString(),
                    PurchasingType = goods.GoodsType.ToString().ToLower(),
                    ProductName = goods.OrgName + "-" + AppManager.Current.AppInfo.Platform.GetPaymentSuffix(),
                    ProductDesc = goods.OrgName + "-" + AppManager.Current.AppInfo.Platform.GetPaymentSuffix(),
                    Count = 1,
                    Ver = AppManager.Current.AppInfo.Version,
                    UserId = AppManager.Current.Account.User.LoginId,
                    LenovoAccountType = _config.LenovoAccountType,
                    GoodId = goods.Id,
                    Token = qrcodeLoginInfo.Token,
                };
                // Subscriptions send the VIP type. Any other goods type replaces GoodId with the
                // FunctionId and adds BuyCount, so the server gets a function ID rather than the
                // goods ID.
                if (goods.GoodsType == GoodsType.Subscription)
                {
                    lenovoOrderParams.VipType = goods.VipType;
                }
                else
                {
                    lenovoOrderParams.GoodId = goods.FunctionId;
                    lenovoOrderParams.BuyCount = goods.BuyCount;
                }

                // Lets PayAnalysisEx fill its fields into the params. It runs before the upload so
                // those fields are part of the request.
                PayAnalysisEx.InitPayAnalysisParams(AppManager.Current, lenovoOrderParams);

                var uploadLenovoOrderResult = await ServerApiHelper.UploadLenovoOrderAsync(lenovoOrderParams, AppManager.Current.ServerAppConfig);

                if (uploadLenovoOrderResult.IsOk == false)
                {
                    throw new Common.PaymentException(uploadLenovoOrderResult.SourceContent);
                }
            }
            else
            {                
                // Deduction mode rejects Times goods before anything is uploaded. TrialDays falls
                // back to the VIP type's GetDays() when the params leave it null.
                if (goods.GoodsType == GoodsType.Times)
                {
                    throw new Common.PaymentException("The deduction mode does not support the times purchase.");
                }

                //上传订阅服务器订单
                var lenovoSubscribeOrderParams = new LenovoSubscribeOrderParams
                {
                    InstallDate = $"{firstInstallTime:yyyy-MM-dd HH:mm:ss}-{lastUpdateTime:yyyy-MM-dd HH:mm:ss}",
                    OutTradeNo = orderId,
                    Price = goods.Price,
                    Prices = goods.Price.ToString(),
                    PurchasingType = goods.GoodsType.ToString().ToLower(),
                    ProductName = goods.OrgName + "-" + AppManager.Current.AppInfo.Platform.GetPaymentSuffix(),
                    ProductDesc = goods.OrgName + "-" + AppManager.Current.AppInfo.Platform.GetPaymentSuffix(),
                    Count = 1,
                    Ver = AppManager.Current.AppInfo.Version,
                    UserId = AppManager.Current.Account.User.LoginId,
                    LenovoAccountType = _config.LenovoAccountType,
                    GoodId = goods.Id,
                    Token = qrcodeLoginInfo.Token,                    

                    DeductionFee = ldParams.DeductionFee,
                    DeductionPeriod = ldParams.DeductionPeriod,
                    FirstDeductionDate = ldParams.FirstDeductionDate,
                    ProductId = ldParams.ProductId,
                    VipType = goods.VipType,
                    TrialDays = ldParams.TrialDays ?? goods.VipType.GetDays(),
                    UserAccount = AppManager.Current.Account.User.LoginId,
                };

                PayAnalysisEx.InitPayAnalysisParams(AppManager.Current, lenovoSubscribeOrderParams);

                var uploadLenovoSubsOrderResult = await ServerApiHelper.UploadLenovoSubscribeOrderAsync(lenovoSubscribeOrderParams, AppManager.Current.ServerAppConfig);

                if (uploadLenovoSubsOrderResult.IsOk == false)
                {
                    throw new Common.PaymentException(uploadLenovoSubsOrderResult.SourceContent);
                }
            }
            
            // PayAmount is the price times 100, rounded by Convert.ToInt64 to the nearest whole
            // number; for example, 19.9 becomes 1990. GoodsName is the bare OrgName, without the
            // platform suffix used in the server order.
            var lenovoPayParams = new LenovoSdkOrderParams_PayByToken
            {
                AppId = _config.AppId,
                MchId = _config.MchId,
                MchNo = orderId,
                GoodsName = goods.OrgName,
                GoodsCode = goods.Id,                
                PayAmount = Convert.ToInt64(goods.Price * 100),
                PayNotify = _config.PayNotify,
                ProductCode = "COLLECT_CODE",
            };

            // Deduction orders switch to a different product code and add the contract terms. The
            // fee is scaled by 100 like the price, and the first deduction date is sent as
            // yyyy-MM-dd.
            if (ldParams != null)
            {
                lenovoPayParams.ProductCode = "ALI_DK_SC";
                lenovoPayParams.DeductionPeriod = ldParams.DeductionPeriod;
                lenovoPayParams.DeductionFee = Convert.ToInt64(ldParams.DeductionFee * 100);
                lenovoPayParams.FirstDeductionDate = ldParams.FirstDeductionDate.ToString("yyyy-MM-dd");
                lenovoPayParams.ProductId = ldParams.ProductId;
                lenovoPayParams.ContractNotify = _config.ContractNotify;
            }
            return await LenovoSdkHelper.QrcodePayByTokenAsync(lenovoPayParams);
        }

        /// <summary>
        /// Not-logged-in variant. It builds the same two kinds of server orders as the token
        /// variant, but always uses LenovoAccountType.MyLenovoId and an empty token, and sends the
        /// app LoginId as DeviceId. It ends with QrcodePayAsync.
        /// </summary>
        async Task<LenovoSdkQrcodeOrderResult> PayNotLoginAsync(OrderInfo orderInfo, GoodsInfo goods)
        {
            var orderId = $"{DateTime.Now:yyyyMMddHHmmssfff}{_random.Next(1000, 10000)}";
            var firstInstallTime = DateTimeOffset.FromUnixTimeMilliseconds(AppManager.Current.AppInfo.FirstInstall).LocalDateTime;
            var lastUpdateTime = DateTimeOffset.FromUnixTimeMilliseconds(AppManager.Current.AppInfo.LastUpdate).LocalDateTime;
            orderInfo.RefOrderId = orderId;

            // The same split as the token variant: no deduction params means a one-off order, and
            // their presence means a subscription order.
            var ldParams = orderInfo.DeductionParams as Pay.LenovoDeductionParams;
            if (ldParams == null)
            {
                var lenovoOrderParams = new LenovoOrderParams
                {
                    InstallDate = $"{firstInstallTime:yyyy-MM-dd HH:mm:ss}-{lastUpdateTime:yyyy-MM-dd HH:mm:ss}",
                    OutTradeNo = orderId,
                    Price = goods.Price,
                    Prices = goods.Price.ToString(),
                    PurchasingType = goods.GoodsType.ToString().ToLower(),
                    ProductName = goods.OrgName + "-" + AppManager.Current.AppInfo.Platform.GetPaymentSuffix(),
                    ProductDesc = goods.OrgName + "-" + AppManager.Current.AppInfo.Platform.GetPaymentSuffix(),
                    Count = 1,
                    Ver = AppManager.Current.AppInfo.Version,
                    UserId = AppManager.Current.Account.User.LoginId,
                    LenovoAccountType = LenovoAccountType.MyLenovoId,
                    GoodId = goods.Id,
                    Token = "",
                    DeviceId = AppManager.Current.Account.User.LoginId,
                };
                // Non-subscription goods switch GoodId to FunctionId and add BuyCount, as in the
                // token variant.
                if (goods.GoodsType == GoodsType.Subscription)
                {
                    lenovoOrderParams.VipType = goods.VipType;
                }
                else
                {
                    lenovoOrderParams.GoodId = goods.FunctionId;
                    lenovoOrderParams.BuyCount = goods.BuyCount;
                }

                PayAnalysisEx.InitPayAnalysisParams(AppManager.Current, lenovoOrderParams);

                var uploadLenovoOrderResult = await ServerApiHelper.UploadLenovoOrderAsync(lenovoOrderParams, AppManager.Current.ServerAppConfig);

                if (uploadLenovoOrderResult.IsOk == false)
                {
                    throw new Common.PaymentException(uploadLenovoOrderResult.SourceContent);
                }
            }
            else
            {
                // Times goods are refused in deduction mode before the subscription order is
                // built.
                if (goods.GoodsType == GoodsType.Times)
                {
                    throw new Common.PaymentException("The deduction mode does not support the times purchase.");
                }

                //上传订阅服务器订单
                var lenovoSubscribeOrderParams = new LenovoSubscribeOrderParams
                {
                    InstallDate = $"{firstInstallTime:yyyy-MM-dd HH:mm:ss}-{lastUpdateTime:yyyy-MM-dd HH:mm:ss}",
                    OutTradeNo = orderId,
                    Price = goods.Price,
                    Prices = goods.Price.ToString(),
                    PurchasingType = goods.GoodsType.ToString().ToLower(),
                    ProductName = goods.OrgName + "-" + AppManager.Current.AppInfo.Platform.GetPaymentSuffix(),
                    ProductDesc = goods.OrgName + "-" + AppManager.Current.AppInfo.Platform.GetPaymentSuffix(),
                    Count = 1,
                    Ver = AppManager.Current.AppInfo.Version,
                    UserId = AppManager.Current.Account.User.LoginId,
                    LenovoAccountType = LenovoAccountType.MyLenovoId,
                    GoodId = goods.Id,
                    Token = "",
                    DeviceId = AppManager.Current.Account.User.LoginId,

                    DeductionFee = ldParams.DeductionFee,
                    DeductionPeriod = ldParams.DeductionPeriod,
                    FirstDeductionDate = ldParams.FirstDeductionDate,
                    ProductId = ldParams.ProductId,
                    VipType = goods.VipType,
                    TrialDays = ldParams.TrialDays ?? goods.VipType.GetDays(),
                    UserAccount = AppManager.Current.Account.User.LoginId,
                };

                PayAnalysisEx.InitPayAnalysisParams(AppManager.Current, lenovoSubscribeOrderParams);

                var uploadLenovoSubsOrderResult = await ServerApiHelper.UploadLenovoSubscribeOrderAsync(lenovoSubscribeOrderParams, AppManager.Current.ServerAppConfig);

                if (uploadLenovoSubsOrderResult.IsOk == false)
                {
                    throw new Common.PaymentException(uploadLenovoSubsOrderResult.SourceContent);
                }
            }

            // The amount conversion is the same as above: price × 100, rounded to a whole number.
            var lenovoPayParams = new LenovoSdkOrderParams_Pay
            {
                AppId = _config.AppId,
                MchId = _config.MchId,
                MchNo = orderId,
                GoodsName = goods.OrgName,
                GoodsCode = goods.Id,
                PayAmount = Convert.ToInt64(goods.Price * 100),
                PayNotify = _config.PayNotify,
                ProductCode = "COLLECT_CODE",
            };

            // Unlike the token variant, the deduction request here also carries the app LoginId as
            // both UserId and UserAccount.
            if (ldParams != null)
            {
                lenovoPayParams.ProductCode = "ALI_DK_SC";
                lenovoPayParams.DeductionPeriod = ldParams.DeductionPeriod;
                lenovoPayParams.DeductionFee = Convert.ToInt64(ldParams.DeductionFee * 100);
                lenovoPayParams.FirstDeductionDate = ldParams.FirstDeductionDate.ToString("yyyy-MM-dd");
                lenovoPayParams.ProductId = ldParams.ProductId;
                lenovoPayParams.UserId = AppManager.Current.Account.User.LoginId;
                lenovoPayParams.UserAccount = AppManager.Current.Account.User.LoginId;
                lenovoPayParams.ContractNotify = _config.ContractNotify;
            }

            return await LenovoSdkHelper.QrcodePayAsync(lenovoPayParams);
        }

        /// <summary>
        /// Device-ID variant. It supports only one-off orders and ends with
        /// QrcodePayByDeviceIDAsync, using the device ID that the SDK reports.
        /// </summary>
        async Task<LenovoSdkQrcodeOrderResult> PayByDeviceIdAsync(OrderInfo orderInfo, GoodsInfo goods)
        {
            var orderId = $"{DateTime.Now:yyyyMMddHHmmssfff}{_random.Next(1000, 10000)}";
            var firstInstallTime = DateTimeOffset.FromUnixTimeMilliseconds(AppManager.Current.AppInfo.FirstInstall).LocalDateTime;
            var lastUpdateTime = DateTimeOffset.FromUnixTimeMilliseconds(AppManager.Current.AppInfo.LastUpdate).LocalDateTime;
            orderInfo.RefOrderId = orderId;

            // When the app LoginId differs from the SDK's device ID, the SDK's ID is used and the
            // server is asked to log in with it first. A failed login throws PaymentException
            // before any order is uploaded. The server order's UserId still holds the original
            // LoginId.
            var deviceId = AppManager.Current.Account.User.LoginId;
            if (deviceId != LenovoSdkHelper.GetDeviceID())
            {
                deviceId = LenovoSdkHelper.GetDeviceID();
                var loginByIdResult = await ServerApiHelper.LoginByIdAsync(new LoginByIdParams
                {
                    LoginPlatform = AccountType.Product.GetLoginPlatformString(),
                    OpenId = deviceId,
                }, AppManager.Current.ServerAppConfig);
                if (loginByIdResult.IsOk == false)
                {
                    throw new Common.PaymentException(loginByIdResult.SourceContent);
                }
            }

            // Deduction params are rejected only after the login step above has run.
            if (orderInfo.DeductionParams is Pay.LenovoDeductionParams)
            {
                throw new Common.PaymentException("Payment DeductionParams is not supported.");
            }

            // Account type comes from the config, the token is empty, and DeviceId is the possibly
            // replaced ID from the SDK.
            var lenovoOrderParams = new LenovoOrderParams
            {
                InstallDate = $"{firstInstallTime:yyyy-MM-dd HH:mm:ss}-{lastUpdateTime:yyyy-MM-dd HH:mm:ss}",
                OutTradeNo = orderId,
                Price = goods.Price,
                Prices = goods.Price.ToString(),
                PurchasingType = goods.GoodsType.ToString().ToLower(),
                ProductName = goods.OrgName + "-" + AppManager.Current.AppInfo.Platform.GetPaymentSuffix(),
                ProductDesc = goods.OrgName + "-" + AppManager.Current.AppInfo.Platform.GetPaymentSuffix(),
                Count = 1,
                Ver = AppManager.Current.AppInfo.Version,
                UserId = AppManager.Current.Account.User.LoginId,
                LenovoAccountType = _config.LenovoAccountType,
                GoodId = goods.Id,
                Token = "",
                DeviceId = deviceId,
            };
            // Subscriptions send the VIP type. Other goods send the FunctionId as GoodId, plus
            // BuyCount.
            if (goods.GoodsType == GoodsType.Subscription)
            {
                lenovoOrderParams.VipType = goods.VipType;
            }
            else
            {
                lenovoOrderParams.GoodId = goods.FunctionId;
                lenovoOrderParams.BuyCount = goods.BuyCount;
            }

            PayAnalysisEx.InitPayAnalysisParams(AppManager.Current, lenovoOrderParams);

            var uploadLenovoOrderResult = await ServerApiHelper.UploadLenovoOrderAsync(lenovoOrderParams, AppManager.Current.ServerAppConfig);

            if (uploadLenovoOrderResult.IsOk == false)
            {
                throw new Common.PaymentException(uploadLenovoOrderResult.SourceContent);
            }

            // The same ID is passed to the SDK, so the SDK request and the server order name the
            // same device.
            var lenovoPayParams = new LenovoSdkOrderParams_PayByDeviceID
            {
                AppId = _config.AppId,
                MchId = _config.MchId,
                MchNo = orderId,
                GoodsName = goods.OrgName,
                GoodsCode = goods.Id,
                PayAmount = Convert.ToInt64(goods.Price * 100),
                PayNotify = _config.PayNotify,
                ProductCode = "COLLECT_CODE",

                DeviceId = deviceId,
            };

            return await LenovoSdkHelper.QrcodePayByDeviceIDAsync(lenovoPayParams);
        }

        /// <summary>
        /// Looks the order up on the server by the trade number stored in the model, with
        /// OrderDataSource.Lenovo, and returns the PayState from the response without checking
        /// IsOk.
        /// </summary>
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

        Random _random = new Random();
    }

    public static class LenovoQrcodePayV1Ex
    {
        /// <summary>
        /// Registers one shared instance for all three QR variants, so they share the config and
        /// the Random.
        /// </summary>
        public static void RegisterLenovoQrcodePayV1(this IPaymentManager mgr, Pay.LenovoPayConfig config)
        {
            // In test environments this overwrites the pay and contract callback addresses on the
            // caller's own config object. The change therefore stays visible to the caller and to
            // every later registration that uses it.
            if (AppManager.Current.IsTestEnvironment)
            {
                config.PayNotify = "https://testpay.payserver.example/appPay/api/lenovo/order/payCallback";
                config.ContractNotify = "https://testpay.payserver.example/appPay/api/lenovo/order/contractCallback";
            }

            var payMgr = new LenovoQrcodePayV1();
            payMgr.Init(config);
            // Stores the config on the manager under the key "LenovoPayConfig". Each registration
            // method does this, so the last call's config is the one kept.
            mgr.SetAttachedPropertyValue("LenovoPayConfig", config);

            mgr.RegisterQrcodePay(PayType.LenovoQrcode_Token, payMgr);
            mgr.RegisterQrcodePay(PayType.LenovoQrcode_NotLogin, payMgr);
            mgr.RegisterQrcodePay(PayType.LenovoQrcode_DeviceId, payMgr);
        }

        /// <summary>
        /// 此扩展只注册联想授权
        /// </summary>
        /// <param name="mgr"></param>
        /// <param name="config"></param>
        public static void RegisterLenovoQrcodePayV1_LenovoAccount(this IPaymentManager mgr, Pay.LenovoPayConfig config)
        {
            // The test-environment callback overrides work the same way as in
            // RegisterLenovoQrcodePayV1.
            if (AppManager.Current.IsTestEnvironment)
            {
                config.PayNotify = "https://testpay.payserver.example/appPay/api/lenovo/order/payCallback";
                config.ContractNotify = "https://testpay.payserver.example/appPay/api/lenovo/order/contractCallback";
            }

            var payMgr = new LenovoQrcodePayV1();
            payMgr.Init(config);
            mgr.SetAttachedPropertyValue("LenovoPayConfig", config);

            // Only the token variant is reachable through this instance.
            mgr.RegisterQrcodePay(PayType.LenovoQrcode_Token, payMgr);
        }

        /// <summary>
        /// 此扩展只注册非联想授权
        /// </summary>
        /// <param name="mgr"></param>
        /// <param name="config"></param>
        public static void RegisterLenovoQrcodePayV1_NoLenovoAccount(this IPaymentManager mgr, Pay.LenovoPayConfig config)
        {
            // The callbacks on the passed config are replaced in test environments, as in the
            // other registration methods.
            if (AppManager.Current.IsTestEnvironment)
            {
                config.PayNotify = "https://testpay.payserver.example/appPay/api/lenovo/order/payCallback";
                config.ContractNotify = "https://testpay.payserver.example/appPay/api/lenovo/order/contractCallback";
            }

            var payMgr = new LenovoQrcodePayV1();
            payMgr.Init(config);
            mgr.SetAttachedPropertyValue("LenovoPayConfig", config);

            // Only the not-logged-in variant is bound. Calling several of these single-type
            // methods creates separate instances, which share only the static SDK state.
            mgr.RegisterQrcodePay(PayType.LenovoQrcode_NotLogin, payMgr);
        }

        /// <summary>
        /// Registers only the device-ID variant, after the same test-environment callback overrides
        /// and config attachment as the other methods.
        /// </summary>
        public static void RegisterLenovoQrcodePayV1_Device(this IPaymentManager mgr, Pay.LenovoPayConfig config)
        {
            if (AppManager.Current.IsTestEnvironment)
            {
                config.PayNotify = "https://testpay.payserver.example/appPay/api/lenovo/order/payCallback";
                config.ContractNotify = "https://testpay.payserver.example/appPay/api/lenovo/order/contractCallback";
            }

            var payMgr = new LenovoQrcodePayV1();
            payMgr.Init(config);
            mgr.SetAttachedPropertyValue("LenovoPayConfig", config);

            mgr.RegisterQrcodePay(PayType.LenovoQrcode_DeviceId, payMgr);
        }
    }
}
