using System;

namespace BrileRix.Protocol
{
    /// <summary>
    /// A failure of the transport that carries a message: the endpoint could not be
    /// described or reached, or it answered with an error.
    /// </summary>
    [Serializable]
    public class TransportException : MessageException
    {
        public TransportException(int reason, int errorCode, string msg)
            : base(reason, errorCode, msg)
        {
        }

        public TransportException(int reason, int errorCode, string msg, Exception cause)
            : base(reason, errorCode, msg, cause)
        {
        }

        public TransportException(int reason, int errorCode, string msg, Exception cause, string responseBody)
            : base(reason, errorCode, msg, cause, responseBody)
        {
        }
    }
}
