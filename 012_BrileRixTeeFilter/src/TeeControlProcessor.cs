/*
 * Handles control requests for the tee filter by classifying each request stored by Init and
 * writing its answer into the stored response. SOAP-style XML bodies are dispatched on the first
 * element inside the envelope body, which can read or replace the TeeConfig, sync the message log
 * or switch power. GET parameters drive the same power and sync actions and report them as an HTML
 * page. A GET whose query string is wsdl returns a WSDL resource filled in with the request URL.
 * State-changing actions append notes to a display buffer that GetAndClearDisplayMsg drains, and
 * the other interface members report that nothing is forwarded to a target.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Servlet;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;

using BrileRix.MsgLog;
using BrileRix.Protocol;
using BrileRix.Protocol.Mime;
using BrileRix.Util;

using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
namespace BrileRix.TeeFilter
{
    using DOM = BrileRix.Xmlaccess.Xml.DOM;

    /// <summary>
    ///  An IMsgProcessor that can handle control commands
    ///  for turning the Tee on and off via an HTTP GET to the control servlet
    ///  with the following param names:
    ///
    ///    ?power=on  or  ?power=off
    ///
    ///  or to put or retrieve the TeeConfig via an HTTP POST of an soapEnevloepe
    /// </summary>
    ///
    public class TeeControlProcessor : IMsgProcessor
    {

        //
        // Parameter name constants and response messages
        //
        private const string TEE_CTL_POWER            = "power";
        /// <summary>
        /// Parameter name that forces the message log to flush and sync; like TEE_CTL_POWER it is
        /// matched ignoring case, and its value is never read.
        /// </summary>
        private const string TEE_CTL_SYNC             = "sync";
        /// <summary>
        /// Status texts shared by the HTML parameter path and the XML powerSwitch path: CURRENTLY
        /// answers an empty setting, ALREADY answers a setting that matches the present state, and
        /// POWERED reports an actual change.
        /// </summary>
        private const string TEE_CURRENTLY_ON         = "OK: \"T\" power is currently ON.";
        private const string TEE_CURRENTLY_OFF        = "OK: \"T\" power is currently OFF.";
        private const string TEE_ALREADY_ON           = "WARNING: \"T\" power was already ON.";
        private const string TEE_ALREADY_OFF          = "WARNING: \"T\" power was already OFF.";
        private const string TEE_POWERED_ON           = "OK: \"T\" power turned ON.";
        private const string TEE_POWERED_OFF          = "OK: \"T\" power turned OFF.";
        private const string TEE_POWER_BAD_VALUE      = "Error: The \"power\" parameter must have a value of either \"on\" or \"off\".";
        private const string TEE_NO_COMMAND           = "WARNING: No \"T\" controller command specified in parameters.";
        private const string TEE_MSGLOG_SYNCED        = "OK: \"T\" has sync'ed the message log.";


        //
        //  XML Operations names and Responses
        //
        private static readonly string RESPONSE_GET_CONFIG = OP_GET_CONFIG + "Response";
        /// <summary>
        /// These concatenations read the OP_ constants declared below; because those are const,
        /// their values are fixed at compile time and the declaration order cannot leave these
        /// strings empty. Example: OP_PUT_CONFIG yields putConfigurationResponse.
        /// </summary>
        private static readonly string RESPONSE_PUT_CONFIG = OP_PUT_CONFIG + "Response";
        private static readonly string RESPONSE_SYNC = OP_SYNC + "Response";
        private static readonly string RESPONSE_POWER = OP_POWER + "Response";

        //
        //  Response descriptions
        //
        
        private const string OP_GET_CONFIG              =   "getConfiguration";
        /// <summary>
        /// Local names of the operation element expected as the first child of the SOAP body, each
        /// compared within XmlConstants.WS_MESSAGE_NS.
        /// </summary>
        private const string OP_PUT_CONFIG              =   "putConfiguration";
        private const string OP_SYNC                    =   "syncMessageLog";
        private const string OP_POWER                   =   "powerSwitch";

        //
        // Related Resources and Characteristics
        //
        private const string TEE_CONTROL_WSDL           = "com/brilerix/teefilter/resources/teeControl.wsdl";
        /// <summary>
        /// Plain text/xml labels the WSDL reply built by TeeDriver.BuildResponse, while the UTF-8
        /// variant below labels the SOAP replies written by WriteResponse.
        /// </summary>
        private const string CT_TEXT_XML                = "text/xml";
        private static readonly string CT_TEXT_XML_UTF8 = CT_TEXT_XML + "; charset=UTF-8";

        //
        // Access Style Constants
        //
        private const int AS_UNKNOWN                    = 0;
        /// <summary>
        /// Outcome of the access-style decision in ProcessRequest; only AS_UNKNOWN ends in the 400
        /// error.
        /// </summary>
        private const int AS_XML                        = 1;
        private const int AS_PARAMETERIZED              = 2;
        private const int AS_GET_WSDL                   = 3;

        //
        // Content Type Constants
        //
        private const int CT_NONE                       = 0;
        /// <summary>
        /// Classification of the request content type: CT_NONE when it is absent or empty, CT_XML
        /// when MimeHelper recognises it as XML, and CT_OTHER for any other value, including one
        /// that fails to parse.
        /// </summary>
        private const int CT_XML                        = 1;
        private const int CT_OTHER                      = 2;

        /// <summary>
        /// Driver whose power state and configuration the control commands read and change.
        /// </summary>
        private TeeDriver            _tDriver;
        /// <summary>
        /// Message log flushed by the sync command on both the XML and the parameter path.
        /// </summary>
        private MessageLogWriter     _tLogInUse;
        /// <summary>
        /// Collects notes about state changes across requests until GetAndClearDisplayMsg returns
        /// and empties it; notes are only appended, so several changes before a drain are joined
        /// with no separator.
        /// </summary>
        private StringBuilder       _displayBuf;
        /// <summary>
        /// Request and response set by Init and read by every processing method, so Init must run
        /// before ProcessRequest.
        /// </summary>
        private IJHttpServletRequest     _origReq;
        private IJHttpServletResponse    _origResp;


        /// <summary>
        /// Keeps the driver and log for every later request and starts with an empty display
        /// buffer; the request and response stay null until Init is called.
        /// </summary>
        public TeeControlProcessor(TeeDriver tDriver, MessageLogWriter tLog)
        {
            _tDriver       = tDriver;
            _tLogInUse     = tLog;

            _displayBuf     = new StringBuilder();

        }

        /// <summary>
        /// Binds the processor to one request/response pair; a later call replaces both.
        /// </summary>
        public virtual void
            Init(
                IJHttpServletRequest       req,
                IJHttpServletResponse      resp)
        {
            _origReq = req;
            _origResp = resp;
        }


        public virtual IJHttpServletRequest
                GetOriginalRequest()
        {
            return _origReq;
        }


        public virtual IJHttpServletResponse
                GetOriginalResponse()
        {
            return _origResp;
        }


        /**
         * Service an incoming request.  Note any result
         * will be in the response object.
         */
        public virtual void ProcessRequest()
        {
            string           method;
            int              contentType;
            string           ct;
            IJEnumerator     pEnum;
            bool             parameterFlag;
            int              contentLength;
            string           queryString;
            int              accessStyle ;
            // Locking on this instance serialises ProcessRequest calls, so concurrent control
            // requests do not interleave driver changes or display-buffer appends.
            lock (this)
            {
                /*
                 *
                 *  Determine access style - XML, GET parameter-based, GET WSDL, Other ...
                 *
                 *     Note:  A null content type is allowed.  A content type with
                 *            valid main type/subtype gets a content type, invalid 
                 *            ones are treated as a null (like missing) content type.
                 *
                 *            HTTP RFC says if a content type is missing, treat it
                 *            like application/octet-stream.  So if there is no content
                 *            type and the request method is post, then we know we are
                 *            talking XML - which must be XML-POST - or we bomb.
                 */

                method                  = _origReq.GetMethod();

                accessStyle             = AS_UNKNOWN;

                contentType             = CT_NONE;

                ct                      = _origReq.GetContentType();

                // Only a non-empty content type is parsed; an absent one keeps CT_NONE, which
                // later lets a body with no type count as XML.
                if (ct != null && (ct.Length > 0))
                {
                    MimeType mType = null;

                    try
                    {
                        // A value that cannot be parsed as a MIME type is classed CT_OTHER rather
                        // than rejected, so the request can still be handled as a GET or as a
                        // parameterized request.
                        mType = new MimeType(ct);
                        contentType =   MimeHelper.IsXML(mType)
                                        ? CT_XML
                                        : CT_OTHER;
                    }
                    catch (MimeTypeFormatException)
                    {
                        contentType = CT_OTHER;
                    }
                }

                pEnum                   = _origReq.GetParameterNames();

                // The same enumerator is passed to ProcessParameterizedRequest, which then walks
                // the names that were tested here.
                parameterFlag            = pEnum != null && pEnum.HasMoreElements();

                // Content length matters only in the last branch, where it tells an untyped body
                // from an empty request; zero or a negative value fails the greater-than-zero
                // test.
                contentLength            = _origReq.GetContentLength();

                //  Null query string will wind up "GET WSDL"
                queryString              = _origReq.GetQueryString();

                // The order of these tests sets precedence: any GET is WSDL or parameterized
                // whatever its content type; a non-GET is XML if typed as XML, otherwise
                // parameterized if it has parameters, otherwise XML if it has an untyped non-empty
                // body, and unknown in every other case. Example: a POST typed text/plain with a
                // body and ?power=on runs as parameterized, while the same POST without parameters
                // gets a 400.
                if (    StringSupport.EqualsIgnoreCase(method, "GET"))
                {
                    //
                    //  GETs match either ?wsdl or params
                    //
                    if (    queryString != null
                            &&
                            StringSupport.EqualsIgnoreCase("wsdl", queryString))
                    {
                        // Only a query string equal to wsdl, ignoring case, selects the WSDL; wsdl
                        // combined with other parameters, such as wsdl&power=on, falls to the
                        // parameterized branch.
                        accessStyle = AS_GET_WSDL;
                    }
                    else
                    {
                        // A GET with no query string also lands here, where the empty enumerator
                        // produces the no-command warning page.
                        accessStyle = AS_PARAMETERIZED;
                    }
                }
                else if (   contentType == CT_XML)
                {
                    /**
                     *  If we got XML, we might not get the correct
                     *  method name (like Post). So we will will accept
                     *  anything, because it has to be XML
                     */
                    accessStyle             = AS_XML;
                }
                else if (   parameterFlag)
                {
                    /**
                     *  Otherwise, if we have parameters, they will be used
                     *  as a parameterized request, and the content type ignored
                     */
                    accessStyle             = AS_PARAMETERIZED;
                }
                else if (   contentType     == CT_NONE
                            &&
                            contentLength   >  0)
                {
                    /*
                     *  If content type is missing, and method is Post, we know
                     *  we have to have XML.
                     *
                     *  No other posted content is allowed
                     */
                    accessStyle             = AS_XML;
                }
                else
                {
                    accessStyle = AS_UNKNOWN;
                }

                switch (accessStyle)
                {
                    case AS_XML:
                        ProcessXmlRequest();
                        break;

                    case AS_PARAMETERIZED:
                        ProcessParameterizedRequest(pEnum);
                        break;

                    case AS_GET_WSDL:
                        ProcessGetWsdl();
                        break;

                    case AS_UNKNOWN:
                    default:
                        // Status 400 is used only here; failures inside the chosen handlers are
                        // reported with 500 or by throwing.
                        _origResp.SendError(400, "Don't know how to process this request.");
                        break;

                }
            }
        }

        /**
         *  Handle XML request
         *
         *   <soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">
         *     <soap:Body>
         *       <ap:putConfiguration>
         *          <ap:teeConfig>
         *          ...
         *        </ap:teeConfig>
         *      </ap:putConfiguration>
         *    </soap:Body>
         *  </soap:Envelope>
         */
        private void ProcessXmlRequest()
        {
            JInputStream in1       = _origReq.GetInputStream();

            DocumentInstance controlRequestDocInst = null;

            try
            {
                // A parse failure is rethrown as an IOException carrying the parser text, so it
                // leaves ProcessRequest as an exception rather than as a SOAP reply.
                controlRequestDocInst = DocumentInstanceFactory.Create(in1, false);
            }
            catch (XmlException saxEx)
            {
                throw new System.IO.IOException("Got a SAXException trying to parse XML from the request content: " + Support.ToString(saxEx));
            }

            System.Xml.XmlElement    topElem        = controlRequestDocInst.GetDOM().DocumentElement;

            // opElem is the first element inside soap:Body, or null when the root is not a SOAP
            // Envelope or has no Body.
            System.Xml.XmlElement       opElem      = GetOperationElement(topElem);

            //
            //  Conditional Request
            //
            if (DOM.IsNodeNamed(opElem, XmlConstants.WS_MESSAGE_NS, OP_PUT_CONFIG))
            {
                // ParseTeeConfig works from the operation element and the driver's app storage; a
                // null result is reported as a missing teeConfig element and leaves the driver's
                // configuration unchanged.
                TeeConfig       newTeeConfig        = TeeConfig.ParseTeeConfig(opElem, _tDriver.GetAppStorage());

                if (newTeeConfig == null)
                {
                    _origResp.SendError(500, "No <ap:teeConfig> Element in message.");
                }
                else
                {
                    // The new configuration is installed before the reply is built, so the echoed
                    // teeConfig is the one now in force, and the change is noted in the display
                    // buffer.
                    _tDriver.ChangeConfiguration(newTeeConfig);

                    _displayBuf.Append(TeeFilterStartupHelper.FormatConfigChangeMsg(_tDriver.GetAppName(), newTeeConfig));

                    SOAPHelper       respSoapHlpr  = SOAPHelper.EmptySoapEnvelope();

                    System.Xml.XmlElement   respOpElem    = DOM.CreateChildElement(respSoapHlpr.GetBodyElem(), XmlConstants.WS_MESSAGE_NS, XmlConstants.AP_NS_PREFIX, RESPONSE_PUT_CONFIG);

                    // ImportNode with deep set to true copies the whole configuration element into
                    // the response document, because a node owned by another XmlDocument cannot be
                    // appended directly.
                    System.Xml.XmlElement   respTeeConfigElem  = (System.Xml.XmlElement)respSoapHlpr.GetDoc().ImportNode(newTeeConfig.GetCfgElem(), true);

                    respOpElem.AppendChild(respTeeConfigElem);

                    WriteResponse(respSoapHlpr.GetDoc());
                }
            }
            //
            //  retrieve request
            //
            else if (DOM.IsNodeNamed(opElem, XmlConstants.WS_MESSAGE_NS, OP_GET_CONFIG))
            {
                // getConfiguration echoes the driver's current configuration element inside
                // getConfigurationResponse; it changes no state and adds nothing to the display
                // buffer.
                SOAPHelper       respSoapHlpr  = SOAPHelper.EmptySoapEnvelope();

                System.Xml.XmlElement   respOpElem    = DOM.CreateChildElement(respSoapHlpr.GetBodyElem(), XmlConstants.WS_MESSAGE_NS, XmlConstants.AP_NS_PREFIX, RESPONSE_GET_CONFIG);

                System.Xml.XmlElement   respTeeConfigElem  = (System.Xml.XmlElement)respSoapHlpr.GetDoc().ImportNode(_tDriver.GetTeeConfig().GetCfgElem(), true);

                respOpElem.AppendChild(respTeeConfigElem);

                WriteResponse(respSoapHlpr.GetDoc());
            }
            else if (DOM.IsNodeNamed(opElem, XmlConstants.WS_MESSAGE_NS, OP_SYNC))
            {
                // Sync flushes the log, records a note and answers with an empty
                // syncMessageLogResponse element.
                _tLogInUse.FlushAndSync();

                _displayBuf.Append("\"T\" message log forced to sync");

                SOAPHelper          respSoapHlpr        = SOAPHelper.EmptySoapEnvelope();

                DOM.CreateChildElement(  respSoapHlpr.GetBodyElem(),
                                         XmlConstants.WS_MESSAGE_NS,
                                         XmlConstants.AP_NS_PREFIX,
                                         RESPONSE_SYNC);

                WriteResponse(respSoapHlpr.GetDoc());
            }
            //
            //  Power Switch Request
            //
            else if (DOM.IsNodeNamed(opElem, XmlConstants.WS_MESSAGE_NS, OP_POWER))
            {
                // XmlElement.GetAttribute returns an empty string when setTo is absent, so a
                // missing attribute is handled as a status query, just like an empty one.
                string switchSetting        = opElem.GetAttribute("setTo").Trim();

                bool currentlyOn           = _tDriver.IsTeeOn();

                string respDisplayStr       = null;

                // Same decision as DoPower: an empty value reports the state, and on or off,
                // compared ignoring case, change the state only when it differs. Example: setTo="
                // ON " trims to ON and turns the tee on if it was off, otherwise it answers
                // TEE_ALREADY_ON.
                if (switchSetting.Length == 0)
                {
                    respDisplayStr          = currentlyOn
                                                  ? TEE_CURRENTLY_ON
                                                  : TEE_CURRENTLY_OFF;
                }
                else if (StringSupport.EqualsIgnoreCase(switchSetting, "on"))
                {
                    if (currentlyOn)
                    {
                        respDisplayStr      = TEE_ALREADY_ON;
                    }
                    else
                    {
                        _tDriver.SetTeeOn(true);

                        _displayBuf.Append(TEE_POWERED_ON);

                        respDisplayStr      =  TEE_POWERED_ON;
                    }
                }
                else if (StringSupport.EqualsIgnoreCase(switchSetting, "off"))
                {
                    if (currentlyOn)
                    {
                        _tDriver.SetTeeOn(false);

                        _displayBuf.Append(TEE_POWERED_OFF);

                        respDisplayStr      = TEE_POWERED_OFF ;
                    }
                    else
                    {
                        respDisplayStr      = TEE_ALREADY_OFF;
                    }
                }
                else
                {
                    _origResp.SendError(500, TEE_POWER_BAD_VALUE);
                }

                SOAPHelper          respSoapHlpr        = SOAPHelper.EmptySoapEnvelope();

                System.Xml.XmlElement       powerElem           = DOM.CreateChildElement(  respSoapHlpr.GetBodyElem(),
                                                                                        XmlConstants.WS_MESSAGE_NS,
                                                                                        XmlConstants.AP_NS_PREFIX,
                                                                                        RESPONSE_POWER);

                // The attribute is read after any switch, so it shows the state the request left
                // behind, for example on after setTo=on.
                powerElem.SetAttribute("currentPowerSetting", _tDriver.IsTeeOn() ? "on" : "off");

                System.Xml.XmlText textNode        = respSoapHlpr.GetDoc().CreateTextNode(respDisplayStr);

                powerElem.AppendChild(textNode);

                WriteResponse(respSoapHlpr.GetDoc());
            }
            else
            {
                // Any other element, including a known name in another namespace, gets a 500 that
                // quotes its qualified name.
                _origResp.SendError(500, "Unknown operation request: \"" + Support.ToString(opElem.Name) + "\"");
            }
        }

        /**
         * Write response out.
         */
        private void
        WriteResponse(System.Xml.XmlDocument doc)
        {
            /* write out the response */
            ((BrileRix.Framework.Servlet.JHttpServletResponse)_origResp).SetContentType(CT_TEXT_XML_UTF8);
            // The UTF-8 XML content type is set before the output stream is obtained and written.
            JServletOutputStream    out1    = _origResp.GetOutputStream();

            IdentityTransformer identityTransformer = XSLTFactory.NewIdentityTransformer();

            try
            {

                // The identity transform serialises the whole document to a byte array first, so a
                // transform failure is caught before any bytes reach the stream.
                out1.Write(identityTransformer.TransformToBytes(doc));

            }
            catch (System.Xml.Xsl.XsltException tEx)
            {
                _origResp.SendError(500, "Error writing response to stream: " + Support.ToString(tEx));
            }

            out1.Flush();
        }

        /// <summary>
        /// Walks from Envelope to Body to the first child element of Body, and returns null if the
        /// root is not a SOAP Envelope or has no Body; any later elements in the Body are ignored.
        /// </summary>
        private static System.Xml.XmlElement GetOperationElement(System.Xml.XmlElement top)
        {
            System.Xml.XmlElement operElem         = null;

            if (DOM.IsNodeNamed(top, XmlConstants.SOAP_NS, XmlConstants.SOAP_ELEM_ENVELOPE))
            {
                System.Xml.XmlElement bodyElem         = DOM.GetChildElement(top, XmlConstants.SOAP_NS, XmlConstants.SOAP_ELEM_BODY);

                if (bodyElem != null)
                {
                    operElem             = DOM.GetFirstChildElement(bodyElem);
                }
            }
            return operElem;
        }


        /**
         *  Handle parameterized GET
         */
        private void ProcessParameterizedRequest(IJEnumerator pEnum)
        {
            // ProcessRequest passes the enumerator it already tested; a null one is fetched again
            // from the request here.
            if (pEnum == null)
            {
                pEnum                            = _origReq.GetParameterNames();
            }

            ((BrileRix.Framework.Servlet.JHttpServletResponse)_origResp).SetContentType("text/html; charset=UTF-8");

            // The page is written straight to the response writer as each command runs, so its
            // lines follow the order in which parameters are handled.
            JPrintWriter                wrt      = _origResp.GetWriter();

            wrt.Println("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 3.2//EN\">");
            wrt.Println("<html>");
            wrt.Println("<head>");
            wrt.Println("   <title>BrileRix \"T\" Control Response</title>");
            wrt.Println("   <meta name=\"robots\" content=\"none\" />");
            wrt.Println("   <meta http-equiv=\"Last-Modified\" content=\"0\" />");
            wrt.Println("   <meta http-equiv=\"Pragma\" content=\"no-cache\" />");
            wrt.Println("   <meta http-equiv=\"expires\" content=\"-1\" />");
            wrt.Println("</head>");
            wrt.Println("<body bgcolor=\"#D8B9FF\">"); // Light Violet
            wrt.Println("   <h1><u>BrileRix \"T\" Control Response</u></h1>");
            wrt.Println("   <ul>");

            try
            {
                //
                //  Note that this will only handle GET HTTP-style parameters, not
                //  POST XML
                //

                if (pEnum == null || ! pEnum.HasMoreElements())
                {
                    // With no parameters the page carries only this warning and the loop below
                    // does nothing.
                    Orange(wrt, TEE_NO_COMMAND);
                }

                // Each parameter is handled in the order the enumerator yields it, and several may
                // come in one request; for example ?sync=1&power=off syncs the log and switches
                // the tee off, with both results shown on the page.
                while (pEnum != null && pEnum.HasMoreElements())
                {
                    string            tag   = (string) pEnum.NextElement();

                    // All values for a name are passed on, but DoPower uses only the first one.
                    string[]          opts  = _origReq.GetParameterValues(tag);

                    if (StringSupport.EqualsIgnoreCase(TEE_CTL_POWER, tag))
                    {
                        DoPower(wrt, opts);
                    }
                    else if (StringSupport.EqualsIgnoreCase(TEE_CTL_SYNC, tag))
                    {
                        DoSync(wrt);
                    }
                    else
                    {
                        DoUnknownControl(wrt, tag, opts);
                    }
                }
            }
            catch (System.Exception xpName)
            {
                // Any exception from a command becomes a 500 carrying its message, and the closing
                // markup below is skipped.
                _origResp.SendError(500, xpName.Message);
                return;
            }

            // The closing markup and the final flush happen only while the response is not yet
            // committed.
            if (! (_origResp.IsCommitted()))
            {
                wrt.Println("    </ul>");
                wrt.Println("</body>");
                wrt.Println("<head>");
                wrt.Println("   <meta name=\"robots\" content=\"none\" />");
                wrt.Println("   <meta http-equiv=\"Last-Modified\" content=\"0\" />");
                wrt.Println("   <meta http-equiv=\"Pragma\" content=\"no-cache\" />");
                wrt.Println("   <meta http-equiv=\"expires\" content=\"-1\" />");
                wrt.Println("</head>");
                wrt.Println("</html>");
                
                wrt.Flush();
            }
        }

        /*
        *****   Private/Protected Helper Methods  ******************************
        */


        /*
         *  Standard case
         */

        private void DoPower(JPrintWriter wrt, string[] opts)
        {
            wrt.Print("   <p>");

            bool currentlyOn = _tDriver.IsTeeOn();

            string newSetting             = "";

            // A parameter with no values leaves the setting empty, which reports the current state
            // instead of changing it.
            if (opts.Length > 0)
            {
                newSetting                  = opts[0].Trim();
            }

            // Example: ?power= reports the state in green, ?power=on when already on warns in
            // orange, and ?power=maybe prints the bad-value error in red with no change.
            if (newSetting.Length == 0)
            {
                if (currentlyOn)
                {
                    Green(wrt, TEE_CURRENTLY_ON);
                }
                else
                {
                    Green(wrt, TEE_CURRENTLY_OFF);
                }
            }
            else if (StringSupport.EqualsIgnoreCase(newSetting, "on"))
            {
                if (currentlyOn)
                {
                    Orange(wrt, TEE_ALREADY_ON);
                }
                else
                {
                    _tDriver.SetTeeOn(true);

                    // The display note differs from the page text: it has no OK prefix and no
                    // trailing period.
                    _displayBuf.Append("\"T\" power turned ON");

                    Green(wrt, TEE_POWERED_ON);
                }
            }
            else if (StringSupport.EqualsIgnoreCase(newSetting, "off"))
            {
                if (currentlyOn)
                {
                    _tDriver.SetTeeOn(false);

                    _displayBuf.Append("\"T\" power turned OFF");

                    Green(wrt, TEE_POWERED_OFF);
                }
                else
                {
                    Orange(wrt, TEE_ALREADY_OFF);
                }
            }
            else
            {
                    Red(wrt, TEE_POWER_BAD_VALUE);
            }

            wrt.Println("</p>");
        }

        /*
         *  Force message log to be archived and synced.
         */
        private void DoSync(JPrintWriter wrt)
        {
            wrt.Print("   <p>");

            // The flush is unconditional, so the sync parameter triggers it whatever value it
            // carries.
            _tLogInUse.FlushAndSync();

            _displayBuf.Append("\"T\" message log forced to sync");

            Green(wrt, TEE_MSGLOG_SYNCED);

            wrt.Println("</p>");
        }

        /*
         *  Unknown control - display error
         */
        private void DoUnknownControl(JPrintWriter wrt, string ctl, string[] opts)
        {
            wrt.Print("   <p>");

            StringBuilder        buf              = new StringBuilder();

            // The name and values come from the request and are HTML-encoded here, because the
            // colour helpers insert text unchanged; a name such as <b> appears as &lt;b&gt;.
            buf.Append("ERROR: Unknown Control (").Append(System.Net.WebUtility.HtmlEncode(ctl)).Append(")");

            if (opts.Length > 0)
            {
                buf.Append(" with Options:<ul>");

                for (int i = 0; i < opts.Length; i++)
                {
                    // Each value is listed with its index, for example [0] = "x" followed by a
                    // line break.
                    buf.Append('[').Append(i).Append("] = \"").Append(System.Net.WebUtility.HtmlEncode(opts[i])).Append("\"<br/>");
                }

                buf.Append("</ul>");
            }

            Red(wrt, buf.ToString());

            wrt.Println("</p>");
        }

        private void ProcessGetWsdl()
        {
            // The request URL becomes the SOAP address written into the WSDL, so the served WSDL
            // points back at the endpoint that was asked for it.
            StringBuilder       soapAddress   = JHttpUtils.GetRequestURL(_origReq);


            string                  body      = GetTeeControlWsdl(soapAddress);


            TeeDriver.BuildResponse(body, CT_TEXT_XML, _origResp);
        }

        private string GetTeeControlWsdl(StringBuilder soapAddress)
        {
            string              ret;
            

            // The template is loaded relative to this object's type; a missing resource throws
            // SystemException rather than returning an empty WSDL.
            JInputStream        wsIn          = Resources.GetResourceAsStream(TEE_CONTROL_WSDL, this.GetType());

            if (wsIn == null)
            {
                throw new System.SystemException("Cannot find resource " + Support.ToString(TEE_CONTROL_WSDL));
            }

            StringBuilder       buf               = new StringBuilder();

            JInputStreamReader  rIn               = new JInputStreamReader(wsIn);

            // Characters are read in 2048-char chunks until Read returns -1, and each pass appends
            // only the count actually read.
            int                 SZ                = 2048;
            char[]              chs               = new char[SZ];
            int                 count;

            try
            {
                while ((count = rIn.Read(chs, 0, SZ)) != -1)
                {
                    buf.Append(chs, 0, count);
                }

                // JMessageFormat.Format fills placeholder index 0 of the template with the SOAP
                // address; any read or format error is rethrown as SystemException naming the
                // resource.
                ret                             =  JMessageFormat.Format(buf.ToString(), new object[] {soapAddress.ToString()});
            }
            catch (System.Exception resIOEx)
            {
                throw new System.SystemException("Error reading resource " + Support.ToString(TEE_CONTROL_WSDL) + " - " + Support.ToString(resIOEx));
            }

            rIn.Close();

            wsIn.Close();

            return ret;
        }

        /// <summary>
        /// Green, Orange and Red wrap a message in a font element of a fixed colour for OK, warning
        /// and error lines; the message goes in as given, so callers must encode any request data
        /// first.
        /// </summary>
        private void Green(JPrintWriter wrt, string msg)
        {
            wrt.Print("<font color=\"#33CC33\">" + Support.ToString(msg) + "</font>");
        }

        private void Orange(JPrintWriter wrt, string msg)
        {
            wrt.Print("<font color=\"#FF9900\">" + Support.ToString(msg) + "</font>");
        }

        private void Red(JPrintWriter wrt, string msg)
        {
            wrt.Print("<font color=\"#FF0000\">" + Support.ToString(msg) + "</font>");
        }



        /**
         *  Return the request as a request for the target.
         *  If NULL is returned, the caller should use the
         *  original.
         */
        public virtual IJHttpServletRequest GetRequestForTarget()
        {
            return null;
        }


        /**
         *  Return the request body as a byte-stream for forwarding to the
         *  the target.  If NULL is returned, the caller should use the
         *  original.
         */
        public virtual System.Byte[] GetRequestBytesForTarget()
        {
            return null;
        }


        /*
         *  Get the local response, the response that the forwarder
         *  will send to the original client.
         */
        public virtual IJHttpServletResponse GetResponseForTarget()
        {
            return null;
        }


        /**
         *  Predicate for whether the forwarder must
         *  return the response immediately upon calling
         *  MustProcessResponse().
         */
        public virtual bool MustReturnNow()
        {
            // Returns true because ProcessRequest writes the complete control reply itself.
            return true;
        }


        /**
         *  Predicate for whether the processor needs to
         *  be called with the target's response body (which
         *  the forwarder has to build for it).
         */
        public virtual bool MustProcessResponse()
        {
            // No target response is requested, and the ProcessResponse overloads and
            // ProcessAfterResponse below do nothing.
            return false;
        }


        /**
         *  Predicate for whether the processor wants to be call
         *  after the response has been sent back to the origin,
         *  but will not get a return value from it, i.e., fire
         *  and forget.
         */
        public virtual bool MustProcessAfterResponse()
        {
            return false;
        }


        /**
         *  Called after the original response has been sent
         */
        public virtual void ProcessResponse()
        {
        }


        /**
         *  Same as above, except that if the forwarder has a body
         *  that the processor could use, it will be in the parameter.
         */
        public virtual void ProcessResponse(System.Byte[] alternateRespBytes)
        {
        }


        /**
         *  Called after the forwarding has taken place
         */
        public virtual void ProcessAfterResponse()
        {
        }


        /**
         * Flush and Close the output stream of the original response.
         */
        public virtual void FlushAndCloseOriginalResponse()
        {
            // Pushes any buffered output of the original response to the client through
            // FlushBuffer.
            _origResp.FlushBuffer();
        }


        /**
         *  Get/Clear a message (String) to be displayed
         *  by the underlying monitor form (or whatever). String
         *  should be clearly identifable with the processor.
         *  Null return if a message is not available.
         */
        public   virtual string GetAndClearDisplayMsg()
        {

            string  ret             = null;

            // An empty buffer yields null rather than an empty string; otherwise the text is
            // returned and the buffer is reset by setting Length to 0, so each note is delivered
            // once. Example: after a power-off and then a sync, one call returns both notes run
            // together and the next call returns null.
            if (_displayBuf.Length > 0)
            {
                ret                 = _displayBuf.ToString();

                _displayBuf.Length = 0;
            }

            return ret;
        }
    }
}
