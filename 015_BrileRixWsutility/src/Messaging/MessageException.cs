/*
 * Base exception for messaging failures, serializable, with constructors for no text, a message,
 * or a message plus cause.
 */
using System;
using BrileRix.Framework;

namespace BrileRix.Wsutility.Messaging
{
    [Serializable]
    public class MessageException : Exception
    {
        public MessageException()
        {
        }

        public MessageException(string msg) :
            base(msg)
        {}

        /// <summary>
        /// The cause is folded into the text as "msg: cause" through the string-only base
        /// constructor, so InnerException is not set.
        /// </summary>
        public MessageException(string msg, Exception cause) :
            base(Support.ToString(msg) + ": " + Support.ToString(cause)
           )
        {}
    }
}
