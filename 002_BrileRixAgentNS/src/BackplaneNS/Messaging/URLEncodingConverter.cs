/*
 * Turns URL-encoded HTTP request data (a GET query string or a POST form body) into an XML
 * document stored under "request" in the context. It can also flatten a document's child elements
 * back into name=value pairs. GenDoc builds a urlEncoded root with one child per parameter. Each
 * child's element name is made XML-legal by Normalize, the raw name is kept in an actualName
 * attribute, and the value is URL-decoded text. Responses go through the inherited ConverterBase
 * handling, and ContextToRequest does nothing.
 */
using System;
using System.Text;

using BrileRix.AgentNS.BackplaneNS;
using BrileRix.Framework.Net;
using BrileRix.Framework.Util;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Messaging;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Transports.Http;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Protocol.Mime;
using System.Xml;

namespace BrileRix.AgentNS.BackplaneNS.Messaging
{
    public class URLEncodingConverter : ConverterBase, MessageConverter
    {
        private static readonly TextManager TxtMgr = Package.Errors;

        public URLEncodingConverter(MimeType expectedResponseType) : base(expectedResponseType)
        {
        }

        /// <exception cref="MessageConversionException">Cannot obtain context object or web service message for other side.</exception>
        public override void RequestToContext(RequestMessage req, Context ctx)
        {
            WebMethod method = req.GetWebMethod();
            string content;
            HttpRequestMessage httpReq;
            MimeType type;
            DocumentInstance doc;

            // Only HTTP messages carry a web method and a query string, so any other message type
            // is refused.
            if (!(req is HttpRequestMessage))
            {
                throw new MessageConversionException(TxtMgr.GetFormatted("url-encoded-not-http",
                    req.GetMessageTypeName()));
            }

            httpReq = (HttpRequestMessage) req;

            if (method == WebMethod.GET)
            {
                content = httpReq.GetQueryString();
            }
            
            else if (method == WebMethod.POST)
            {
                type = req.GetMediaType();

                // A POST body is accepted only as application/x-www-form-urlencoded; any other
                // content type throws.
                if (!(type.IsType("application") && type.IsSubType("x-www-form-urlencoded")))
                {
                    throw new MessageConversionException(TxtMgr.GetFormatted("url-encoded-bad-content-type",
                        type));
                }

                content = req.GetMessageContent().GetStringContent();
            }

            else
            {
                // Web methods other than GET and POST have no defined source for URL-encoded data.
                throw new MessageConversionException(TxtMgr.GetFormatted("url-encoded-bad-web-method",
                    method));
            }

            doc = GenDoc(content);

            ctx.Add("request", doc);
        }

        public override void ContextToRequest(Context ctx, RequestMessage req)
        {
        }

        protected internal virtual DocumentInstance GenDoc(string line)
        {
            if (line == null)
            {
                line = "";
            }

            XmlDocument doc = DocumentInstanceFactory.NewDocument();
            // The delimiters are returned as tokens, so "a=1&b" yields a, =, 1, &, b. This lets
            // the loop tell names, separators and values apart.
            JStringTokenizer st = new JStringTokenizer(line, "=&", true);

            XmlElement urlParams = doc.CreateElement("urlEncoded");
            doc.AppendChild(urlParams);

            while (st.HasMoreTokens())
            {
                string name = st.NextToken();
                string value = null;

                // A stray "&", as in "&&x=1" or a leading "&", is skipped, so no empty parameter
                // is created.
                if (name.Equals("&"))
                {
                    continue;
                }

                string aName = Normalize(name);

                XmlElement node = doc.CreateElement(aName);
                urlParams.AppendChild(node);
                // The undecoded original name is kept here because the element name may have been
                // altered by Normalize.
                node.SetAttribute("actualName", name);

                // A name without "=" (for example "foo&bar") ends at its "&" and gets an empty
                // value; after "=" the value runs to the next "&", so an "=" inside it (as in
                // "t=abc==") is kept.
                if (st.HasMoreTokens() && st.NextToken().Equals("="))
                {
                    value = "";
                    for (string tok; st.HasMoreTokens() && !(tok = st.NextToken()).Equals("&"); )
                    {
                        value += tok;
                    }
                }

                if (value != null)
                {
                    // Decoding runs only after the string has been split. An encoded delimiter
                    // such as "%26" therefore stays inside its value and does not split it.
                    value = JURLDecoder.Decode(value);
                }

                XmlText text = doc.CreateTextNode(value);
                node.AppendChild(text);
            }

            return DocumentInstanceFactory.Create(doc, false);
        }
        
        /// <summary>
        /// Replaces each character that is illegal at its position in an XML NCName with '_'. For
        /// example, "1st name" becomes "_st_name": '1' may not start a name, and a space is never
        /// allowed.
        /// </summary>
        private static string Normalize(string name) {
            
            int idx = 0;
            int len = name.Length;

            StringBuilder sb = null;

            for(; idx < len; idx++) {

                char ch = name[idx];

                // Replace characters that are not allowed at this position of an XML name
                              
                if(!(XMLChar.IsNCName(ch) && 
                   (idx!=0 || XMLChar.IsNCNameStart(ch)))) {

                    // The builder is created only on the first replacement, so a name that is
                    // already valid is returned unchanged as the same string.
                    if (sb == null)
                    {
                        sb = new StringBuilder(name);
                    }

                    sb[idx] = '_';
                }
            }

            return sb == null ? name : sb.ToString();
        }

        /// <summary>
        /// Joins the document element's child nodes as name=value pairs separated by "&amp;", with
        /// each value URL-encoded. For example, children a = "1" and b = "2" give "a=1&amp;b=2".
        /// </summary>
        public virtual string EncodeDoc(DocumentInstance doc)
        {
            XmlDocument xmldoc = doc.GetDOM();

            // Work out the child-nodes of the root element
            XmlNode node;

            // Consolidate the arguments into post format
            StringBuilder buf = new StringBuilder();

            bool first = true;

            node = xmldoc.DocumentElement.FirstChild;

            while (node != null)
            {
                if (first)
                {
                    first = false;
                }
                
                else
                {
                    buf.Append("&");
                }

                // The node name is used, not actualName, so a name changed by Normalize is written
                // out in its changed form.
                buf.Append(node.Name);
                buf.Append("=");
                string val = XMLUtils.GetNodeString(node);
                buf.Append(JURLEncoder.Encode(val));
                node = node.NextSibling;
            }

            return buf.ToString();
        }
    }
}
