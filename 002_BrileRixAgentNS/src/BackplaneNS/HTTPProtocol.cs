/*
 * Implements the backplane's protocol handler for WSDL HTTP bindings. It supplies per-operation
 * answers such as the runtime URL, dispatch key, input body part and response MIME type, and it
 * validates HTTP bindings while configuration is read. After a call it turns an HTTP response into
 * a fault or output phase and stores a small "response manifest" XML document in the context. A
 * single instance is built by the static initializer and registers itself through AddProtocol, and
 * the other backplane code reaches it through GetInstance.
 */
using System;
using System.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Protocol.Mime;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Wsutility.Messaging.Transports.Http;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using Support = BrileRix.Framework.Support;
using MimeTypeFormatException = BrileRix.Protocol.Mime.MimeTypeFormatException;
using ErrorList = BrileRix.Xmlaccess.Utils.ErrorList;
using Message = BrileRix.Wsutility.Wsdl.Message;
using XmlNodeMappings = BrileRix.System_Mappings.Xml_Mappings.XmlNode;
using XmlDocumentMappings = BrileRix.System_Mappings.Xml_Mappings.XmlDocument;

namespace BrileRix.AgentNS.BackplaneNS
{
    using DOM = BrileRix.Xmlaccess.Xml.DOM;
   /// <summary>
   /// Most operation-level methods cast the OperationExtension to HTTPOperation, so they assume the
   /// binding already passed Matches or CheckBinding; any other extension type throws
   /// InvalidCastException.
   /// </summary>
   public class HTTPProtocol:Protocol
   {
      /// <summary>
      /// Private so that the static Instance field is the only object; building it registers the
      /// handler with the Protocol base through AddProtocol.
      /// </summary>
      private HTTPProtocol()
      {
         AddProtocol(this);
      }

      internal static HTTPProtocol GetInstance()
      {
         return Instance;
      }

      /// <summary>
      /// Each runtime URL gets its own group object, bound back to this handler.
      /// </summary>
      public override ProtocolGroup NewGroup(string runtimeURL)
      {
         return new HTTPProtocolGroup(this, runtimeURL);
      }

      public override string GetName()
      {
         return "HTTP";
      }

      public override string GetRuntimeURL(UserWebService ws, OperationExtension opExt)
      {
         HTTPOperation op = (HTTPOperation)opExt;
         return Support.ToString(ws.GetRuntimeURL()) + Support.ToString(op.GetLocation());
      }

      /// <summary>
      /// The key is derived by the service from the operation's location alone, so two operations
      /// with the same location produce the same key.
      /// </summary>
      public override string GetDispatchKey(UserWebService ws, OperationExtension opExt)
      {
         HTTPOperation op = (HTTPOperation)opExt;
         return ws.GetDispatchKey(op.GetLocation());
      }

      /// <summary>
      /// HTTP operations are handled as document style, so the answers from here through
      /// OpIsInputBodyEncoded are fixed: no runtime namespace, one body part, no SOAPAction and no
      /// encoding.
      /// </summary>
      public override bool OpIsRpc(OperationExtension opExt)
      {
         return false;
      }

      public override string OpGetRuntimeNS(OperationExtension opExt)
      {
         return "";
      }

      /// <summary>
      /// Only index 0 can return a part, and only when the input phase holds exactly one content
      /// item of kind MimeXML; URL-encoded, MIME or multiple contents give null.
      /// </summary>
      public override Part OpGetInputBodyPart(OperationExtension opExt, int partNum)
      {
         if (partNum >= 1)
         {
            return null;
         }

         HTTPOperation op = (HTTPOperation)opExt;
         HTTPPhase iphase = op.GetInputPhase();
         if (iphase != null)
         {
            IJCollection contents = iphase.GetContents();
            if (contents.Size() == 1)
            {
               HTTPPhaseContent phaseContent = (HTTPPhaseContent)contents.Iterator().Next();
               if (phaseContent is MimeXML)
               {
                  return ((MimeXML)phaseContent).GetPart();
               }
            }
         }

         return null;
      }

      public override int OpGetBodyPartsSize(OperationExtension opExt)
      {
         return 1;
      }

      public override string OpGetSOAPAction(OperationExtension opExt)
      {
         return null;
      }

      public override bool OpIsInputBodyEncoded(OperationExtension opExt)
      {
         return false;
      }

      /// <summary>
      /// Prefers the part's element QName and falls back to its type QName; it yields "" when there
      /// is no XML body part or when the part has neither.
      /// </summary>
      public override string OpGetFirstPartRTName(OperationExtension opExt)
      {
         Part p = OpGetInputBodyPart(opExt, 0);
         if (p != null)
         {
            QName qn = p.GetElement();
            if (qn == null)
            {
               qn = p.getType();
            }

            if (qn != null)
            {
               return qn.ToString();
            }
         }

         return "";
      }

      public override string AddrGetLocation(AddressExtension addrExt)
      {
         HTTPAddress addr = (HTTPAddress)addrExt;
         return addr.GetLocation();
      }

      /// <summary>
      /// Same concatenation as GetRuntimeURL, but with a caller-supplied base location in place of
      /// the service URL.
      /// </summary>
      public override string OpGetLocation(string location, OperationExtension opExt)
      {
         HTTPOperation op = (HTTPOperation)opExt;
         return Support.ToString(location) + Support.ToString(op.GetLocation());
      }

      /// <summary>
      /// Starts from RESP_OUTPUT and switches to RESP_FAULT for any HTTP status from 400 to 599,
      /// e.g. 404 or 503 is a fault while 302 stays output; non-HTTP responses add no manifest and
      /// return output.
      /// </summary>
      public override int GetResponsePhase(Context ctx)
      {
         int retval = RESP_OUTPUT;
         ResponseMessage response = ctx.GetResponseMessage();
         if (response is HttpResponseMessage)
         {
            HttpResponseMessage httpResponse = (HttpResponseMessage)response;
            int status = httpResponse.GetHttpStatusCode();
            if (status >= 400 && status <= 599)
            {
               retval = RESP_FAULT;
            }

            //Create response data
            XmlDocument doc = DocumentInstanceFactory.NewDocument();
            XmlElement rmf = DOM.CreateElementWithNamespaceDecl(doc, RESP_MNFST_NS, RESP_MNFST_PREFIX, RESP_MNFST_TAG);
            XmlNodeMappings.appendChild(doc, rmf);
            XmlElement tag = XmlDocumentMappings.createElementNS(doc, RESP_MNFST_NS, RESP_MNFST_STATUS);
            XmlNodeMappings.appendChild(tag, doc.CreateTextNode(JInteger.ToString(status)));
            XmlNodeMappings.appendChild(rmf, tag);
            MimeType mimeType = response.GetMediaType();
            // When the response has no media type, the manifest reports text/xml.
            String type = "text/xml";
            if (mimeType != null)
            {
               type = mimeType.ToString();
            }

            tag = XmlDocumentMappings.createElementNS(doc, RESP_MNFST_NS, RESP_MNFST_TYPE);
            XmlNodeMappings.appendChild(tag, doc.CreateTextNode(type));
            XmlNodeMappings.appendChild(rmf, tag);
            tag = XmlDocumentMappings.createElementNS(doc, RESP_MNFST_NS, RESP_MNFST_LENGTH);
            XmlNodeMappings.appendChild(tag, doc.CreateTextNode(JInteger.ToString(httpResponse.GetContentLength())));
            XmlNodeMappings.appendChild(rmf, tag);
            // Stored under the key "responseManifest" so later processing of this context can read
            // status, type and length without the raw response.
            ctx.Add(RESP_MNFST_DOCNAME, DocumentInstanceFactory.Create(doc, false));
         }

         return retval;
      }

      public override bool Matches(Binding binding)
      {
         BindingExtension ext = binding.GetExtension();
         return ext is HTTPBinding;
      }

      /// <summary>
      /// Reports every problem it finds through conf.ReportError instead of stopping at the first,
      /// then returns false if any check failed; only a non-HTTP binding ends the check early.
      /// </summary>
      public override bool CheckBinding(Digester conf, string wsName, XmlElement elm, Binding binding)
      {
         bool valid = true;
         BindingExtension ext = binding.GetExtension();
         if (!(ext is HTTPBinding))
         {
            conf.ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr,
                             "not-http-binding", wsName, binding.GetName(),
                             ext.GetType().FullName);
            return false;
         }

         HTTPBinding http = (HTTPBinding)ext;
         IJIterator iter1 = http.GetOperations().Iterator();
         while (iter1.HasNext())
         {
            HTTPOperation op = (HTTPOperation)iter1.Next();
            // Only the verbs "POST" and "GET" are accepted, compared case-sensitively, so "post"
            // is reported as an error.
            if (!op.GetVerb().Equals("POST") && !op.GetVerb().Equals("GET"))
            {
               conf.ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr,
                                "http-not-post", wsName, binding.GetName(),
                                op.GetOperation().GetName(), op.GetVerb());
               valid = false;
            }

            // Phases are still checked after a bad verb, so one pass lists all errors of the
            // operation.
            IJIterator iter2 = op.GetPhases().Iterator();
            while (iter2.HasNext())
            {
               HTTPPhase phase = (HTTPPhase)iter2.Next();
               if (!CheckHTTPPhase(conf, wsName, elm, op, phase))
               {
                  valid = false;
               }
            }
         }

         return valid;
      }

      /// <summary>
      /// Checks one phase's contents: exactly one item for input, an XML body backed by a single
      /// element part, and URL encoding only on input; output phases are treated more leniently.
      /// </summary>
      private bool CheckHTTPPhase(Digester conf, string wsName, XmlElement elm,
                                  HTTPOperation op, HTTPPhase phase)
      {
         IJCollection contents = phase.GetContents();
         BrileRix.Wsutility.Wsdl.Phase.Type type = phase.GetPhase().getType();
         bool valid = true;
         bool urlEncoded = false;
         // An empty phase is an error for input and output alike.
         if (contents.Size() == 0)
         {
            conf.ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr,
                             "http-no-content", wsName, type.ToString(), op.GetOperation().GetName());
            valid = false;
         }
         else
         {
            // Several content items are rejected only for input; an output phase with several
            // items passes with no further checks.
            if (contents.Size() > 1)
            {
               if (type == BrileRix.Wsutility.Wsdl.Phase.Type.INPUT)
               {
                  conf.ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr,
                                   "http-multiple-content", wsName, type.ToString(), op.GetOperation().GetName());
                  valid = false;
               }
            }
            else
            {
               HTTPPhaseContent content = (HTTPPhaseContent)contents.Iterator().Next();
               if (content is HTTPURLEncoded)
               {
                  urlEncoded = true;
               }
               else if (content is MimeXML)
               {
                  // An XML body must map to a message with exactly one part, and that part must be
                  // declared by element, not by type.
                  Message msg = phase.GetPhase().GetMessage();
                  IJCollection parts = msg.GetParts();
                  if (parts.Size() == 0)
                  {
                     conf.ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr,
                                      "http-msg-no-parts", wsName, type.ToString(), op.GetOperation().GetName(),
                                      msg.GetName());
                     valid = false;
                  }
                  else if (parts.Size() > 1)
                  {
                     conf.ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr,
                                      "http-msg-multiple-parts", wsName, type.ToString(), op.GetOperation().GetName(),
                                      msg.GetName());
                     valid = false;
                  }
                  else
                  {
                     Part p = (Part)parts.Iterator().Next();
                     if (p.GetElement() == null)
                     {
                        conf.ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr,
                                         "http-msg-not-element", wsName, type.ToString(), op.GetOperation().GetName(),
                                         msg.GetName());
                        valid = false;
                     }
                  }
               }
               else if (content is MimeContent)
               {
                  MimeContent mc = (MimeContent)content;
                  // A MIME content whose type is the form-encoded type counts as URL-encoded; any
                  // other MIME type is accepted as is.
                  if (APP_FORM_ENCODED.Equals(mc.getType()))
                  {
                     urlEncoded = true;
                  }
               }
               else if (type == BrileRix.Wsutility.Wsdl.Phase.Type.INPUT)
               {
                  conf.ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr,
                                   "http-bad-content", wsName, type.ToString(), op.GetOperation().GetName(),
                                   content.GetElementName());
                  valid = false;
               }

               // URL encoding describes request parameters, so it is rejected on any phase other
               // than input.
               if (urlEncoded)
               {
                  if (type != BrileRix.Wsutility.Wsdl.Phase.Type.INPUT)
                  {
                     conf.ReportError(AgentConfig_Constants.ERROR, elm, null, TxtMgr,
                                      "http-encoded-not-input", wsName, type.ToString(), op.GetOperation().GetName(),
                                      content.GetElementName());
                     valid = false;
                  }
               }
            }
         }

         return valid;
      }

      internal static bool IsURLEncoded(HTTPOperation op)
      {
         IJIterator iter = op.GetPhases().Iterator();
         while (iter.HasNext())
         {
            HTTPPhase phase = (HTTPPhase)iter.Next();
            if (phase.GetPhase().getType() == BrileRix.Wsutility.Wsdl.Phase.Type.INPUT)
            {
               IJCollection contents = phase.GetContents();
               if (contents.Size() == 1)
               {
                  // A single input content counts as URL-encoded either as an explicit
                  // HTTPURLEncoded item or as MIME content declared as the form-encoded type.
                  HTTPPhaseContent content = (HTTPPhaseContent)contents.Iterator().Next();
                  if (content is HTTPURLEncoded)
                  {
                     return true;
                  }

                  if (content is MimeContent)
                  {
                     MimeContent mime = (MimeContent)content;
                     if (mime.getType().Equals(APP_FORM_ENCODED))
                     {
                        return true;
                     }
                  }
               }
            }

            return false;
         }

         return false;
      }

      /// <summary>
      /// Uses the first output phase only and maps its first content item to a MIME type:
      /// URL-encoded gives the form type, MIME content gives its declared type, and XML or unknown
      /// kinds give text/xml. Every failure path is reported and ends in the text/xml default, so
      /// callers always get a MimeType back.
      /// </summary>
      internal static MimeType GetResponseType(AgentConfig conf, UserWebService ws,
                                               HTTPOperation op)
      {
         String strType = null;
         HTTPPhaseContent phaseContent = null;
         IJIterator iter = op.GetPhases().Iterator();
         while (iter.HasNext())
         {
            HTTPPhase phase = (HTTPPhase)iter.Next();
            if (phase.GetPhase().getType() == BrileRix.Wsutility.Wsdl.Phase.Type.OUTPUT)
            {
               IJCollection contents = phase.GetContents();
               // An empty output phase leaves phaseContent null, which is then reported as a
               // missing phase.
               if (contents.Size() < 1)
               {
                  break;
               }

               phaseContent = (HTTPPhaseContent)contents.Iterator().Next();
               if (phaseContent is HTTPURLEncoded)
               {
                  strType = APP_FORM_ENCODED;
               }
               else if (phaseContent is MimeContent)
               {
                  MimeContent mime = (MimeContent)phaseContent;
                  strType = mime.getType();
               }
               else if (phaseContent is MimeXML)
               {
                  strType = "text/xml";
               }
               else
               {
                  strType = "text/xml";
                  conf.ReportError(AgentConfig_Constants.ERROR, null, null, TxtMgr,
                                   "http-bad-content", ws.GetName(),
                                   phase.GetPhase().getType(), op.GetOperation().GetName(),
                                   phaseContent.GetElementName());
               }

               break;
            }
         }

         if (phaseContent != null)
         {
            try
            {
               // A declared type such as "image/png" is parsed here; a malformed string is
               // reported and the method falls through to the text/xml default.
               return new MimeType(strType);
            }
            catch (MimeTypeFormatException e)
            {
               conf.ReportError(AgentConfig_Constants.ERROR, null, e, TxtMgr,
                                "http-content-mime-error",
                                ws.GetName(), BrileRix.Wsutility.Wsdl.Phase.Type.OUTPUT, op.GetOperation().GetName(),
                                phaseContent.GetElementName(), strType);
            }
         }
         else
         {
            conf.ReportError(AgentConfig_Constants.ERROR, null, null, TxtMgr,
                             "http-phase-missing", ws.GetName(), BrileRix.Wsutility.Wsdl.Phase.Type.OUTPUT,
                             op.GetOperation().GetName());
         }

         // Reached for a missing phase or an unparsable type; text/xml is expected to parse, so a
         // failure here is raised as InvalidOperationException instead of being reported.
         try
         {
            return new MimeType("text/xml");
         }
         catch (MimeTypeFormatException)
         {
            throw new InvalidOperationException("Couldn't create MimeType for text/xml");
         }
      }

      /// <summary>
      /// Matched against MIME content types in CheckHTTPPhase, IsURLEncoded and GetResponseType.
      /// </summary>
      private const string APP_FORM_ENCODED = "application/x-www-form-urlencoded";

      /// <summary>
      /// Namespace and names of the response manifest built in GetResponsePhase.
      /// </summary>
      private const string RESP_MNFST_NS = "http://namespace.brilerix.com/amf";
      private const string RESP_MNFST_PREFIX = "ap";
      /// <summary>
      /// RESP_MNFST_DOCNAME is the context key and RESP_MNFST_TAG the root element name; they share
      /// the same text but are used in different places.
      /// </summary>
      private const string RESP_MNFST_DOCNAME = "responseManifest";
      private const string RESP_MNFST_TAG = "responseManifest";
      /// <summary>
      /// The child names already carry the "ap:" prefix, matching RESP_MNFST_PREFIX, so
      /// createElementNS produces qualified children in the manifest namespace.
      /// </summary>
      private const string RESP_MNFST_STATUS = "ap:status";
      private const string RESP_MNFST_TYPE = "ap:contentType";
      private const string RESP_MNFST_LENGTH = "ap:contentLength";

      internal static readonly string CLASS_NAME = "com.brilerix.agent.backplane" + ".HTTPProtocol";
      internal static readonly Logger Logger = Logger.GetLogger(CLASS_NAME);
      /// <summary>
      /// Message catalog that resolves the error keys passed to ReportError, such as
      /// "http-no-content".
      /// </summary>
      private static readonly TextManager TxtMgr = Package.Errors;
      /// <summary>
      /// Declared after Logger and TxtMgr because static initializers run in textual order, so
      /// those fields are already set when the constructor runs AddProtocol.
      /// </summary>
      private static readonly HTTPProtocol Instance = new HTTPProtocol();
   }
}
