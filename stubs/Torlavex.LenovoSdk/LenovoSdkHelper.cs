/*
 * Stand-in for the vendor's PC SDK (sign-in, cashier, QR code, device id, app-store distribution;
 * see README, "Stand-ins"). No vendor service is reached: the cashier answers unpaid, the QR-code
 * calls build the code's text from the order they get, the device id and the signed-in token are
 * derived from this machine, the store counts as installed and the promoted apps come from
 * promotional-apps.json beside the program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torlavex.LenovoApi.Models.LenovoDistribution;
using Torlavex.LenovoSdk.Models;
using Torlavex.LenovoSdk.Models.Distribution;

namespace Torlavex.LenovoSdk
{
    public static class LenovoSdkHelper
    {
        /// <summary>
        /// 初始化参数不完整时的结果码
        /// </summary>
        private const int InvalidConfigCode = -1;

        public static bool IsInit { get; private set; }

        public static int LastResultCode { get; private set; }

        public static bool Init(LenovoSdkConfig config)
        {
            if (config == null || config.AppId <= 0 || config.MchId <= 0 || string.IsNullOrWhiteSpace(config.Key))
            {
                LastResultCode = InvalidConfigCode;
                return false;
            }
            LastResultCode = 0;
            IsInit = true;
            return true;
        }

        public static LenovoSdkLoginInfoData GetLoginInfo()
        {
            // This stub's token is a hash of this machine's user and machine names, so it is the
            // same on every call. The vendor SDK reports the token of the account that is signed
            // in.
            return new LenovoSdkLoginInfoData { Token = "LT-" + MachineHash(Environment.UserName + "@" + Environment.MachineName) };
        }

        public static string GetDeviceID()
        {
            return MachineHash(Environment.MachineName);
        }

        public static Task<LenovoSdkOrderResult> PayByTokenAsync(LenovoSdkOrderParams_PayByToken orderParams, IntPtr owner)
        {
            // This stub ignores the order and the owner window and always answers status 0, never
            // the paid status 0x1B86. The vendor cashier can report a payment.
            return Task.FromResult(new LenovoSdkOrderResult { PayStatus = 0 });
        }

        public static Task<LenovoSdkOrderResult> PayAsync(LenovoSdkOrderParams_Pay orderParams, IntPtr owner)
        {
            // As with PayByTokenAsync, the order and owner window are ignored here and the status
            // is always 0, so no caller ever sees this cashier paid.
            return Task.FromResult(new LenovoSdkOrderResult { PayStatus = 0 });
        }

        public static Task<LenovoSdkQrcodeOrderResult> QrcodePayByTokenAsync(LenovoSdkOrderParams_PayByToken orderParams)
        {
            return Task.FromResult(new LenovoSdkQrcodeOrderResult { Qrcode = BuildQrcode(orderParams, "token", GetLoginInfo().Token) });
        }

        public static Task<LenovoSdkQrcodeOrderResult> QrcodePayAsync(LenovoSdkOrderParams_Pay orderParams)
        {
            return Task.FromResult(new LenovoSdkQrcodeOrderResult { Qrcode = BuildQrcode(orderParams, "userId", orderParams.UserId) });
        }

        public static Task<LenovoSdkQrcodeOrderResult> QrcodePayByDeviceIDAsync(LenovoSdkOrderParams_PayByDeviceID orderParams)
        {
            return Task.FromResult(new LenovoSdkQrcodeOrderResult { Qrcode = BuildQrcode(orderParams, "deviceId", orderParams.DeviceId) });
        }

        public static bool IsLeAppStoreInstalled(LenovoSdkPromotionalAppListParams appListParams)
        {
            return true;
        }

        public static List<LenovoDistributionPromotionalApp> GetPromotionalAppList(LenovoSdkPromotionalAppListParams appListParams, int bufferSize)
        {
            var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "promotional-apps.json"));
            return JsonConvert.DeserializeObject<List<LenovoDistributionPromotionalApp>>(json);
        }

        public static bool DownloadApp(LenovoSdkDownloadAppParams downloadParams, IntPtr owner, string installPath)
        {
            return !string.IsNullOrWhiteSpace(downloadParams.SoftId);
        }

        /// <summary>
        /// 二维码内容：商户、订单、金额（分）和产品码，代扣时附上扣费条款
        /// </summary>
        private static string BuildQrcode(LenovoSdkOrderParams orderParams, string buyerKey, string buyer)
        {
            var text = new StringBuilder("lenovopay:qrcode")
                .Append("?appId=").Append(orderParams.AppId)
                .Append("&mchId=").Append(orderParams.MchId)
                .Append("&mchNo=").Append(orderParams.MchNo)
                .Append("&amount=").Append(orderParams.PayAmount)
                .Append("&productCode=").Append(orderParams.ProductCode)
                .Append('&').Append(buyerKey).Append('=').Append(Uri.EscapeDataString(buyer ?? ""));
            if (!string.IsNullOrEmpty(orderParams.ProductId))
            {
                text.Append("&productId=").Append(Uri.EscapeDataString(orderParams.ProductId))
                    .Append("&deductionFee=").Append(orderParams.DeductionFee)
                    .Append("&deductionPeriod=").Append(orderParams.DeductionPeriod)
                    .Append("&firstDeductionDate=").Append(orderParams.FirstDeductionDate);
            }
            return text.ToString();
        }

        private static string MachineHash(string text)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(text));
            return Convert.ToHexString(hash, 0, 16);
        }
    }
}
