/*
 * Authentication definition for the "none" style: it logs its creation at CONFIG level, leaves
 * sessions untouched and produces no login.
 */
using System;
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Logging;
using BrileRix.Wsutility.WsClientFacade;
using XMLAccessQName = BrileRix.Xmlaccess.Xml.QName;

namespace BrileRix.AgentSec.Authn
{

public class NoAuthnDef : AuthnDef
{
	private static readonly string CLASS_NAME = ("com.brilerix.agent.authn") + "." + ("NoAuthnDef");
	private static BrileRix.Logging.Logger Logger	 =
		BrileRix.Logging.Logger.GetLogger(CLASS_NAME);

	private static BrileRix.Util.Text.TextManager Errors = 
		Package.Errors;

	/// <summary>
	/// The base receives the parent of the "none" child, which is the definition element itself.
	/// </summary>
	public NoAuthnDef(XMLAccessQName name, XmlElement elem)
		: base(name, (XmlElement) elem.ParentNode) {

		if (Logger.IsLoggable(Level.CONFIG)) {
			Logger.Log(Level.CONFIG,
				   Errors.GetText("new-authn-def",
					   "No Authentication",
					   name,
					   "n/a"));
		}
	}

	override public String ToString()
	{
		return "(no authentication)";
	}

	override public String GetSynopsis()
	{
		return GetName().ToString() + " (no authentication)";
	}

	override public void AuthenticateSession(
					HTTPSession session)
	{
	}

	/// <summary>
	/// A null result here stands for no login at all, not an empty one.
	/// </summary>
	override public Login MakeLogin() {
		return null;
	}
}

}
