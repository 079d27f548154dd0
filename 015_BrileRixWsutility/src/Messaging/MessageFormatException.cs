/*
 * Subclass of MessageException for badly formed message data, such as a content type that cannot
 * be parsed into a MimeType.
 */
using System;
using BrileRix.Framework;

namespace BrileRix.Wsutility.Messaging
{
    [Serializable]
    public class MessageFormatException : MessageException
    {
        public MessageFormatException()
        {
        }

        public MessageFormatException(string msg) :
            base(msg)
        {}

        /// <summary>
        /// Joins msg and cause with no separator, unlike the base class's ": ", and passes no inner
        /// exception.
        /// </summary>
        public MessageFormatException(string msg, Exception cause) :
            base(Support.ToString(msg) + Support.ToString(cause)
           )
        {}
    }
}
