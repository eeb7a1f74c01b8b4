/*
 * Tests the Lenovo payment flows that PaymentManager registers, run against the in-memory
 * ServerApiHelper. The flows covered are the three V1 QR-code flows (token, not logged in,
 * device), the server QR-code flow, order history, refunds, and the distribution reward task.
 * SignedIn writes the account into the shared AppManager.Current, and ServerApiHelper keeps its
 * orders in a static dictionary, so tests share state. The assembly attribute turns off parallel
 * runs so one test's login or logout cannot change another test's result. Most tests check either
 * the parameters carried in the QR code or the exact refusal message and exception type for a bad
 * request.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Torlavex.AppBase;
using Torlavex.AppBase.Common;
using Torlavex.AppBase.LenovoPay;
using Torlavex.AppBase.Pay;
using Torlavex.LenovoSdk;
using Torlavex.Models.App;
using Torlavex.Server.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorlavexAppBase.Tests
{
    public class LenovoPayTests
    {
        /// <summary>
        /// One merchant config is used by every registration in these tests.
        /// </summary>
        private static LenovoPayConfig Config() => new LenovoPayConfig
        {
            AppId = 2002,
            MchId = 1001,
            Key = "merchant-key",
            LenovoAccountType = LenovoAccountType.MyLenovoId
        };

        /// <summary>
        /// The defaults give a subscription priced 19.9. Name and price can be overridden so the
        /// empty-name and zero-price refusals can be triggered.
        /// </summary>
        private static GoodsInfo Vip(string name = "VIP Month", decimal price = 19.9m) => new GoodsInfo
        {
            Id = "goods-1",
            OrgName = name,
            Price = price,
            GoodsType = GoodsType.Subscription,
            VipType = VipType.Month
        };

        /// <summary>
        /// A times (per-use) purchase. It is used only to trigger the refusals for times goods.
        /// </summary>
        private static GoodsInfo Times() => new GoodsInfo
        {
            Id = "goods-2",
            OrgName = "Export",
            Price = 2m,
            GoodsType = GoodsType.Times,
            FunctionId = "export",
            BuyCount = 1
        };

        /// <summary>
        /// Overwrites the global current account each time it is called. Tests that log out later
        /// must do so after calling this.
        /// </summary>
        private static PaymentManager SignedIn(string loginId = "user-1")
        {
            AppManager.Current.Account = new Account
            {
                User = new User { LoginId = loginId, Token = LenovoSdkHelper.GetLoginInfo().Token }
            };
            var mgr = new PaymentManager();
            // This one call registers all three V1 flows: the theory below resolves each of their
            // pay types from the same manager.
            mgr.RegisterLenovoQrcodePayV1(Config());
            return mgr;
        }

        [Theory]
        [InlineData(PayType.LenovoQrcode_Token, "&token=")]
        [InlineData(PayType.LenovoQrcode_NotLogin, "&userId=")]
        [InlineData(PayType.LenovoQrcode_DeviceId, "&deviceId=")]
        public async Task QrcodePayV1_CreatesOrderAndReportsItUnpaid(PayType payType, string buyer)
        {
            var pay = SignedIn().GetQrcodePay(payType);
            var order = new OrderInfo { PayType = payType };

            var qrcode = await pay.CreateOrderAsync(order, Vip());

            // CreateOrderAsync is expected to write the trade number back into the order's
            // RefOrderId.
            Assert.Equal(order.RefOrderId, qrcode.OutTradeNo);
            Assert.Matches(@"^\d{21}$", qrcode.OutTradeNo);
            // The amount is sent in cents, so 19.9 becomes 1990. A plain purchase uses
            // COLLECT_CODE, and each buyer kind appends its own parameter: token, userId or
            // deviceId.
            Assert.Contains($"mchNo={qrcode.OutTradeNo}&amount=1990&productCode=COLLECT_CODE{buyer}", qrcode.Qrcode);
            // ServerApiHelper always answers Unpaid, because nothing in it ever records a payment.
            Assert.Equal(PayState.Unpaid, await pay.QueryPayStateAsync(qrcode));
        }

        [Fact]
        public void SingleFlowRegistrations_RegisterOnlyTheirOwnFlow()
        {
            var flows = new (Action<PaymentManager> Register, PayType PayType)[]
            {
                (mgr => mgr.RegisterLenovoQrcodePayV1_LenovoAccount(Config()), PayType.LenovoQrcode_Token),
                (mgr => mgr.RegisterLenovoQrcodePayV1_NoLenovoAccount(Config()), PayType.LenovoQrcode_NotLogin),
                (mgr => mgr.RegisterLenovoQrcodePayV1_Device(Config()), PayType.LenovoQrcode_DeviceId)
            };

            foreach (var flow in flows)
            {
                var mgr = new PaymentManager();
                flow.Register(mgr);
                // Of the three pay types, only the one this registration covers should resolve to
                // a pay, so the expected list has exactly one entry.
                Assert.Equal([flow.PayType], flows.Select(f => f.PayType).Where(payType => mgr.GetQrcodePay(payType) != null));
                // Every single-flow registration must also attach the config under the
                // "LenovoPayConfig" key.
                Assert.IsType<LenovoPayConfig>(mgr.GetAttachedPropertyValue("LenovoPayConfig"));
            }
        }

        [Fact]
        public async Task ServerQrcodePay_CreatesOrderWithTheServersTradeUrl()
        {
            var mgr = SignedIn();
            // Adds the server-backed QR-code flow under PayType.Lenovo, alongside the V1 flows
            // that SignedIn already registered.
            mgr.RegisterLenovoQrcodePay();
            var pay = mgr.GetQrcodePay(PayType.Lenovo);

            var qrcode = await pay.CreateOrderAsync(new OrderInfo { PayType = PayType.Lenovo }, Vip());

            // The QR code is the TradeUrl that ServerApiHelper builds. Here the amount is in yuan
            // ("19.9"), not cents, and the goods name carries a "-Lenovo" suffix, escaped so that
            // the space becomes %20.
            Assert.StartsWith($"lenovopay:qrcode?outTradeNo={qrcode.OutTradeNo}&amount=19.9&goods=VIP%20Month-Lenovo", qrcode.Qrcode);
            Assert.Equal(PayState.Unpaid, await pay.QueryPayStateAsync(qrcode));
        }

        [Fact]
        public async Task QrcodePayV1_TokenOrderWithDeductionTerms_SendsTheTermsInCents()
        {
            var pay = SignedIn().GetQrcodePay(PayType.LenovoQrcode_Token);
            var order = new OrderInfo
            {
                PayType = PayType.LenovoQrcode_Token,
                DeductionParams = new LenovoDeductionParams
                {
                    DeductionFee = 9.9m,
                    DeductionPeriod = 30,
                    FirstDeductionDate = new DateTime(2027, 1, 18, 15, 30, 0),
                    ProductId = "vip-auto"
                }
            };

            var qrcode = await pay.CreateOrderAsync(order, Vip());

            // When deduction terms are set, the product code switches from COLLECT_CODE to
            // ALI_DK_SC.
            Assert.Contains("productCode=ALI_DK_SC", qrcode.Qrcode);
            // The fee goes in cents (9.9 becomes 990). The first deduction date keeps only
            // yyyy-MM-dd, so the 15:30 time is dropped, and the terms come last in the QR code.
            Assert.EndsWith("&productId=vip-auto&deductionFee=990&deductionPeriod=30&firstDeductionDate=2027-01-18", qrcode.Qrcode);
        }

        [Fact]
        public async Task HistoryOrders_ListTheAccountsTokenOrders()
        {
            var mgr = SignedIn();
            var qrcode = await mgr.GetQrcodePay(PayType.LenovoQrcode_Token).CreateOrderAsync(new OrderInfo { PayType = PayType.LenovoQrcode_Token }, Vip(price: 12.5m));

            // Orders stay in ServerApiHelper's static dictionary for the whole run, and history
            // lists every order with this token. That is why the test picks its order by trade
            // number and does not call Single() on the whole list.
            var history = await mgr.GetLenovoHistoryOrders();

            // ServerApiHelper stores the uploaded price as given, and 12.5 comes back, so the V1
            // upload sends the price in yuan.
            Assert.Equal(12.5m, history.Single(o => o.OutTradeNo == qrcode.OutTradeNo).OrderAmount);
        }

        [Fact]
        public async Task Refund_OfAHistoryOrder_Succeeds_AndARefusedRefundThrowsTheResponse()
        {
            var mgr = SignedIn();
            await mgr.GetQrcodePay(PayType.LenovoQrcode_Token).CreateOrderAsync(new OrderInfo { PayType = PayType.LenovoQrcode_Token }, Vip());
            // Last() takes the last order in ServerApiHelper's trade-number order, which need not
            // be the one just created. Any order held for this token works for the refund.
            var order = (await mgr.GetLenovoHistoryOrders()).Last();

            Assert.True(await mgr.LenovoOrderRefund(order));

            // 0.001 is above zero as a decimal, but it is a tenth of a cent, and the expected
            // message says such a refund counts as not positive.
            var zero = new QueryLenovoHistoryOrderData { OutTradeNo = order.OutTradeNo, OrderAmount = 0.001m };
            // ThrowsAsync needs this exact type, so a refused refund must come out as a plain
            // Exception carrying the response message.
            var error = await Assert.ThrowsAsync<Exception>(() => mgr.LenovoOrderRefund(zero));
            Assert.Equal("refund amount must be positive", error.Message);
        }

        [Fact]
        public async Task RewardTask_CanBeDoneWithThePromotedApps_OnlyWhenLoggedIn()
        {
            var mgr = SignedIn();
            // A null distribution config is refused when it is registered, not later when it is
            // used.
            Assert.Throws<ArgumentException>(() => mgr.RegisterLenovoDistribution(null));
            mgr.RegisterLenovoDistribution(new LenovoDistributionConfig { AppId = 2002, MchId = 1001, Key = "merchant-key" });

            Assert.True(await LenovoDistributionManager.Instance.CanDoTaskAsync(VipType.Year));
            var apps = await LenovoDistributionManager.Instance.GetPromotionalAppListAsync(VipType.Year);
            Assert.Contains(apps, app => !string.IsNullOrEmpty(app.SoftId));

            // An empty Account logs the user out. The shared distribution manager must then refuse
            // the task, so it reads the login at the time of each call.
            AppManager.Current.Account = new Account();
            Assert.False(await LenovoDistributionManager.Instance.CanDoTaskAsync(VipType.Year));
        }

        [Fact]
        public async Task NotLoggedIn_IsRefusedByEveryPay()
        {
            var mgr = SignedIn();
            mgr.RegisterLenovoQrcodePay();
            // Logging out after both kinds of flow are registered shows that each of them checks
            // the login when an order is created.
            AppManager.Current.Account = new Account();

            foreach (var payType in new[] { PayType.LenovoQrcode_Token, PayType.Lenovo })
            {
                var error = await Assert.ThrowsAsync<PaymentException>(() => mgr.GetQrcodePay(payType).CreateOrderAsync(new OrderInfo { PayType = payType }, Vip()));
                Assert.Equal("not login", error.Message);
            }
            // History refuses differently from the pays: a plain Exception with "Unlogin", not a
            // PaymentException with "not login".
            Assert.Equal("Unlogin", (await Assert.ThrowsAsync<Exception>(() => mgr.GetLenovoHistoryOrders())).Message);
        }

        [Fact]
        public async Task NoConfig_IsRefused()
        {
            // SignedIn is called only to log in. Its manager is thrown away so that the new one
            // has only the registration given a null config.
            SignedIn();
            var mgr = new PaymentManager();
            mgr.RegisterLenovoQrcodePayV1_LenovoAccount(null);

            var error = await Assert.ThrowsAsync<PaymentException>(() => mgr.GetQrcodePay(PayType.LenovoQrcode_Token).CreateOrderAsync(new OrderInfo { PayType = PayType.LenovoQrcode_Token }, Vip()));
            // A null config is accepted at registration; the refusal comes only when an order is
            // created.
            Assert.Equal("not found lenovopay config", error.Message);
        }

        [Fact]
        public async Task TimesGoods_AreRefusedWithDeductionTermsAndByTheServerQrcodePay()
        {
            var mgr = SignedIn();
            mgr.RegisterLenovoQrcodePay();
            var deduction = new LenovoDeductionParams { DeductionFee = 1m, DeductionPeriod = 30, ProductId = "p" };

            foreach (var payType in new[] { PayType.LenovoQrcode_Token, PayType.LenovoQrcode_NotLogin })
            {
                var error = await Assert.ThrowsAsync<PaymentException>(() => mgr.GetQrcodePay(payType).CreateOrderAsync(new OrderInfo { PayType = payType, DeductionParams = deduction }, Times()));
                Assert.Equal("The deduction mode does not support the times purchase.", error.Message);
            }
            // The device flow refuses deduction terms even for subscription goods, with its own
            // message.
            var deviceError = await Assert.ThrowsAsync<PaymentException>(() => mgr.GetQrcodePay(PayType.LenovoQrcode_DeviceId).CreateOrderAsync(new OrderInfo { PayType = PayType.LenovoQrcode_DeviceId, DeductionParams = deduction }, Vip()));
            Assert.Equal("Payment DeductionParams is not supported.", deviceError.Message);
            // The server flow refuses times goods even without deduction terms; the message is not
            // checked.
            await Assert.ThrowsAsync<PaymentException>(() => mgr.GetQrcodePay(PayType.Lenovo).CreateOrderAsync(new OrderInfo { PayType = PayType.Lenovo }, Times()));
        }

        [Fact]
        public async Task UnsupportedPayType_IsRefused()
        {
            var pay = SignedIn().GetQrcodePay(PayType.LenovoQrcode_Token);

            // The pay comes from the token flow, but the order asks for Lenovo_Token. That is
            // expected to raise NotSupportedException, not PaymentException.
            await Assert.ThrowsAsync<NotSupportedException>(() => pay.CreateOrderAsync(new OrderInfo { PayType = PayType.Lenovo_Token }, Vip()));
        }

        [Fact]
        public async Task FailedUpload_ThrowsTheServersReason()
        {
            var mgr = SignedIn();
            mgr.RegisterLenovoQrcodePay();

            foreach (var payType in new[] { PayType.LenovoQrcode_NotLogin, PayType.Lenovo })
            {
                // ServerApiHelper checks only the text before the first hyphen. A blank name still
                // fails that check with "-Lenovo" appended, and its reason comes back as the
                // exception message.
                var error = await Assert.ThrowsAsync<PaymentException>(() => mgr.GetQrcodePay(payType).CreateOrderAsync(new OrderInfo { PayType = payType }, Vip(name: "")));
                Assert.Equal("goods name is required", error.Message);
            }
            // A zero price passes the client side and is refused by ServerApiHelper. Its reason is
            // carried as the PaymentException message.
            var priceError = await Assert.ThrowsAsync<PaymentException>(() => mgr.GetQrcodePay(PayType.LenovoQrcode_Token).CreateOrderAsync(new OrderInfo { PayType = PayType.LenovoQrcode_Token }, Vip(price: 0m)));
            Assert.Equal("price must be positive", priceError.Message);
        }
    }
}
