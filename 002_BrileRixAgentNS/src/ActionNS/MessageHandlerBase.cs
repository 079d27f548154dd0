/*
 * Base class for SOAP message handlers that read arguments from request XML and leave a reply in
 * the context under the key "response". The constructor builds a rule-driven digester from the
 * parent action's rules, plus one SOAP writer per handler. The argument readers validate nodes
 * through that digester, which collects any problems in its error list. Fault turns that error
 * list into a SOAP fault. EmptyResponse and SendResponse store a normal reply and end the phase.
 */
namespace BrileRix.AgentNS.ActionNS {
using System;
using Action = BrileRix.AgentNS.Action;
using System.Xml;
using BrileRix.Framework.Lang;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Utils;
public abstract class MessageHandlerBase : MessageHandler {
protected internal Context Ctx;
protected internal MessageHandlerAction Parent;
/// <summary>
/// Built from the parent's rules; its error list gathers every argument problem and is what Fault
/// later writes out.
/// </summary>
protected internal Digester Digester;
/// <summary>
/// One writer per handler instance, used by both Fault and EmptyResponse.
/// </summary>
protected internal SOAPCreator Soap;
    public abstract Action.Result Notify(XmlNode arguments);
	
    public MessageHandlerBase(Context ctx, MessageHandlerAction parent) {
	Ctx = ctx;
	Parent = parent;
	Digester = new LinkedDigester(parent.GetRules());
	Soap = new SOAPCreator();
    }
    
    /// <summary>
    /// Returns null when the digester does not accept the node; otherwise returns the trimmed text
    /// of the required content.
    /// </summary>
    public virtual String GetStringArg(XmlNode arg, String ns, String name, String desc) {
	String text = null;
	if (Digester.IsRequiredNode(arg.ParentNode, arg, ns, name, desc))
	    text = DOM.GetTrimmed(Digester.GetRequiredText(arg, desc));
	return text;
    }
    public virtual JBoolean GetBooleanArg(XmlNode arg, String ns, String name, String desc) {
	JBoolean @bool = null;
	// Only the exact lowercase strings "true" and "false" are accepted. For example, "True" or "1"
	// is recorded as an error in the digester's list and the result stays null.
	if (Digester.IsRequiredNode(arg.ParentNode, arg, ns, name, desc)) {
		String text = DOM.GetTrimmed(Digester.GetRequiredText(arg, desc));
	if (text != null) {
	    if (text.Equals("false")) 
		@bool = JBoolean.FALSE;
	    else if (text.Equals("true")) 
		@bool = JBoolean.TRUE;
	    else
		    Digester.ReportError(ErrorList.ERROR, arg,
				      (Exception) null,
				      desc + " requires a boolean value, not \"{0}\"",
				      new Object[] { text });
	}
	}
	return @bool;
    }
    
    /// <summary>
    /// Wraps the collected digester errors in a SOAP fault with code Client.InvalidRequest and
    /// stores the parsed document as the response. PROCESSING_FAULT tells the caller the message
    /// was rejected.
    /// </summary>
    protected internal virtual Action.Result Fault() {
	Soap.SoapHeader();
	Soap.BeginSoapFault("Client.InvalidRequest", (String)null,
			    (String)null);
	Soap.BeginElement("detail");
	// Declares the ap prefix on the detail element so the error entries written into it can use
	// that namespace prefix.
	Soap.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
	Digester.GetErrorList().ToXML(Soap);
	Soap.EndElement();
	Soap.SoapTrailer();
	// The generated text is parsed back into a document; a parse failure is rethrown as a
	// SystemException.
	try {
	    Ctx.Add("response",
		    DocumentInstanceFactory.Create(Soap.ToString(), false));
	} catch (Exception e) {
	    throw new SystemException("Generated response XML that failed to parse: " + e.Message);
	}
	
	return Action.Result.PROCESSING_FAULT;
    }
    /// <summary>
    /// Writes a reply that holds only the parent's configured response element and returns
    /// STOP_PHASE.
    /// </summary>
    public virtual Action.Result EmptyResponse() {
	Soap.SoapHeader();
	Soap.BeginElement(Parent.GetResponse());
	Soap.SoapTrailer();
	try {
	    Ctx.Add("response",
		    DocumentInstanceFactory.Create(Soap.ToString(), false));
	} catch (Exception e) {
	    throw new SystemException("Generated response XML that failed to parse: " + e.Message);
	}
	return Action.Result.STOP_PHASE;
    }
    /// <summary>
    /// The caller supplies the complete reply text; it must parse as XML, or a SystemException is
    /// thrown.
    /// </summary>
    public virtual Action.Result SendResponse(String response) {
	try {
	    Ctx.Add("response",
		    DocumentInstanceFactory.Create(response,
						   false));
	} catch (Exception e) {
	    throw new SystemException("Generated response XML that failed to parse: " + e.Message);
	}
	return Action.Result.STOP_PHASE;
    }
    public virtual ErrorList GetErrorList() {
	return Digester.GetErrorList();
    }
}

} // end of namespace BrileRix.AgentNS.ActionNS
