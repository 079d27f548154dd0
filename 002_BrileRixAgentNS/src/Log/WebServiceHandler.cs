/*
 * Log handler that wraps each log record's message in a SOAP envelope and sends it one-way to a
 * web service target. Configure must run first. It builds the WebServiceTarget either from an
 * ap:target child or from uri and soapAction children, plus an optional transform applied to the
 * message before sending. Log asks the target for a client and session, composes the message with
 * Compose, transforms it if configured and sends it. Transform and send failures are recorded on
 * the context when one is given, and Log then returns without sending.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using BrileRix.AgentNS.BackplaneNS.Intrinsics;
using BrileRix.AgentNS.Transform;
using BrileRix.Util.Text;
using BrileRix.Wsutility.WsClientFacade;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Utils;
using Xml=BrileRix.Xmlaccess.Xml;
using Exception=System.Exception;

namespace BrileRix.AgentNS.Log
{
	/**
	 * Backplane handler that sends SOAP messages to a web service.
	 */

	public class WebServiceHandler : LogHandler, AgentConfigurable
	{
		#region Constants

		private static TextManager Errors = Package.Errors;
		#endregion
		#region Variables

		private WebServiceTarget M_target;
		private Transform.Transform M_transform;
		/// <summary>
		/// Guards WsComplete so the target's WsComplete runs only once.
		/// </summary>
		private bool M_wsCompleteCalled;
		#endregion
		#region Construction

		public WebServiceHandler() : base()
		{
		}

		#endregion
		#region Composing

		/**
		 * Composes a SOAP message for a given log record.
		 *
		 * @param rec Record being logged.
		 * @return Instance of the message.
		 */

		public virtual XmlDocument Compose(LogRecord rec)
		{
			var doc = DocumentInstanceFactory.NewDocument();
			var env = SOAP.CreateEnvelope(doc);
			SOAP.AddSOAPEncoding(env);
			var body = SOAP.CreateBody(env);
			// The log element gets sender details from the handler's config and destination name,
			// then a message child holding the record's message string.
			var root = Xml.DOM.CreateElementWithNamespaceDecl(doc, "http://namespace.brilerix.com/amf", "ap", "log");
			BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(body, root);
			XMLUtil.AddSenderInformation(GetConfig(), root, GetDestinationName());
			SOAP.CreateString(root, "message", rec.GetMessageString());
			return doc;
		}

		public override String GetHandlerName()
		{
			// Relies on M_target, which Configure sets and clears again when configuration reports
			// errors.
			return M_target.GetSynopsis();
		}

		#endregion
		#region Processing

		/**
		 * Sends a SOAP message to the target server.
		 *
		 * @param rec Record being logged.
		 */

		public override void Log(Context ctx, Action action, LogRecord rec)
		{
			WebServiceClient client;
			HTTPSession session;
			try
			{
				client = M_target.GetWebServiceClient(ctx, action);
				session = M_target.GetSession(ctx, action);
				// This exception is not caught below and leaves Log. Only target exceptions are
				// handled, and they are reported only when both ctx and action are given.
				if (client == null || session == null)
					throw new System.InvalidOperationException(
						"Logging WebServiceHandler was never properly configured");
			}
			catch (WebServiceTarget.WebServiceTargetException wste)
			{
				if (ctx != null && action != null) wste.ReportAsError(ctx, action);
                return;
			}
			var message = DocumentInstanceFactory.Create(Compose(rec), false);
			byte[] buf = null;
			// Without a transformation, the composed document's bytes are sent as they are. With
			// one, the transform's output for the document element is sent instead.
			if ((M_transform == null)) buf = message.GetSource();
			else
			{
				try
				{
					buf = M_transform.Evaluate(null, message.GetDOM().DocumentElement);
				}
				catch (XsltException xe)
				{
					if (ctx != null)
					{
						ctx.SetErrorStatus(action, "Server.LogFailure", xe,
						                   Errors.GetString(M_target.IsLegacy() ? "logging-ws-failure" : "logging-ws-target-failure"),
						                   M_target.GetSynopsis());
					}
					return;
				}
			}
            try
			{
                client.CallOneWay(session, buf);
			}
			catch (SOAPBrokerException e)
			{
				var target = M_target.GetSynopsis();
				String key;
				// The message key depends on whether the target reports itself as legacy. The same
				// choice is made for transform failures above.
				if (M_target.IsLegacy()) key = "logging-ws-failure";
				else key = "logging-ws-target-failure";
				if (ctx != null)
				{
					ctx.SetErrorStatus(action, "Server.LogFailure", 
					                   e, Errors.GetString(key), target);
				}
                return;
			}
		}

		#endregion
		#region Configuration

		/**
         * Reads all handler configuration from an XML element.
         */

		public virtual void Configure(AgentConfig conf, XmlNode argList)
		{
			BaseConfigure(conf, argList);
			var e = (XmlElement) argList;
			M_target = new WebServiceTarget();
			XmlNode targetNode = Xml.DOM.GetChild(e, "http://namespace.brilerix.com/amf", "target");
			if (targetNode != null) M_target.Configure(conf, (XmlElement) targetNode);
			String uri = null, action = null;
			XmlNode txformNode = null;
			// Only amf-namespace child elements are visited. The target child was already handled
			// above and is skipped here.
			for (var p = Xml.DOM.GetFirstChildElement(argList, "http://namespace.brilerix.com/amf");
			     p != null;
			     p = Xml.DOM.GetNextElement(p, "http://namespace.brilerix.com/amf"))
			{
				var name = p.LocalName;
				if (name.Equals("uri"))
				{
					// uri and soapAction conflict with an ap:target child, which then defines the
					// endpoint.
					if (targetNode != null)
					{
                        conf.ReportError(AgentConfig_Constants.ERROR, argList, null, Errors.GetString("ambiguous-target-error"), "uri");
					}
					else
					{
						uri = Xml.DOM.GetTrimmed(conf.GetRequiredText(p, "web service uri"));
					}
				}
                else if (name.Equals("useAuthentication") && AgentAuthnUtils.IsAuthnEnabled(conf))
				{
					// do nothing
				}
				else if (name.Equals("soapAction"))
				{
					if (targetNode != null)
					{
						conf.ReportError(AgentConfig_Constants.ERROR, argList, null, Errors.GetString("ambiguous-target-error"), "soapAction");
					}
					else
					{
						action = Xml.DOM.GetTrimmed(conf.GetRequiredText(p, "soapAction"));
					}
				}
				else if (name.Equals("transformation"))
				{
					txformNode = p;
				}
                else if (!name.Equals("target"))
                {
                    // A useAuthentication child is accepted silently only when authentication is
                    // enabled in the config. Otherwise it falls through to here and is reported as
                    // invalid, like any unknown child.
                    conf.ReportInvalidChild(p);
                }
			}
			if (uri == null && targetNode == null)
                conf.ReportMissingChild(argList, "ap:uri", "web service uri");
			// Stops before building the legacy target or the transform once any error has been
			// reported.
			if (conf.HasErrors()) return;
			else
			{
				if (targetNode == null)
				{
					M_target.ConfigureLegacyURI(conf, e, uri, action);
                    M_target.ConfigureAuthnReference(conf, e);
                }
				if (txformNode != null) M_transform = new Transform.Transform(conf, txformNode);
				if (conf.HasErrors())
				{
					// Errors from the legacy target or the transform leave neither field set.
					M_target = null;
					M_transform = null;
				}
			}
		}

		public override void WsComplete(AgentConfig conf)
		{
			if (!M_wsCompleteCalled)
			{
				M_wsCompleteCalled = true;
				M_target.WsComplete(conf);
			}
		}
		#endregion
	}
}
