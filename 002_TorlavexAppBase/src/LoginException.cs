using System;

namespace Torlavex.AppBase
{
    /// <summary>
    /// 登录或 SDK 初始化失败
    /// </summary>
    public class LoginException : Exception
    {
        public LoginException(string message) : base(message)
        {
        }
    }
}
