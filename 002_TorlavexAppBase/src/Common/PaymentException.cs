/*
 * An exception type for a failed payment that carries only a message.
 */
using System;

namespace Torlavex.AppBase.Common
{
    /// <summary>
    /// 支付失败
    /// </summary>
    public class PaymentException : Exception
    {
        public PaymentException(string message) : base(message)
        {
        }
    }
}
