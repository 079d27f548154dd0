/*
 * Base for authentication definitions read from configuration. NewInstance looks at the first
 * child element in the amf namespace of a definition element. It builds an HTTPBasicAuthnDef for
 * "httpBasic" or a NoAuthnDef for "none". Each subclass keeps the qualified name it was created
 * under and supplies its own session authentication, login and synopsis.
 */
using System;
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.Util.Security;
using XErrorList = BrileRix.Xmlaccess.Utils.ErrorList;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Instruments;
using BrileRix.Wsutility.WsClientFacade;
using XMLAccessQName = BrileRix.Xmlaccess.Xml.QName;

namespace BrileRix.AgentSec.Authn
{
	using DOM = BrileRix.Xmlaccess.Xml.DOM;

public abstract class AuthnDef : BrileRix.AgentNS.AuthenticationDefinition
{
	private const String HTTP_BASIC_TAG = "httpBasic";
	private const String NONE_TAG = "none";

	private const String NAME_ATTR = "name";

	protected internal static readonly String NL =
		BrileRix.Framework.Lang.JSystem.GetProperty("line.separator");

	protected internal static BrileRix.Util.Text.TextManager Errors =
		Package.Errors;

	protected internal XMLAccessQName Name;
	public abstract void AuthenticateSession(HTTPSession param1);
	public abstract String GetSynopsis();
	public abstract Login MakeLogin();
	protected internal AuthnDef(XMLAccessQName qname, XmlElement elm)
	{
		InitFields();
		this.Name = qname;
	}

	private void InitFields()
	{
		Name = null;
	}

	protected internal virtual XMLAccessQName GetName()
	{
		return this.Name;
	}

	public static AuthnDef NewInstance(XMLAccessQName name,
					   XmlElement elem)
	{
		return NewInstance(name, elem, null);
	}

	public static AuthnDef NewInstance(XMLAccessQName name,
					   XmlElement elem,
					   Encryptor encryptor)
	{

		// Only the first child element decides the style; later siblings are not examined.
		XmlElement t = DOM.GetFirstChildElement((XmlNode) elem, "http://namespace.brilerix.com/amf");
		try {
			if (DOM.IsNodeNamed((XmlNode) t, "http://namespace.brilerix.com/amf", HTTP_BASIC_TAG))
				return new HTTPBasicAuthnDef(name, t, encryptor);

			if (DOM.IsNodeNamed((XmlNode) t, "http://namespace.brilerix.com/amf", NONE_TAG))
				return new NoAuthnDef(name, t);
		} catch (BrileRix.Util.Security.InvalidEncryptionException e) {
			throw new AuthnConfigException("Encryption Exception in node: " + t.Name, e, t);
		}

		// Reached for any first child that is neither "httpBasic" nor "none".
		throw new AuthnConfigException("Unknown authentication style: " +
						t.Name, t);
	}

}

}
