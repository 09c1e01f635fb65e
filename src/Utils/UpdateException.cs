/*
 * Update failure; the second constructor keeps the underlying cause as InnerException.
 */
using System;

namespace VPN_Base.Utils
{
    public class UpdateException : Exception
    {
        public UpdateException(string message) : base(message)
        {
        }

        public UpdateException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
