/*
 * Acts as a subscriber that forwards each notification as a one-way web-service call. Configure
 * reads a required uri element and an optional soapAction element from the agent configuration,
 * and builds the endpoint's Name from them. It creates the HTTP session and client only when no
 * configuration errors were reported, so Send depends on Configure having succeeded first.
 * Equality and hashing use Name alone, and the endpoint reports itself invalid after repeated send
 * failures.
 */
using Level=BrileRix.Logging.Level;
using Logger=BrileRix.Logging.Logger;
using P=BrileRix.Framework.Support;
using JUrl=BrileRix.Framework.Net.JUrl;
using UriSyntaxException=System.UriFormatException;

namespace BrileRix.AgentNS.Subscribe.Subscribers {
    ///<summary>The HTTP endpoint implementation<br>URL is configured using uri<p>
    ///SOAP-Action header is configured using soapAction.</summary>
    public class HttpEndpoint:BrileRix.Xmlaccess.Digester.DigesterConfigurable, BrileRix.AgentNS.Subscribe.Subscriber {

        private const string PKG="com.brilerix.agent.subscribe.subscribers";
        private const string URI="uri";
        private const string URI_DESC="SOAP/HTTP endpoint URI";
        private const string SOAP_ACT="soapAction";
        private const string SOAP_ACT_DESC="SOAP/HTTP SOAP-Action header";

        static readonly string CLS=P.ToString(HttpEndpoint.PKG) + ".HttpEndpoint";
        static Logger Logger=Logger.GetLogger(HttpEndpoint.CLS);
        static string CLS_NAME=typeof(HttpEndpoint).AssemblyQualifiedName;

        BrileRix.Wsutility.WsClientFacade.HTTPSession Session;
        BrileRix.Wsutility.WsClientFacade.WebServiceClient Wsc;
        string Name;
        /// <summary>
        /// Counts consecutive failed sends; any successful send resets it to zero.
        /// </summary>
        int ErrorCount;

        public HttpEndpoint() {
            _AP_Init();
        }

        public virtual string GetName() {
            return Name;
        }

        /// <summary>
        /// Equality and the hash code both rest on Name, so a subscriber set treats two endpoints
        /// with the same uri and soapAction as one, and a second AddSubscriber for such an endpoint
        /// returns false.
        /// </summary>
        public override bool Equals(object other) {
            if (other != null && other is HttpEndpoint) {
                HttpEndpoint o=(HttpEndpoint) other;
                if (Name == null) 
                {
                    return o.GetName() == null;
                }
                return Name.Equals(o.GetName());
            }
            return false;
        }

        public virtual bool IsValid() {
            // For example, three failures in a row give a count of 3, which makes this false, and
            // Publisher.Publish then removes the subscriber and calls Terminate.
            return ErrorCount < 3;
        }

        public override int GetHashCode() {
            return (Name == null ? 0 : Name.GetHashCode());
        }

        public static string GetClassName() {
            return CLS_NAME;
        }

        public virtual void Send(byte[] bytes) {
            try {
                Wsc.CallOneWay(Session, bytes);
                ErrorCount=0;
            } catch (System.Exception e) {
                // The exception is logged and counted, not rethrown, so Publish keeps delivering
                // to the remaining subscribers.
                ErrorCount++;
                HttpEndpoint.Logger.Log(Level.SEVERE, "Failed to call a web service one-way", e);
            }
        }

        public virtual void Terminate() {
        }

        ///<param name="argList">
        ///Location in the agent configuration file where the subscriber was defined.
        ///</param>
        public virtual void Configure(BrileRix.Xmlaccess.Digester.Digester dig, System.Xml.XmlNode argList) {
            System.Xml.XmlNode arg=BrileRix.Xmlaccess.Xml.DOM.GetFirstChildElement(argList, "http://namespace.brilerix.com/amf");

            // required uri
            JUrl url=null;
            if (dig.IsRequiredNode(argList, arg, HttpEndpoint.URI, HttpEndpoint.URI_DESC)) {
                string uriString=null;
                uriString=dig.GetRequiredText(arg, HttpEndpoint.URI_DESC);
                try{
                    if(uriString != null){
                        url = new JUrl(uriString);
                    }
                    // If JUrl rejects the string, this assignment is skipped and Name stays unset,
                    // while the error goes to the digester.
                    Name=uriString;
                }catch(UriSyntaxException){
                    dig.ReportError(BrileRix.Xmlaccess.Utils.ErrorList.ERROR, arg, null, "malformed endpoint uri \'\'{0}\'\'", new object[]{uriString});                    
                } 
            }

            string sa=null;
            // The second element is optional; if present it must be soapAction, and any element
            // after it is reported as trailing garbage.
            arg=BrileRix.Xmlaccess.Xml.DOM.GetNextElement(arg, "http://namespace.brilerix.com/amf");
            if (arg != null) 
            {
                if (dig.IsRequiredNode(argList, arg, HttpEndpoint.SOAP_ACT, HttpEndpoint.SOAP_ACT_DESC))
                {
                    sa=dig.GetRequiredText(arg, HttpEndpoint.SOAP_ACT_DESC);
                }
                arg=BrileRix.Xmlaccess.Xml.DOM.GetNextElement(arg, null);
                dig.IsTrailingGarbage(argList, arg, null, "HTTP endpoint");
            }
              
            // Any reported error stops configuration here, before the SOAP action is added to Name
            // and before Session and Wsc are created.
            if (dig.HasErrors()) {
                return;
            }
            
            if (sa != null) {
                // For uri U and soapAction A, Name becomes "U||@A", so two endpoints at the same
                // URI with different actions count as distinct subscribers.
                Name=Name + "||@" + P.ToString(sa);
            }
            Session=new BrileRix.Wsutility.WsClientFacade.HTTPSession();
            Wsc=new BrileRix.Wsutility.WsClientFacade.WebServiceClient(url, sa);
        }
        private void _AP_Init()
        {
            ErrorCount = 0;
        }
    }
}
