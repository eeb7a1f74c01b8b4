// The app's part of a Lenovo QR-code payment: a signed-in account, the SDK QR-code pay, one order
// for the goods on the command line, its pay state, then the account's Lenovo history.
using System;
using System.Globalization;
using Torlavex.AppBase;
using Torlavex.AppBase.Common;
using Torlavex.AppBase.LenovoPay;
using Torlavex.AppBase.Pay;
using Torlavex.LenovoSdk;
using Torlavex.Models.App;
using Torlavex.Server.Models;

// Exactly two arguments, goods name and price, are required; otherwise usage goes to stderr with
// exit code 2.
if (args.Length != 2)
{
    Console.Error.WriteLine("usage: LenovoQrcodePay <goods name> <price>");
    return 2;
}

AppManager.Current.Account = new Account
{
    User = new User { LoginId = "example-user", Token = LenovoSdkHelper.GetLoginInfo().Token }
};

var payment = new PaymentManager();
payment.RegisterLenovoQrcodePayV1(new LenovoPayConfig
{
    AppId = 2002,
    MchId = 1001,
    Key = "merchant-key",
    LenovoAccountType = LenovoAccountType.MyLenovoId
});

// GetQrcodePay gives null when nothing is registered for LenovoQrcode_Token, and the call on pay
// would then throw NullReferenceException, which the catch below does not handle.
var pay = payment.GetQrcodePay(PayType.LenovoQrcode_Token);
// The price is parsed with the invariant culture, so "9.90" reads the same on any locale; bad text
// throws FormatException before the try.
var goods = new GoodsInfo
{
    Id = "example-goods",
    OrgName = args[0],
    Price = decimal.Parse(args[1], CultureInfo.InvariantCulture),
    GoodsType = GoodsType.Subscription,
    VipType = VipType.Month
};

// Only PaymentException is caught and maps to exit code 1; any other exception is left unhandled.
try
{
    var qrcode = await pay.CreateOrderAsync(new OrderInfo { PayType = PayType.LenovoQrcode_Token }, goods);
    Console.WriteLine($"Order:     {qrcode.OutTradeNo}");
    Console.WriteLine($"QR code:   {qrcode.Qrcode}");
    Console.WriteLine($"Pay state: {await pay.QueryPayStateAsync(qrcode)}");
    Console.WriteLine("History:");
    foreach (var order in await payment.GetLenovoHistoryOrders())
    {
        Console.WriteLine($"  {order.OutTradeNo}  {order.OrderAmount}");
    }
    return 0;
}
catch (PaymentException ex)
{
    Console.WriteLine($"PaymentException: {ex.Message}");
    return 1;
}
