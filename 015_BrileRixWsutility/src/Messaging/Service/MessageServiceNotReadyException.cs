/*
 * Exception raised when a message service cannot yet handle work, built on MessageException.
 */
using System;
using BrileRix.Framework;

namespace BrileRix.Wsutility.Messaging.Service
{
    /// <summary>
    /// A <see cref="MessageServiceNotReadyException">message service not ready wrapper exception</see>.
    /// </summary>
    [Serializable]
    public class MessageServiceNotReadyException : MessageException
    {
        public MessageServiceNotReadyException() : base()
        {
        }

        public MessageServiceNotReadyException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// The cause is folded into the message text as "msg: cause" rather than kept as an inner
        /// exception.
        /// </summary>
        public MessageServiceNotReadyException(string msg, Exception cause) : base(Support.ToString(msg) + ": " + Support.ToString(cause))
        {
        }
    }
}
