using System;
using System.Xml;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Protocol
{
    /// <summary>
    /// A failure to build, send or read a message. The reason says what failed (1 the
    /// request could not be sent, 3 the reply was unusable, 4 the endpoint is not valid,
    /// 10 the message could not be converted, 11 the credentials were refused, ...); the
    /// error code qualifies it. The body of a reply, if any, is appended to the message text.
    /// As a SOAP fault it is a Client fault with the message as its fault string.
    /// </summary>
    [Serializable]
    public class MessageException : Exception, FaultConvertable
    {
        private int M_reason;
        private int M_errorCode;

        public MessageException(int reason, int errorCode, string msg)
            : this(reason, errorCode, msg, null, null)
        {
        }

        public MessageException(int reason, int errorCode, string msg, Exception cause)
            : this(reason, errorCode, msg, cause, null)
        {
        }

        public MessageException(int reason, int errorCode, string msg, Exception cause, string responseBody)
            : base(responseBody == null ? msg : msg + "\n" + responseBody, cause)
        {
            M_reason = reason;
            M_errorCode = errorCode;
        }

        public virtual int GetReason()
        {
            return M_reason;
        }

        public virtual QName GetFaultCode()
        {
            return new QName("http://schemas.xmlsoap.org/soap/envelope/", "Client");
        }

        public virtual string GetFaultString()
        {
            return Message;
        }

        public virtual void AddFaultDetailInfo(XmlNode parentNode)
        {
        }

        public virtual void AddFaultDetailInfo(SOAPCreator soapCreator)
        {
        }
    }
}
