using System;
using System.Xml;

using BrileRix.Framework;
using BrileRix.Protocol;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Util.TopLevel;
using BrileRix.Wsutility;
using BrileRix.Wsutility.Wsclient;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.DOM;

using WsClientFacade = BrileRix.Wsutility.WsClientFacade.WebServiceClient;
using HTTPSession = BrileRix.Wsutility.WsClientFacade.HTTPSession;

namespace BrileRix.AgentNS.Redirect {
///<summary>
///  Implements logic for any action that sends a SOAP call to some other
///  external WebService.
///</summary>
///<seealso cref="SendAction"></seealso>
//as of 3.3, this class may be referenced by a user, so it needs its statics paired down to a minimum
public abstract class SendingActionBase : Action {
    private static TextManager Errors = BrileRix.AgentNS.Package.Errors;

    /// <summary>
    /// The information about the URI and/or jndi name to send the message to.
    /// </summary>
    /// <since>3.3</since>
    protected internal WebServiceTarget M_target;

    public SendingActionBase(AgentConfig conf, XmlNode root) : base(conf, root) { }

    public SendingActionBase(AgentConfig conf, String name, bool alwaysRun) : base(name, alwaysRun) {
        // conf is taken only to match the other constructor's signature.
        Util.Assert.UnusedArg(conf);
    }

    #region actions
    /// <summary>
    ///  Called by the <code>WsComplete</code> method.  Helps set up
    ///  WebServiceTargets for sends and wiretaps, which send SOAP messages.
    ///</summary>
    ///<param name="conf">the agent configs</param>
    ///<param name="root">the agent root config node</param>
    ///<param name="targetNode">the parent of the target element</param>
    ///<param name="uriNode">the uri element</param>
    ///<param name="saNode">the soap action element</param>
    protected internal virtual void ConfigureDestination(AgentConfig conf, XmlNode root,
                                                         XmlNode targetNode, XmlNode uriNode,
                                                         XmlNode saNode) {
        // Always replaces any earlier target, so calling this again discards the previous
        // configuration.
        M_target = new WebServiceTarget();
        // A target element excludes the legacy uri and soapAction elements; if they are also
        // present they are reported and ignored.
        if (targetNode != null) {
            M_target.Configure(conf, (XmlElement)targetNode);
            if (uriNode != null) {
                conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors.GetString("ambiguous-target-error"),
                                 "uri");
            }
            if (saNode != null) {
                conf.ReportError(AgentConfig_Constants.ERROR, root, null, Errors.GetString("ambiguous-target-error"),
                                 "soapAction");
            }
        } else if (uriNode != null) {

            // Legacy form: a uri with an optional SOAP action header, plus an authentication
            // reference read from root.
            String uri = conf.GetRequiredText(uriNode, "SOAP/HTTP URI");
            String sa  = null;
            if (saNode != null) {
                sa = conf.GetRequiredText(saNode, "SOAP-Action header");
            }
            M_target.ConfigureLegacyURI(conf, root, uri, sa);
            M_target.ConfigureAuthnReference(conf, root);
        } else {
            // Neither form is present; called only so the missing uri child gets reported.
            conf.GetRequiredChild(root, "http://namespace.brilerix.com/amf", "uri", "SOAP/HTTP URI endpoint");
        }
    }
    /// <summary>
    /// Provides To IPaC
    ///
    /// Overrides method in {@link Action}
    /// </summary>
    public override void WsComplete(AgentConfig conf) {
        // The base completes first; M_target is null when ConfigureDestination was never called.
        base.WsComplete(conf);
        if (M_target != null) {
            M_target.WsComplete(conf);
        }
    }
    /// <summary>
    /// Get a WebServiceClient to use the webservice target. If there's a problem, set the context faults and return null;
    /// </summary>
    /// <since>3.3</since>
    protected internal virtual WsClientFacade GetWebServiceClientOrFault(Context ctx, Action action) {
        WsClientFacade ws;
        try {
            // Throws NullReferenceException if ConfigureDestination has not run. A null client
            // with a target-based configuration is returned without setting a fault here.
            ws = M_target.GetWebServiceClient(ctx, action);
            if (ws == null && M_target.IsLegacy()) {
                String synopsis = (action == null) ? "action" : action.GetSynopsis();
                String msg = "No WebServiceClient found for non target-based " + Support.ToString(synopsis) + ".";
                ctx.SetProcessingFault(action,
                                       "Server.IlegalState",
                                       null,
                                       msg,
                                       null);
            }
        } catch (WebServiceTarget.WebServiceTargetException e) {
            // Without a context or action the exception is swallowed and only null signals the
            // failure.
            if (ctx != null && action != null) {
                e.ReportAsFault(ctx, action);
            }
            ws = null;
        }
        return ws;
    }
    /// <summary>
    /// Get a WebServiceClient HTTPSession to use the webservice target. Is faults the context
    /// and returns null if fail. called by SendCall, and SendWiretap
    /// </summary>
    /// <since>3.3</since>
    protected internal virtual HTTPSession GetSessionOrFault(Context ctx, Action action) {
        HTTPSession session;
        try {
            // Same contract as GetWebServiceClientOrFault: null means failure, with a fault set
            // only for legacy targets or when the target raises an exception.
            session = M_target.GetSession(ctx, action);
            if (session == null && M_target.IsLegacy()) {
                String synopsis = (action == null) ? "action" : action.GetSynopsis();
                String msg = "No Session found for non target-based " + Support.ToString(synopsis) + ".";
                ctx.SetProcessingFault(action,
                                       "Server.IlegalState",
                                       null,
                                       msg,
                                       null);
            }
        } catch (WebServiceTarget.WebServiceTargetException e) {
            if (ctx != null && action != null) {
                e.ReportAsFault(ctx, action);
            }
            session = null;
        }
        return session;
    }

    ///<summary>
    ///  Check if a document contains a Soapbody/soap fault, and if so set the
    ///  context's error status. called by both SendCall, and SendWiretap
    /// </summary>
    /// <returns>true in every case</returns>
    /// <since>3.3</since>
    protected internal virtual bool CheckForFault(Context ctx, DocumentInstance doc) {
        if (doc == null) {
            return true;
        }
        // Only an envelope root in the SOAP 1.1 namespace is inspected; any other document counts
        // as no fault.
        XmlElement rootNode = doc.GetDOM().DocumentElement;
        if (Namespace.IsNodeNamed(rootNode, "http://schemas.xmlsoap.org/soap/envelope/", "Envelope")) {
            for (XmlNode name = rootNode.FirstChild; name != null; name = name.NextSibling) {
                if (NodeSupport.GetNodeType(name) == NodeSupport.ELEMENT_NODE && Namespace.IsNodeNamed(name, "http://schemas.xmlsoap.org/soap/envelope/", "Body")) {
                    for (XmlNode childNode = name.FirstChild; childNode != null; childNode = childNode.NextSibling) {
                        // Only the first element child of Body is checked; the loop returns there
                        // whether or not it was a Fault.
                        if (NodeSupport.GetNodeType(childNode) == NodeSupport.ELEMENT_NODE) {
                            if (Namespace.IsNodeNamed(childNode, "http://schemas.xmlsoap.org/soap/envelope/", "Fault")) {
                                ctx.SetErrorStatus(this, childNode);
                            }
                            return true;
                        }
                    }
                }
            }
        }
        return true;
    }
    #endregion
} //:~class SendingActionBase
}
