/*
 * Resolves a reference to an authentication definition by a fixed qualified name at compile time,
 * and IsDynamic reports false. Compile looks the name up in the agent's authentication
 * configuration. When the name is missing, it reports an "unknown-authn-defn" error against the
 * owning element through the digester and still returns null.
 */
using System;
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Util.Text;
using XErrorList = BrileRix.Xmlaccess.Utils.ErrorList;
using XMLAccessQName = BrileRix.Xmlaccess.Xml.QName;

namespace BrileRix.AgentSec.Authn
{

class StaticAuthenticationReference
	: BrileRix.AgentNS.AuthenticationReference
{

	private AgentAuthnConfig	 M_authenticator;
	private XMLAccessQName		 M_name;
	private XmlElement		 M_owner;

	// Use this constructor when there's no XPath expression involved --
	// when the reference is statically resolved with a QName.

	internal StaticAuthenticationReference(AgentAuthnConfig  authenticator,
					       XMLAccessQName      name,
					       XmlElement          owner)
	{
		// All three arguments are required because Compile needs each one: the configuration for
		// the lookup, the name as the key, and the owner as the error location.
		if (authenticator == null)
			throw new NullReferenceException("authenticator");

		if (name == null)
			throw new NullReferenceException("name");

		if (owner == null)
			throw new NullReferenceException("owner element");

		M_authenticator = authenticator;
		M_name = name;
		M_owner = owner;
	}

	public virtual String GetSynopsis()
	{
		return (M_name.ToString());
	}

	public virtual bool IsDynamic()
	{
		return (false);
	}

	public virtual AuthenticationDefinition Compile(Digester digester)
	{
		AuthenticationDefinition a = 
			M_authenticator.GetAuthnDef(M_name);

		if (a == null) {
			digester.ReportError(XErrorList.ERROR,
					     M_owner,
					     null,
					     Package.Errors,
					     "unknown-authn-defn",
					     M_name);
		}

		return (a);
	}

	public virtual AuthenticationDefinition Evaluate(Context ctx, BrileRix.AgentNS.Action action)
	{
		throw new InvalidOperationException ("AuthenticationReference was ");
	}
}

}
