/*
 * HTTP helpers on top of the MIME constants. They decide which HTTP headers count as MIME headers,
 * and they write request and response properties to a formatter after the generic message
 * properties.
 */
using System;
using System.Text;
using BrileRix.Framework.Lang;
using BrileRix.Logging;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Packagings.Mime;

namespace BrileRix.Wsutility.Messaging.Transports.Http
{
    public class HttpUtils : MimeUtils
    {
        public const string CONTENT_TYPE = "Content-Type";
        public const string SOAP_ACTION = "SOAPAction";

        /// <summary>
        /// The MIME view treats these encoding headers as absent.
        /// </summary>
        private const string CE = "Content-Encoding";
        private const string TE = "Transfer-Encoding";

        private HttpUtils()
        {
        }

        public static string GetMimeHeaderValue(HttpMessage msg, string name)
        {
            string value;
            // MIME-Version is matched case-insensitively and falls back to "1.0" when the message
            // lacks it. Content-Encoding or Transfer-Encoding give null even when set.
            if (StringSupport.EqualsIgnoreCase(MIME_VERSION, name))
            {
                value = msg.GetMessageHeader(name);
                if(value == null)
                {
                    value = VERSION_1;
                }
            }
            else if (IsHeaderMimeCompliant(name))
            {
                value = msg.GetMessageHeader(name);
            }
            else
            {
                value = null;
            }
            return value;
        }

        public static bool IsHeaderMimeCompliant(string name)
        {
            return !StringSupport.EqualsIgnoreCase(CE, name)
                && !StringSupport.EqualsIgnoreCase(TE, name);
        }

        /// <summary>
        /// Generic request properties come first, then the query string.
        /// </summary>
        public static void DumpHttpRequestProperties(MessageFormatter fmt, HttpRequestMessage msg)
        {
            MessageUtils.DumpRequestProperties(fmt, msg);
            fmt.Property("httpQueryString", msg.GetQueryString());
        }

        public static void DumpHttpResponseProperties(MessageFormatter fmt, HttpResponseMessage msg)
        {
            MessageUtils.DumpResponseProperties(fmt, msg);
            fmt.Property("httpStatusCode", JInteger.ToString(msg.GetHttpStatusCode()));
        }
    }
}
