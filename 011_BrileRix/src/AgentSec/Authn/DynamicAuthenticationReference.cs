/*
 * Resolves an authentication definition at message time instead of compile time. Compile returns
 * null. Evaluate runs the stored XPath expression against the message context, turns the result
 * into a qualified name and looks that name up in the agent's authentication configuration.
 */
using System;
using BrileRix.AgentNS;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Xml;
using XErrorList = BrileRix.Xmlaccess.Utils.ErrorList;
using XMLAccessQName = BrileRix.Xmlaccess.Xml.QName;

namespace BrileRix.AgentSec.Authn
{

class DynamicAuthenticationReference
	: BrileRix.AgentNS.AuthenticationReference
{

	private AgentAuthnConfig M_authenticator;
	private XPathExpression  M_expr;

	private static BrileRix.Util.Text.TextManager M_errors =
		Package.Errors;

	// Use this constructor when the desired authentification is 
	// expressed as the result of evaluating an XPath expression in the
	// message context.

	internal DynamicAuthenticationReference(AgentAuthnConfig authenticator,
						XPathExpression expr)
	{
		if (authenticator == null)
			throw new NullReferenceException("authenticator");

		M_authenticator = authenticator;
		M_expr = expr;
	}

	public virtual String GetSynopsis()
	{
		return (null);
	}

	public virtual bool IsDynamic()
	{
		return (true);
	}

	public virtual AuthenticationDefinition Compile(Digester digester)
	{
		/** "referenceExpr" says it will not evaluate expression until
		 * run-time   **/

		return (null);
	}

	public virtual AuthenticationDefinition Evaluate(Context ctx, BrileRix.AgentNS.Action action)
	{
		AuthenticationDefinition a = null;

		XMLAccessQName  qname;
		String          actionName = (action == null ?
					      "UNKNOWN" : action.GetSynopsis ());

		try {
			// Any failure in evaluation, name conversion or lookup is reported as a client coding
			// error tagged with the action's synopsis, or "UNKNOWN" when no action is given.
			XPathObject     obj = ctx.Evaluate(M_expr);

			qname = new XMLAccessQName(obj);
			a = M_authenticator.GetAuthnDef(qname);
		} catch (Exception e) {
			throw new WebServiceTarget.UserCodingErrorException(
				"Client.IllegalDocument",        //faultString
				e,
				M_errors.GetText("bad-authdef-expr"),
				actionName);
		}

		// A name that evaluates cleanly but matches no definition gets its own error, which also
		// carries that name.
		if (a == null) {
			throw new WebServiceTarget.UserCodingErrorException(
				"Client.IllegalDocument",
				null,
				M_errors.GetText("no-such-authdef"),
				actionName,
				qname);
		}

		return a;
	}
}

}
