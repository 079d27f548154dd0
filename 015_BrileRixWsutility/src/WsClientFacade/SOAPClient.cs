using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Text;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Protocol;
using BrileRix.Util;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using System.Xml;
using Math = System.Math;
using Object=System.Object;
using String=BrileRix.System_Mappings.String;

namespace BrileRix.Wsutility.WsClientFacade
{
	/**
	*  SOAPClient is a class that is used to call endpoints in SOAP-based environments
	*/

	public class SOAPClient
	{
		private const System.String PACKAGE_NAME = "com.brilerix.agent.util";

		private const System.String SLASH_MGMT = "/management",
			PROTECTED = "/protected";

		/// <summary>
		/// PACKAGE_NAME has no trailing dot, so the logger name is the package text run straight
		/// into "SOAPClient".
		/// </summary>
		private static readonly System.String CLASS_NAME = PACKAGE_NAME + "SOAPClient";
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);

		/// <summary>
		/// The static constructor builds the fixed login and ping envelopes once per process; both
		/// are parsed lazily per instance by SimpleLogin and PingAgent.
		/// </summary>
		static SOAPClient()
		{
			SOAPCreator newCreator = new SOAPCreator();
			newCreator.SoapHeader();
			newCreator.BeginElement("ap:simpleLogin");
			newCreator.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
			newCreator.SoapTrailer();
			SIMPLE_LOGIN_MSG = newCreator.ToString();
            // Reset is required before the second envelope, otherwise the ping text would be
            // appended after the complete login envelope.
            newCreator.Reset();

            newCreator.SoapHeader();
            newCreator.BeginElement("ap:pingAgent");
            newCreator.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
            newCreator.SoapTrailer();
            PING_MSG = newCreator.ToString();
		}

		/// <summary>
		/// These fields are assigned only by the static constructor above, so they are set before
		/// any instance method reads them.
		/// </summary>
		private static readonly System.String SIMPLE_LOGIN_MSG;
		private static readonly System.String PING_MSG;

		/// <summary>
		/// Cached per instance after the first login or ping, so each message text is parsed at
		/// most once per client.
		/// </summary>
		private XmlNode SimpleLoginNode;
        private XmlNode PingAgentNode;

		private WSEndpoint M_dest;
		private WSEndpoint M_protectedDest;
		/// <summary>
		/// Holds the response of the most recent send; several call paths clear it afterwards, so
		/// GetResponseAttachments only sees it after the paths that keep it.
		/// </summary>
		private WSMessage M_lastResponse;
		private bool M_isLocal;
		private System.String M_targetName;

		/**
		*  @param service    URL of the target service
		*  @param soapAction    SOAP action to be taken
		*/

		public SOAPClient(JUrl service, System.String soapAction)
		{
			Logger.Log(Level.FINE, "Creating a new SOAPClient for URI(" + service + ")");
			JUri uri;
			try
			{
				// A malformed service URL surfaces to callers as ArgumentException, not
				// UriFormatException.
				uri = UriBuilderSupport.NewJUri(service);
			}
			catch (System.UriFormatException e)
			{
				throw new System.ArgumentException();
			}

				    M_dest=GetDest(uri,soapAction);
                    // The protected endpoint is derived from the same URI and SOAP action; login
                    // and ping go there rather than to M_dest.
                    M_protectedDest = GetDest(GetProtectedURI(uri), soapAction);
		    		M_targetName=service.ToString();
		}

		/**
		*  Use this constructor if you already have a WSClient Endpoint
		*  @param ep    Endpoint that describes the targeted service
		*/

		public SOAPClient(WSEndpoint ep, bool isLocal, System.String targetName)
		{
			Logger.Log(Level.FINE, "Creating a new SOAPClient for Destination {0}", ep.ToString());
			M_dest = ep;
			// With a ready endpoint no protected destination exists, so SimpleLogin and PingAgent
			// pass a null endpoint to the session on clients built this way.
			M_protectedDest = null;
			M_isLocal = isLocal;
			// A null target name is stored as an empty string, so GetTargetName never returns null
			// for this constructor.
			M_targetName=targetName==null?"":targetName;
		}

		//	This method returns a 'valid' top-level node that points to SOAP message body or ESB Message body

		internal static XmlNode StringToNode(System.String input)
		{
			try
			{
				DocumentInstance document = DocumentInstanceFactory.Create(input, false);
				//: changed to provide faster access to the XML document
				return document.GetDOM().DocumentElement;
			}
			catch (System.Exception e)
			{
				// Any parse failure is wrapped with code 0 and the offending text attached as
				// error information.
				SOAPBrokerException exc = new SOAPBrokerException(e, SOAPBrokerException.REQUEST_DOCUMENT_ERROR);
				exc.SetErrorInformation(input);
				throw exc;
			}
		}

		//	This method returns a 'valid' top-level node that points to SOAP message body or ESB Message body

		internal static XmlNode BytesToNode(byte[] input)
		{
			try
			{
				DocumentInstance document = DocumentInstanceFactory.Create(input, false);
				//: changed to provide faster access to the XML document
				return document.GetDOM().DocumentElement;
			}
			catch (System.Exception e)
			{
				SOAPBrokerException exc = new SOAPBrokerException(e, SOAPBrokerException.REQUEST_DOCUMENT_ERROR);
				// The raw bytes are turned back into text only for the error report.
				exc.SetErrorInformation(StringSupport.CreateString(input));
				throw exc;
			}
		}

		/**
		*  @param session    Session object that is to be used for the transmission
		*  @param input       SOAP message body to be sent
		*/

		public virtual DocumentInstance Call(Session session, DocumentInstance input)
		{
			return Call(session, input.GetDOM().DocumentElement, null);
		}

		/**
		*  @param session    Session object that is to be used for the transmission
		*  @param input       SOAP message body to be sent
		*  @param attachments  The SOAP Attachments to be sent
		*/

		public virtual DocumentInstance Call(Session session, DocumentInstance input, Attachments attachments)
		{
			return Call(session, input.GetDOM().DocumentElement, attachments);
		}

		/**
		*  We need a 'clean' non-namespace-processing parse of the SOAP response
		*  So, we will use a non-namespace-processing and non-validating W4 unit to parse the Response Envelope and give
		*  response back to client as a String
		*
		*  @param session    Session object that is to be used for the transmission
		*  @param input       SOAP message body to be sent
		*  @param attachments  The SOAP Attachments to be sent
		*/

		public virtual System.String CallRaw(Session session, DocumentInstance input, Attachments attachments)
		{
			return CallRaw(session, input.GetDOM().DocumentElement, attachments);
		}

		/**
		*  This method is used to create a SOAP Message based on the destination associated with the SOAPClient
		*  @param session    Session object that is to be used for the transmission
		*  @return    new message for the SOAP Endpoint
		*/

		public virtual WSMessage CreateMessage(Session session)
		{
			return GetSender(session, M_dest).CreateMessage();
		}

		/**
		*  This method will make the actual SOAP call. For one-way asynchronous operations this method
		*  returns immediately. For request-response operations the calling thread blocks until
		*  the response is received. The response message may or may not be of SOAP-type.
		*  Message may contain SOAP attachments and a limited number of named attributes that describe the
		*  message in a transport-independent manner.
		*  @param session    Session object that is to be used for the transmission
		*  @param request    Message object representing the call params and call properties
		*  @return    Message    Object representing call reply, exceptions and reply properties
		*/

		public virtual WSMessage Call(Session session, WSMessage request)
		{
			WSMessage RetMessage;
			WSSender sender = request.GetSender();
			// The one-way decision comes from the client's destination, not from the endpoint the
			// request's own sender targets.
			RetMessage = DoSend(sender, request, IsOpOneWay());
			// The response is still returned, but its attachments are no longer reachable through
			// GetResponseAttachments.
			M_lastResponse = null;
			return RetMessage;
		}

		/**
		*  @param session    Session object that is to be used for the transmission
		*  @param input   SOAP message body to send
		*  @return    DocumentInstance object
		*/

		public virtual DocumentInstance Call(Session session, XmlNode input)
		{
			WSSender sender = GetSender(session, M_dest);
			WSMessage message = sender.CreateMessage();
			message.SetContentNode(input);
			return DoSend(sender, message, IsOpOneWay()).GetContentDocument();
		}

		/**
		*  @param session    Session object that is to be used for the transmission
		*  @param input   SOAP message body to send
		*  @param attachments    SOAP Attachments to be sent
		*  @return    DocumentInstance object
		*/

		public virtual DocumentInstance Call(Session session, XmlNode input, Attachments attachments)
		{
			WSSender sender = GetSender(session, M_dest);
			WSMessage message = sender.CreateMessage();
			message.SetContentNode(input);
			message.SetAttachments(attachments);
			return DoSend(sender, message, IsOpOneWay()).GetContentDocument();
		}

		/**
		*  We need a 'clean' non-namespace-processing parse of the SOAP response
		*  So, we will use a non-namespace-processing and non-validating W4 unit to parse the Response Envelope and give
		*  response back to client as a String
		*
		*  @param session    Session object that is to be used for the transmission
		*  @param input   SOAP message body to send
		*  @param attachments    SOAP Attachments to be sent
		*  @return    String object
		*/

		public virtual System.String CallRaw(Session session, XmlNode input, Attachments attachments)
		{
			WSSender sender = GetSender(session, M_dest);
			WSMessage message = sender.CreateMessage();
			message.SetContentNode(input);
			message.SetAttachments(attachments);
			// Returns the response as text instead of a parsed document, for callers that need the
			// envelope without namespace processing.
			return DoSend(sender, message, IsOpOneWay()).GetContentString();
		}

		/**
		*  @param session    Session object that is to be used for the transmission
		*  @param input   SOAP message body to send
		*  @return    DocumentInstance object
		*/

		public virtual DocumentInstance Call(Session session, System.String input)
		{
			WSSender sender = GetSender(session, M_dest);
			WSMessage message = sender.CreateMessage();
			message.SetContentNode(StringToNode(input));
			WSMessage response = DoSend(sender, message, IsOpOneWay());
			M_lastResponse = null;
			return response.GetContentDocument();
		}

		/**
		*  @param session    Session object that is to be used for the transmission
		*  @param input   SOAP message body to send
		*  @param attachments    SOAP Attachments to be sent
		*  @return    DocumentInstance Object
		*/

		public virtual DocumentInstance Call(Session session, System.String input, Attachments attachments)
		{
			WSSender sender = GetSender(session, M_dest);
			WSMessage message = sender.CreateMessage();
			message.SetContentNode(StringToNode(input));
			message.SetAttachments(attachments);
			return DoSend(sender, message, IsOpOneWay()).GetContentDocument();
		}

		//	This method will create a SOAP message from string of pre-defined message to inform protocol-specific MessageFactory
		//	a login event is being processed for a client

		public virtual DocumentInstance SimpleLogin(Session session)
		{
			if (SimpleLoginNode == null)
			{
				SimpleLoginNode = StringToNode(SIMPLE_LOGIN_MSG);
			}
			WSSender sender = GetSender(session, M_protectedDest);
			WSMessage message = sender.CreateMessage();
			message.SetContentNode(SimpleLoginNode);
			// Login is always sent as request-response, so an empty reply raises error code 3 even
			// if the destination is one-way.
			return DoSend(sender, message, false).GetContentDocument();
		}

		//	This method will create a SOAP message from string of pre-defined message to
		//	ping the agent through the protected destination
		public virtual DocumentInstance PingAgent(Session session)
		{
            if (PingAgentNode == null)
            {
                PingAgentNode = StringToNode(PING_MSG);
            }
            WSSender sender = GetSender(session, M_protectedDest);
            WSMessage message = sender.CreateMessage();
            message.SetContentNode(PingAgentNode);
            // Like login, ping always expects a reply regardless of the destination's operation
            // type.
            return DoSend(sender, message, false).GetContentDocument();
		}

		/**
		*  This method calls the SOAP/ESB Service as a one-way operation; the calling thread does not wait for a reply.
		*  @param session    Session object that is to be used for the transmission
		*  @param input    SOAP message body to send
		*  @return     in-only operation has no return value
		*/

		public virtual void CallOneWay(Session session, byte[] input)
		{
			WSSender sender = GetSender(session, M_dest);
			WSMessage message = sender.CreateMessage();
			message.SetContentBytes(input, "UTF-8");
			// Forced one-way: an empty reply is accepted, though saved errors from the response
			// still throw.
			DoSend(sender, message, true);
			M_lastResponse = null;
		}

		/**
		*  This method calls the SOAP/ESB Service as a one-way operation; the calling thread does not wait for a reply.
		*  @param session    Session object that is to be used for the transmission
		*  @param input    SOAP message body to send
		*  @param attachments    SOAP Attachments to be sent
		*  @return    in-only operation has no return value
		*/

		public virtual void CallOneWay(Session session, byte[] input, Attachments attachments)
		{
			WSSender sender = GetSender(session, M_dest);
			WSMessage message = sender.CreateMessage();
			message.SetContentBytes(input, "UTF-8");
			message.SetAttachments(attachments);
			DoSend(sender, message, true);
			M_lastResponse = null;
		}

		/**
		*  This method returns the URI string of the target web service.
		*  @return    String representation of the Target URI
		*/

		public virtual System.String GetURI()
		{
			return M_dest.GetLocation();
		}

		/**
		*  This method returns the SOAP Action string
		*  @return  SOAPAction String
		*/

		public virtual System.String GetSOAPAction()
		{
			return M_dest.GetSOAPAction();
		}

		/**
		*  This method returns the attachments that are part of the last response
		*  @return    Attachments
		*/

		public virtual Attachments GetResponseAttachments(Session session)
		{
			// M_lastResponse is null before any send and after Call and CallOneWay paths that
			// reset it; only the XmlNode, attachment and raw Call variants, login and ping leave
			// it set.
			return M_lastResponse.GetAttachments();
		}

		//	One instance if called on client; another one - on agent.

		private WSEndpoint GetDest(JUri service, System.String soapAction)
		{
			try
			{
				return WSClient.CreateEndpoint(service, soapAction);
			}
			catch (TransportException e)
			{
				throw new System.SystemException("Failed to create destination describing service " + service + ": " + e);
			}
		}

		private WSEndpoint GetDest(WSDLDestination dest)
		{
			try
			{
				return WSClient.CreateEndpoint(dest);
			}
			catch (TransportException e)
			{
				throw new System.SystemException("Failed to create destination describing service " + dest + ": " + e);
			}
		}

		private bool IsOpOneWay()
		{
			// Operation type 2 is treated as one-way; every other value means request-response.
			bool oneWay = M_dest.GetOpType() == AbstractEndpoint.OPTYPE_ONE_WAY;
			return oneWay;
		}

		/**
		*  This method converts Uri to a protected Uri
		*  i.e. http://localhost:16080/management/TestInstanceCreation/ws to
		*  http://localhost:16080/protected/management/TestInstanceCreation/ws
		*
		*  @param    uri     Uri that has to be converted to an URI with
		*                   an added protected part
		*  @return    JUri    URI with protected context
		*/

		private JUri GetProtectedURI(JUri uri)
		{
			System.String protectedUrl = uri.ToASCIIString();
			int index;
			try
			{
				// Example: ".../management/X/ws" becomes ".../protected/management/X/ws"; the last
				// "/management" occurrence is used.
				index = protectedUrl.LastIndexOf(SLASH_MGMT);
				if (index != - 1)
				{
					// Skips URLs that already contain "/protected/management", so applying this
					// twice does not add a second prefix.
					if (protectedUrl.LastIndexOf(PROTECTED + SLASH_MGMT) == -1)
					{
						protectedUrl = protectedUrl.Substring(0, index) +
							PROTECTED +
							(protectedUrl.Length > index ?String.substring(protectedUrl, index):"");
					}
				}
				return new JUri(protectedUrl);
			}
			catch (System.Exception e)
			{
				Logger.Log(Level.SEVERE, "Failed to build the protected URI", e);
				// Any failure building the protected URI is logged and rethrown as SystemException
				// with the URL text.
				throw new System.SystemException("Failed to build the protected URI " + protectedUrl + " " + e);
			}
		}

		//	Obtains the sender for the given destination from the session

		private WSSender GetSender(Session session, WSEndpoint dest)
		{
			try
			{
				return session.GetSender(dest);
			}
			catch (TransportException e)
			{
				// Transport failures while obtaining a sender map to error code 6, the same code
				// as message reason 5.
				throw new SOAPBrokerException(e, SOAPBrokerException.CANNOT_CONNECT);
			}
		}

		/**
		*  This method is used to exchange synchronous request-response SOAP messages, or one-way messages
		*  @param sender    Helper object to exchange two-way SOAP messages and one-way messages
		*  @param req    Message object representing the call params and call properties
		*  @param oneWay
		*  @return    message    Object representing call reply, exceptions and reply properties
		*/

		private WSMessage DoSend(WSSender sender, WSMessage req, bool oneWay)
		{
			WSMessage response = sender.Send(req);
			// Stored before validation, so a failed send still leaves the response available for
			// attachments.
			M_lastResponse = response;
			try
			{
				// Parsing the content first makes a malformed reply throw here, inside the
				// MessageException mapping below.
				response.GetContentDocument();
				response.ThrowSavedError();
				// Only request-response operations require content; an empty reply maps to error
				// code 3.
				if ((!oneWay && !response.HasContent()))
				{
					throw new SOAPBrokerException(SOAPBrokerException.EMPTY_REPLY);
				}
				return response;
			}
			catch (MessageException e)
			{
				// Maps message failure reasons to broker codes: 11 to a login failure, 5 to 6, 7
				// to 7, 1 to 2, 10 to 1, any other reason to 8.
				switch (e.GetReason())
				{
					case 11:
						throw new SimpleLoginException(e);
					case 5:
						throw new SOAPBrokerException(e, SOAPBrokerException.CANNOT_CONNECT);
					case 7:
						throw new SOAPBrokerException(e, SOAPBrokerException.CONNECTION_RESET);
					case 1:
						throw new SOAPBrokerException(e, SOAPBrokerException.REQUEST_SEND_FAILED);
					case 10:
						throw new SOAPBrokerException(e, SOAPBrokerException.REPLY_DOCUMENT_ERROR);
					default:
						throw new SOAPBrokerException(e, SOAPBrokerException.HTTP_ERROR);
				}
			}
		}

		//
		//  get the service local name
		public virtual System.String GetTargetName()
		{
			return M_targetName;
		}

		public virtual bool IsPortAvailable(Session session)
		{
			//return true for Local Service
			if (M_isLocal)
			{
				return true;
			}
				//Non local service, check if the port is available.
			else
			{
				// Any failure, including a failure to obtain the sender, reports the port as
				// unavailable instead of throwing.
				try
				{
					WSSender sender = GetSender(session, M_dest);
					return sender.IsPortAvailable();
				}
				catch (System.Exception e)
				{
					return false;
				}
			}
		}
	}
}
