namespace Torlavex.Models.App
{
    /// <summary>
    /// 当前账号
    /// </summary>
    public class Account
    {
        public User User { get; set; }

        public bool IsLogin => !string.IsNullOrWhiteSpace(User?.LoginId);
    }

    public class User
    {
        /// <summary>
        /// 所在平台的账号
        /// </summary>
        public string LoginId { get; set; }

        public string Token { get; set; }

        /// <summary>
        /// 登录平台附带的信息，联想登录时为其登录信息
        /// </summary>
        public object Tag { get; set; }
    }

    /// <summary>
    /// 账号类型
    /// </summary>
    public enum AccountType
    {
        Product,
    }

    public static class AccountTypeEx
    {
        /// <summary>
        /// 服务器登录接口使用的平台名
        /// </summary>
        public static string GetLoginPlatformString(this AccountType accountType)
        {
            return accountType.ToString().ToLowerInvariant();
        }
    }

    /// <summary>
    /// 发布平台
    /// </summary>
    public enum PublishPlatform
    {
        Lenovo,
    }

    public static class PublishPlatformEx
    {
        /// <summary>
        /// 订单商品名的平台后缀
        /// </summary>
        public static string GetPaymentSuffix(this PublishPlatform platform)
        {
            return platform.ToString();
        }
    }

    /// <summary>
    /// 应用信息
    /// </summary>
    public class AppInfo
    {
        /// <summary>
        /// 首次安装时间，Unix 毫秒
        /// </summary>
        public long FirstInstall { get; set; }

        /// <summary>
        /// 最近更新时间，Unix 毫秒
        /// </summary>
        public long LastUpdate { get; set; }

        public PublishPlatform Platform { get; set; }

        public string Version { get; set; }
    }
}
