/*
 * Holds a username and password for HTTP Basic authentication, read from the attributes of a
 * configuration element, and hands them out as a Login or applies them to an HTTP session. When an
 * Encryptor is supplied, the constructor fills in both the clear and the encrypted password and
 * rewrites the element to carry only the encrypted form. The display string is built once at
 * construction and is what ToString and GetSynopsis return.
 */
using System;
using System.Text;
using System.Xml;
using BrileRix.AgentNS;
using BrileRix.Util.Security;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Protocol;
using BrileRix.Logging;
using BrileRix.Wsutility.WsClientFacade;
using XMLAccessQName = BrileRix.Xmlaccess.Xml.QName;

namespace BrileRix.AgentSec.Authn
{

public class HTTPBasicAuthnDef
	: AuthnDef, UserPasswordCredentials
{

	private const String USR_ATTR = "username";
	private const String PWD_ATTR = "password";
	private const String ENCPWD_ATTR = "encryptedPassword";

	private static readonly String NL =
		BrileRix.Framework.Lang.JSystem.GetProperty("line.separator");

	private static readonly string CLASS_NAME = ("com.brilerix.agent.authn") + "." + ("HTTPBasicAuthnDef");
	private static BrileRix.Logging.Logger Logger	 =
		BrileRix.Logging.Logger.GetLogger(CLASS_NAME);

	private static BrileRix.Util.Text.TextManager Errors = 
		 Package.Errors;

	private Encryptor Encryptor;
	private String Usr;
	private String Pwd;
	private String Encpwd;
	private String ToStr;

	/// <summary>
	/// Without an encryptor the password fields stay exactly as read, so an element holding only an
	/// encrypted password leaves the clear password empty.
	/// </summary>
	public HTTPBasicAuthnDef(XMLAccessQName qname, XmlElement elem)
		: base(qname, (XmlElement) elem.ParentNode) {

		InitFields();
		ReadAttrs(elem);
		this.Encryptor = null;

		LogConstructionAndSetupToString();
	}
	public HTTPBasicAuthnDef(XMLAccessQName qname, XmlElement elem,
				 Encryptor encr)
		: base(qname, (XmlElement) elem.ParentNode) {

		InitFields();
		ReadAttrs(elem);
		this.Encryptor = encr;

		// A clear password takes precedence: it is encrypted, replacing any encrypted value that
		// was also present. Only when the clear one is empty is the encrypted value decrypted.
		if (encr != null) {
			if (!"".Equals(Pwd)) {
				Encpwd = Encryptor.Encrypt(Pwd);
			} else if (!"".Equals(Encpwd)) {

				Pwd = Encryptor.DecryptToString(Encpwd);
			} else {
				// Ya know, in this case, 
				// it's not our fault return
				// "you have bad pwd", no need to make trouble.
			}
			
			// Remove the clear text pwd attribute & encrypt it.

			elem.RemoveAttribute(PWD_ATTR);

			// By this point the clear attribute has been removed whichever branch ran. The
			// encrypted attribute is written only when non-empty, so an element with neither
			// password ends with no password attribute.
			if (!"".Equals(Encpwd)) {
				elem.SetAttribute(ENCPWD_ATTR, Encpwd);
			}
		}

		LogConstructionAndSetupToString();
	}

	private void InitFields()
	{
		Encryptor = null;
		Usr = null;
		Pwd = null;
		Encpwd = null;
		ToStr = null;
	}

	/// <summary>
	/// Missing attributes become empty strings, which the rest of the class compares against
	/// instead of null.
	/// </summary>
	private void ReadAttrs(XmlElement elem)
	{
		Usr = IfNullEmpty(elem.GetAttribute(USR_ATTR));
		Pwd = IfNullEmpty(elem.GetAttribute(PWD_ATTR));
		Encpwd = IfNullEmpty(elem.GetAttribute(ENCPWD_ATTR));
	}

	private static string IfNullEmpty(String s)
	{
		return (s == null ? "" : s);
	}

	/// <summary>
	/// Builds the "user:secret" part used in logs and ToString. An encrypted password appears after
	/// "[encrypted]"; otherwise a clear one appears as asterisks and an empty one as nothing. For
	/// example, username u1 with only a clear password gives "(HTTP Basic: u1:********)".
	/// </summary>
	private void LogConstructionAndSetupToString()
	{
		StringBuilder client = new StringBuilder(Usr);
		client.Append(":");
		if ("".Equals(Encpwd)) {
			client.Append("".Equals(Pwd) ? "" : "********");
		} else {
			client.Append("[encrypted]").Append(Encpwd);
		}

		if (Logger.IsLoggable(Level.CONFIG)) {
			Logger.Log(Level.CONFIG,
				   Errors.GetText("new-authn-def",
					   "HTTP Basic",
					   GetName(),
					   client));
		}

		StringBuilder toStringSB = new StringBuilder();
		toStringSB.Append("(HTTP Basic: ").
			Append(client).
			Append(")");
		


		// ToStr must be set before the FINEST dump, which reads it through ToString; the builder
		// is then cleared and reused.
		ToStr = toStringSB.ToString();

		if (Logger.IsLoggable(Level.FINEST)) {
			BrileRix.Framework.Lang.StringBufferSupport.SetLength(toStringSB, 0);
			toStringSB.Append("===========================================================").
				Append(NL).
				Append("HTTPBasicAuthnDef name = '").
				Append(GetName()).
				Append("'").
				Append(NL).
				Append("    encryptor = '");
			BrileRix.Framework.Lang.StringBufferSupport.Append(toStringSB, GetEncryptor());
			toStringSB.Append("'").
				Append(NL).
				Append("    username  = '").
				Append(Usr).
				Append("'").
				Append(NL).
				Append("    pwd       = '").
				Append("".Equals(Pwd) ? "" : "********").
				Append("'").
				Append(NL).
				Append("    enc pwd   = '").
				Append(GetEncryptedPassword()).
				Append("'").
				Append(NL).
				Append("    toString  = '").
				Append(ToString()).
				Append("'").
				Append(NL);
			Logger.Log(Level.FINEST, toStringSB.ToString());
		}
	}
	public virtual String GetUserName()
	{
		return Usr;
	}

	public virtual String GetPassword()
	{
		return Pwd;
	}
	public virtual String GetEncryptedPassword()
	{
		return Encpwd;
	}
	public virtual Encryptor GetEncryptor()
	{
		return Encryptor;
	}
	override public String ToString()
	{
		return ToStr;
	}

	override public String GetSynopsis()
	{
		return GetName() + " " + ToStr;
	}

	override public void AuthenticateSession(HTTPSession session)
	{
		if (session == null) {
			throw new NullReferenceException("session");
		}

		Login login = new Login (Usr, Pwd);
		session.Login (login);
	}

	override public Login MakeLogin()
	{
		return new Login(Usr, Pwd);
	}
}

}
