/*
 * Reads the policyStore configuration element and holds what is needed to reach the policy store:
 * the verdict to use when no rules apply, the shelf life, a WSDL or URL, and an optional
 * authentication definition. The constructor parses the element and finishes with InitEndpoint,
 * which resolves the endpoint from the WSDL. GetPRPAccessor creates the read accessor on first use
 * through MakeReadAccessor, and builds a new one whenever the store's active group differs from
 * the recorded group. Judges use GetPRPAccessor, IsDefaultPermit and the shelf life.
 */
namespace BrileRix.AgentSec.Authz
{
	using Action = BrileRix.AgentNS.Action;
	using AgentAuthnConfig = BrileRix.AgentNS.AgentAuthnConfig;
	using AgentConfig = BrileRix.AgentNS.AgentConfig;
	using AuthenticationDefinition = BrileRix.AgentNS.AuthenticationDefinition;
	using AuthenticationReference = BrileRix.AgentNS.AuthenticationReference;
	using XMLUtil = BrileRix.AgentNS.XMLUtil;
	using Context = BrileRix.AgentNS.Context;
	using JInteger = BrileRix.Framework.Lang.JInteger;
	using StringBufferSupport = BrileRix.Framework.Lang.StringBufferSupport;
	using StringSupport = BrileRix.Framework.Lang.StringSupport;
	using JSystem = BrileRix.Framework.Lang.JSystem;
	using Support = BrileRix.Framework.Support;
	using AccessManager = BrileRix.Security.PRP.AccessManager;
	using AccessManagerFactory = BrileRix.Security.PRP.AccessManagerFactory;
	using PRPAccessor = BrileRix.Security.PRP.PRPAccessor;
	using StringBuilderSupport = BrileRix.System_Mappings.StringBuilder;
	using Level = BrileRix.Logging.Level;
	using Logger = BrileRix.Logging.Logger;
	using TextManager = BrileRix.Util.Text.TextManager;
	using Login = BrileRix.Wsutility.WsClientFacade.Login;
	using WSDLReadingException = BrileRix.Wsutility.Wsdl.WSDLReadingException;
	using WSDLUtils = BrileRix.Wsutility.Wsdl.WSDLUtils;
	using Digester = BrileRix.Xmlaccess.Digester.Digester;
	using System.Xml;

	public class PRPUsageDescriptor
	{
		private const string POLICY_STORE_TAG = "policyStore";
		private const string DEFAULT_VERDICT_TAG = "ifNoRules";
		private const string WSDL_TAG = "wsdl";
		private const string URL_TAG = "url";
		private const string POLICY_SHELFLIFE_TAG = "policyShelfLife";
		private const string SECONDS_TAG = "seconds";
		private static readonly string CLASS_NAME;
		private static BrileRix.Logging.Logger Logger;
		private static BrileRix.Util.Text.TextManager Errors;
		/// <summary>
		/// True when neither a wsdl nor a url value was obtained.
		/// </summary>
		private bool IsLocalPRP = false;
		/// <summary>
		/// Seconds; stays 0 when the element is missing or cannot be parsed.
		/// </summary>
		private int PolicyShelfLife = 0;
		private string Wsdl = null;
		private string Endpoint = null;
		private BrileRix.AgentNS.AuthenticationDefinition AuthnDef = null;
		private BrileRix.Security.PRP.PRPAccessor PrpAccessor = null;
		private BrileRix.Security.PRP.AccessManager PrpAccessMgr = null;
		/// <summary>
		/// Group name of the current accessor, compared with the store's active group on later
		/// calls.
		/// </summary>
		private string CurGroup = null;
		private bool DefaultPermit = true;

		public PRPUsageDescriptor(BrileRix.AgentNS.AgentConfig conf, XmlNode psNode, BrileRix.AgentNS.AgentAuthnConfig agentAuthn)
		{
			// wsdl xor url
			// ... yes, authentication is optional ...
			/*
			*  Determine the default verdict, via the "ifNoRules" element:
			*/
			string msg = null;
			PolicyShelfLife = 0;
			Wsdl = null;
			Endpoint = null;
			string deflt = null;
			try
			{
				// A failed fetch is ignored, which leaves deflt null and the verdict at permit.
				deflt = XMLHelper.FetchTextValue(psNode, "http://namespace.brilerix.com/amf", DEFAULT_VERDICT_TAG);
			}
			catch (System.Exception anyExc)
			{
			}
			// "permit" and "deny" are accepted in any letter case. Missing or empty means permit.
			// Any other text, such as "allow", throws with the ifNoRules child node attached.
			if (deflt == null || "".Equals(deflt))
			{
				DefaultPermit = true; // Default to TRUE per old behavior ...
			}
			else if (StringSupport.EqualsIgnoreCase("permit", deflt))
			{
				DefaultPermit = true;
			}
			else if (StringSupport.EqualsIgnoreCase("deny", deflt))
			{
				DefaultPermit = false;
			}
			else
			{
				msg = Errors.GetText("bad-default-verdict", deflt);
				System.Xml.XmlNode n = XMLUtil.GetChild(psNode, "http://namespace.brilerix.com/amf", DEFAULT_VERDICT_TAG);
				throw new PRPUsageConfigException(msg, n);
			}
			/*
			*  Determine policy-store shelf life in seconds:
			*/
			try
			{
				// Reads the seconds element nested in policyShelfLife. A missing element or text
				// such as "abc" throws before the assignment, so the 0 set above remains.
				string psl = XMLHelper.FetchTextValue(psNode, "http://namespace.brilerix.com/amf", POLICY_SHELFLIFE_TAG, "http://namespace.brilerix.com/amf", SECONDS_TAG);
				PolicyShelfLife = JInteger.ParseInt(psl);
			}
			catch (System.Exception spix)
			{
			}
			/*
			*  Read the URL or the WSDL that points to the PRP to be used by this module
			*/
			try
			{
				// The url element is read only when fetching wsdl throws.
				Wsdl = XMLHelper.FetchTextValue(psNode, "http://namespace.brilerix.com/amf", WSDL_TAG);
			}
			catch (System.Exception ex)
			{
				try
				{
					Endpoint = XMLHelper.FetchTextValue(psNode, "http://namespace.brilerix.com/amf", URL_TAG);
				}
				catch (System.Exception ex2)
				{
				}
			}
			// With neither value present, MakeReadAccessor uses the local access manager instead
			// of an endpoint.
			IsLocalPRP = (Wsdl == null && Endpoint == null); // Local module does not connect to any PRP endpoint
			/*
			*  Now, the AuthenticationDefinition for this endpoint ...
			* ... might be dynamic if local-module ... disallow that!
			*/
			AuthenticationReference authnRef = agentAuthn.ReadAuthnReference(conf, (System.Xml.XmlElement) psNode);
			// A dynamic authentication reference is rejected against the policyStore node.
			// Otherwise it is compiled with the configuration cast to Digester.
			if (authnRef != null)
			{
				if (authnRef.IsDynamic())
				{
					msg = Errors.GetText("dynamic-authn-def-disallowed");
					throw new PRPUsageConfigException(msg, psNode);
				}
				AuthnDef = authnRef.Compile((Digester) conf);
			}
			if (AuthnDef != null)
			{
				msg = Errors.GetText("authn-yes", AuthnDef);
				Logger.Fine(msg);
			}
			else
			{
				msg = Errors.GetText("authn-no");
				Logger.Fine(msg);
			}
			/*
			*  Init the Endpoint, by whatever method possible ...
			*/
			msg = InitEndpoint();
			// InitEndpoint returns an error message rather than throwing, and that error is
			// reported against the wsdl child node.
			if (msg != null)
			{
				System.Xml.XmlNode n = XMLUtil.GetChild(psNode, "http://namespace.brilerix.com/amf", WSDL_TAG);
				throw new PRPUsageConfigException(msg, n);
			}
		}

		/// <summary>
		/// Acts only when a WSDL was given and no endpoint is known yet. It looks up the endpoint
		/// in the WSDL and returns the reading error's message, or null on success.
		/// </summary>
		private string InitEndpoint()
		{
			lock (this)
			{
				if (Wsdl == null || Endpoint != null)
					return null; // nothing to do ...
				try
				{
					Endpoint = WSDLUtils.FindBrileRixMgmtEndpoint(Wsdl);
				}
				catch (WSDLReadingException wrx)
				{
					return wrx.Message;
				}
				return null;
			}
		}

		public virtual string GetUrlString()
		{
			return Endpoint;
		}

		public virtual string GetWsdlUrlString()
		{
			return Wsdl;
		}

		public virtual int GetPolicyShelfLife()
		{
			return PolicyShelfLife;
		}

		public virtual bool IsLocal()
		{
			return IsLocalPRP;
		}

		/// <summary>
		/// The first call builds the accessor. Later calls ask the access manager for its active
		/// group and rebuild the accessor when that group differs from CurGroup.
		/// </summary>
		public virtual PRPAccessor GetPRPAccessor()
		{
			string curName;
			if (PrpAccessor == null)
			{
				Logger.Fine("No PRP accessor yet, will make one ...");
				MakeReadAccessor();
				Logger.Fine("Now we have a PRPAccessor for group: '" + Support.ToString(CurGroup) + "'");
			}
			else
			{
				// Because this query runs on every call after the first, each Judge refresh also
				// checks for a group change.
				curName = PrpAccessMgr.GetActiveGroup();
				Logger.Fine("Checking active group name:  I have: '" + Support.ToString(CurGroup) + "' ... PRP has: '" + Support.ToString(curName) + "'");
		/*
		*  What do you know, the active group name has changed since we last
		*  refreshed the PRPAccessor reference.  We'll have to make a new one ...
		*/
				if (!CurGroup.Equals(curName))
				{
					Logger.Fine("Active group changed, make a new PRPAccessor ...");
					MakeReadAccessor();
					Logger.Fine("Now we have a PRPAccessor for group: '" + Support.ToString(CurGroup) + "'");
				}
			}
			return PrpAccessor;
		}

		public virtual string GetCurrentGroupName()
		{
			return CurGroup;
		}

		public virtual bool IsDefaultPermit()
		{
			return DefaultPermit;
		}

		/// <summary>
		/// The wsdl, url and authnDef parts appear only for a remote store.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder mb = new System.Text.StringBuilder("PRPUsageDescriptor[");
			if (IsLocalPRP)
			{
				StringBuilderSupport.append(mb, "LOCAL-PRP-MODULE");
				StringBuilderSupport.append(mb, "; ");
			}
			else
			{
				StringBuilderSupport.append(mb, "REMOTE-PRP-MODULE");
				StringBuilderSupport.append(mb, "; ");
				StringBuilderSupport.append(mb, "wsdl=");
				StringBuilderSupport.append(mb, Wsdl);
				StringBuilderSupport.append(mb, "; ");
				StringBuilderSupport.append(mb, "url=");
				StringBuilderSupport.append(mb, Endpoint);
				StringBuilderSupport.append(mb, "; ");
				StringBuilderSupport.append(mb, "authnDef=");
				StringBufferSupport.Append(mb, AuthnDef);
				StringBuilderSupport.append(mb, "; ");
			}
			StringBuilderSupport.append(mb, "ifNoRules=");
			StringBuilderSupport.append(mb, DefaultPermit ?"permit" : "deny");
			StringBuilderSupport.append(mb, "; ");
			StringBuilderSupport.append(mb, "policyGroupName=");
			StringBuilderSupport.append(mb, CurGroup);
			StringBuilderSupport.append(mb, "; ");
			StringBuilderSupport.append(mb, "shelfLife=");
			StringBuilderSupport.append(mb, PolicyShelfLife);
			StringBuilderSupport.append(mb, " secs]");
			return mb.ToString();
		}

		/// <summary>
		/// Clears the old accessor's cache and then gets a new read accessor. A local store uses
		/// the default access manager. A remote one uses the endpoint and a login made from
		/// AuthnDef, or a null login when no authentication is configured.
		/// </summary>
		private void MakeReadAccessor()
		{
			string msg = null;
			PRPAccessor ra = null;
			bool loggableFiner = Logger.IsLoggable(Level.FINER);
			if (loggableFiner)
			{
				msg = Errors.GetText("making-prp-read-accessor", this);
				Logger.Finer(msg);
			}
			if (PrpAccessor != null)
				PrpAccessor.ClearCache();
			if (IsLocal())
			{
				if (loggableFiner)
				{
					msg = Errors.GetText("getting-local-prp-accessor");
					Logger.Finer(msg);
				}
				PrpAccessMgr = AccessManagerFactory.GetAccessManager();
				ra = PrpAccessMgr.GetReadAccessor();
			}
			else
			{
				Login login = null;
				if (AuthnDef != null)
					login = AuthnDef.MakeLogin();
				if (loggableFiner)
				{
					msg = Errors.GetText("getting-remote-prp-accessor", Endpoint, login);
					Logger.Finer(msg);
				}
				PrpAccessMgr = AccessManagerFactory.GetAccessManager(Endpoint, login);
				ra = PrpAccessMgr.GetReadAccessor();
			}
			if (loggableFiner)
			{
				msg = Errors.GetText("got-prp-accessor", ra);
				Logger.Finer(msg);
			}
			// CurGroup is recorded before the new accessor is published, so the two match when
			// GetPRPAccessor returns.
			CurGroup = ra.GetGroupName();
			PrpAccessor = ra;
		}

		static PRPUsageDescriptor()
		{
			CLASS_NAME = Package.NAME + ".PRPUsageDescriptor";
			Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
			Errors = Package.Errors;
		}
	}
}
