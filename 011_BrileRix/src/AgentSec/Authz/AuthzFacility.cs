/*
 * Authorization facility that plugs into the backplane. Initialize registers two message handlers,
 * optional monitoring counters and a configuration node. SimpleLoginAction answers a "simpleLogin"
 * message with the caller's user name. AuthzControlAction lets a caller in the SSO role read or
 * replace the current authorization strategy held by the stored configurator. Both handlers build
 * their reply as SOAP envelope text through GenCmdOkayResponse, add it to the context as
 * "response" and stop the current phase.
 */
using System;
using System.Text;
using System.Xml;
using BrileRix.Security.PIP;
using BrileRix.AgentNS;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Instruments;
using BrileRix.Logging;
using BrileRix.Xmlaccess.Utils;
using XErrorList = BrileRix.Xmlaccess.Utils.ErrorList;

namespace BrileRix.AgentSec.Authz {

public class AuthzFacility : BrileRix.AgentNS.Facility {

	// Immutable internal identifiers

	private const String CLASS_LOCAL = "AuthzFacility";

	// Immutable external identifiers

	private const String FACILITY_NAME = "com.brilerix.authorization";
	private const String FACILITY_DESC = "BrileRix's Web Service Authorization facility";
	private const String FACILITY_VER = "1.0";

	// Instruments

	private const String   NormalPermitCountName = "ap:CheckAccessPermitCount";
	private const String   NormalPermitCountDesc = "Number of checks that PERMITTED access";

	private const String   NormalDenyCountName = "ap:CheckAccessDenyCount";
	private const String   NormalDenyCountDesc = "Number of checks that DENIED access";

	private const String   MgmtPermitCountName = "ap:MgmtCheckAccessPermitCount";
	private const String   MgmtPermitCountDesc = "Number of checks that PERMITTED access on BrileRix Management Operations";

	private const String   MgmtDenyCountName = "ap:MgmtCheckAccessDenyCount";
	private const String   MgmtDenyCountDesc = "Number of checks that DENIED access on BrileRix Management Operations";
	
	public const string BRILERIX_SSO_ROLE = "BrileRixSSO";
	public const String SECURITY_FACILITY_TAG = "securityFacility";
	public const String SECURITY_FACILITY_NS  = "urn:com.brilerix.amf.settings.security";

	
	// Logging Stuff

	private static readonly String CLASS_NAME =
          (("com.brilerix.agent.authz")) + "." + ((CLASS_LOCAL));

	private static BrileRix.Logging.Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);

	private static BrileRix.Util.Text.TextManager Errors = Package.Errors;

	/// <summary>
	/// These counters exist only when a monitoring facility is found during Initialize; otherwise
	/// they and their getters' results stay null.
	/// </summary>
	private Counter		NormalPermitCount;
	private Counter		NormalDenyCount;
	private Counter		MgmtPermitCount;
	private Counter		MgmtDenyCount;

	private Backplane			Backplane;
	/// <summary>
	/// The configurator that AuthzControlAction reads and updates; the constructor seeds it and
	/// SetCurrentConfigurator replaces it.
	/// </summary>
	private AuthzFacilityConfigurator           AuthzConfig;


	/// <summary>
	/// InitFields runs first and clears AuthzConfig, so the configurator must be created after it.
	/// </summary>
	public AuthzFacility() : base(FACILITY_NAME, FACILITY_DESC, FACILITY_VER)
	{
		InitFields();
		AuthzConfig = new AuthzFacilityConfigurator(this);
	}

	private void InitFields()
	{
		Backplane = null;
		AuthzConfig = null;
	}

	/// <summary>
	/// Returns a new configurator on every call, not the stored one that GetCurrentConfigurator
	/// returns.
	/// </summary>
	override public ExtensionConfig GetConfigurator()
	{
		return new AuthzFacilityConfigurator(this);
	}

	public virtual AuthzFacilityConfigurator GetCurrentConfigurator() {
		return this.AuthzConfig;
	}

	internal virtual void SetCurrentConfigurator(AuthzFacilityConfigurator config) {
		this.AuthzConfig = config;
	}

	/// <summary>
	/// Handles "simpleLogin" messages by confirming which user the caller is authenticated as.
	/// </summary>
	internal class SimpleLoginAction : BrileRix.AgentNS.Action {
		private const String SIMPLE_LOGIN_MSG   = "simpleLogin";

		private AuthzFacility Owner;

		internal SimpleLoginAction(AuthzFacility owner)
			: base("com.brilerix.SimpleLogin Simple Login Message Handler")
		{
			this.Owner = owner;
		}

		override public String GetSynopsis()
		{
			return "SimpleLoginAction";
		}

		internal virtual void RegisterMessageHandlers(MessagingSystem ms)
		{
			ms.RegisterMessageHandler(SIMPLE_LOGIN_MSG, this);
		}
		
		override public BrileRix.AgentNS.Action.Result Notify(Context ctx)
		{
			// A null user name means the caller is not authenticated, so a
			// "Client.NeedsAuthentication" fault is set and returned instead of a reply.
			String userName = UserInfoHelper.WhoAmI(ctx);
			
			if (userName == null) {
				String failMessage = Errors.GetText("user-not-authenticated");
				Logger.Log(Level.FINER, failMessage);
				return (ctx.SetProcessingFault("Client.NeedsAuthentication",
						       failMessage));
			} else {
				Logger.Log(Level.FINER, Errors.GetText("user-authenticated-as", userName));
			}

			// For user u1 the reply body holds <ap:simpleLoginOkay user="u1"/> inside
			// <ap:simpleLoginResponse>.
			String response = GenCmdOkayResponse(SIMPLE_LOGIN_MSG, "user=\"" + userName + "\"");

			try {
			    DocumentInstance docInst = DocumentInstanceFactory.Create(BrileRix.Framework.Lang.StringSupport.GetBytes(response), false);
			    ctx.Add("response", docInst);
			}
			catch (Exception exp) {
				// When building the reply document throws, the exception is only printed, no
				// response is added, and the phase is still stopped.
				BrileRix.Framework.Lang.ThrowableSupport.printStackTraceToConsole(exp);
			}
			
			return BrileRix.AgentNS.Action.Result.STOP_PHASE;
		}
	}
	
	/// <summary>
	/// Handles "authzControl" messages, which report or change the facility's authorization
	/// strategy.
	/// </summary>
	internal class AuthzControlAction : BrileRix.AgentNS.Action {
		private const String AUTHZ_CONTROL_MSG  = "authzControl";

		private AuthzFacility Owner;

		internal AuthzControlAction(AuthzFacility owner)
			: base("com.brilerix.AuthzControl Authorization Controler Message Handler")
		{
			this.Owner = owner;
		}

		override public String GetSynopsis()
		{
			return "AuthzControlAction";
		}

		internal virtual void RegisterMessageHandlers(MessagingSystem ms)
		{
			ms.RegisterMessageHandler(AUTHZ_CONTROL_MSG, this);
		}
		
		override public BrileRix.AgentNS.Action.Result Notify(Context ctx)
		{
			AuthzFacilityConfigurator configurator = this.Owner.GetCurrentConfigurator();
			
			String userName = UserInfoHelper.WhoAmI(ctx);
			bool isSSO = UserInfoHelper.IsUserInRole(ctx, AuthzFacility.BRILERIX_SSO_ROLE);
			
			// Only callers in the SSO role may go on; all others get a "Client.AccessDenied" fault
			// naming the user.
			if (!isSSO) {
				String failMessage = Errors.GetText("user-must-be-sso", userName);
				Logger.Log(Level.FINER, failMessage);
				return (ctx.SetProcessingFault("Client.AccessDenied",
						       failMessage));
			}

			// strategy stuff
			Strategy currentStrategy = configurator.GetFacilityStrategy();
			Strategy newStrategy = null;
			// A strategy element that StrategyFactory rejects is printed and treated like no
			// request, so the reply then just reports the current strategy.
			try {
				newStrategy = GetAuthzCmd(ctx);
			}
			catch (StrategyConfigException exp) {
				BrileRix.Framework.Lang.ThrowableSupport.printStackTraceToConsole(exp);
			}

			StringBuilder attrsBuffer = new StringBuilder();
			// With no new strategy the reply carries currentStrategy="...". Otherwise the new
			// strategy is installed first, and the reply carries from and to attributes with the
			// text of both strategies.
			if (newStrategy == null) {
				attrsBuffer.Append("currentStrategy = \"");
				BrileRix.Framework.Lang.StringBufferSupport.Append(attrsBuffer, currentStrategy);
				attrsBuffer.Append("\"");
			}
			else {
				configurator.SetFacilityStrategy(newStrategy);
				attrsBuffer.Append("from=\"");
				attrsBuffer.Append(currentStrategy.ToString());
				attrsBuffer.Append("\" to=\"");
				attrsBuffer.Append(newStrategy.ToString());
				attrsBuffer.Append("\"");
			}
			
			String response = GenCmdOkayResponse(AUTHZ_CONTROL_MSG, attrsBuffer.ToString());

			try {
			    DocumentInstance docInst = DocumentInstanceFactory.Create(BrileRix.Framework.Lang.StringSupport.GetBytes(response), false);
			    ctx.Add("response", docInst);
			}
			catch (Exception exp) {
				BrileRix.Framework.Lang.ThrowableSupport.printStackTraceToConsole(exp);
			}
			
			return BrileRix.AgentNS.Action.Result.STOP_PHASE;
		}

		/// <summary>
		/// Looks for an authzControl child of the message body in the amf namespace. Returns null
		/// when it is absent, otherwise a strategy built by StrategyFactory against the current
		/// configurator.
		/// </summary>
		private Strategy GetAuthzCmd(Context ctx) {
			Strategy result = null;
			
			XmlElement authzControl = (XmlElement) XMLUtil.GetChild(ctx.GetMessageBody(), "http://namespace.brilerix.com/amf",
						      AUTHZ_CONTROL_MSG);
			if (authzControl != null) {
				result = StrategyFactory.NewStrategy(this.Owner.GetCurrentConfigurator(), authzControl);
			}

			return result;
		}
	}

	/// <summary>
	/// Each handler is registered under its message name with the backplane's messaging system
	/// before the counters and the configuration node are set up.
	/// </summary>
	override public void Initialize(Backplane bp)
	{
		Backplane = bp;
		MessagingSystem ms = bp.GetMessagingSystem();

		SimpleLoginAction simpleLoginAction = new SimpleLoginAction(this);
		simpleLoginAction.RegisterMessageHandlers(ms);
		AuthzControlAction authzControlAction = new AuthzControlAction(this);
		authzControlAction.RegisterMessageHandlers(ms);

		Facility f = bp.GetFacility("com.brilerix.monitoring");
		
		if (f != null) {
			// The monitoring facility is cast to InstrumentHolder, so whatever is registered under
			// that name must implement it.
			InstrumentHolder monFacility = (InstrumentHolder) f;

			NormalPermitCount = 
				new Counter(NormalPermitCountName, NormalPermitCountDesc);
			monFacility.AddInstrument((Instrument) NormalPermitCount,
							 "http://namespace.brilerix.com/amf",
							 true); 
			NormalDenyCount = 
				new Counter(NormalDenyCountName, NormalDenyCountDesc);
			monFacility.AddInstrument((Instrument) NormalDenyCount,
							 "http://namespace.brilerix.com/amf",
							 true); 

			MgmtPermitCount = 
				new Counter(MgmtPermitCountName, MgmtPermitCountDesc);
			monFacility.AddInstrument((Instrument) MgmtPermitCount,
							 "http://namespace.brilerix.com/amf",
							 true); 
			MgmtDenyCount = 
				new Counter(MgmtDenyCountName, MgmtDenyCountDesc);
			monFacility.AddInstrument((Instrument) MgmtDenyCount,
							 "http://namespace.brilerix.com/amf",
							 true); 
		}
		
		// Registers the "securityFacility" tag in the amf namespace, together with the security
		// settings namespace, with the backplane.
		bp.RegisterConfigurationNode("http://namespace.brilerix.com/amf", SECURITY_FACILITY_TAG, SECURITY_FACILITY_NS);

	}

	override public void InitializationComplete()
	{
	}

	public virtual Backplane GetBackplane()
	{
		return Backplane;
	}

	internal virtual Counter GetNormalPermitCounter()
	{
		return NormalPermitCount;
	}

	internal virtual Counter GetNormalDenyCounter()
	{
		return NormalDenyCount;
	}

	internal virtual Counter GetMgmtPermitCounter()
	{
		return MgmtPermitCount;
	}

	internal virtual Counter GetMgmtDenyCounter()
	{
		return MgmtDenyCount;
	}

	/// <summary>
	/// Shorthand for a reply with no attributes, for example &lt;ap:authzControlOkay/&gt;.
	/// </summary>
	internal static String GenCmdOkayResponse(String cmd) {
		return GenCmdOkayResponse(cmd, null);
	}

	/// <summary>
	/// Builds the reply as plain text. cmd prefixes both the Response wrapper and the Okay element.
	/// attrs, when not null, is inserted verbatim after a space, so it must already be well-formed
	/// attribute text such as from="a" to="b".
	/// </summary>
	internal static String GenCmdOkayResponse(String cmd, String attrs) {
		StringBuilder sb = new StringBuilder();

		sb.Append("<soap:Envelope xmlns:soap=\"");
		sb.Append("http://schemas.xmlsoap.org/soap/envelope/");
		sb.Append("\">\n");

		sb.Append("<soap:Body>");
			sb.Append("<ap:");
				sb.Append(cmd);
				sb.Append("Response xmlns:ap=\"");
				sb.Append("http://namespace.brilerix.com/amf");
				sb.Append("\">\n");
				sb.Append("<ap:");
					sb.Append(cmd);
					sb.Append("Okay");
					if (attrs != null) {
						sb.Append(" ");
						sb.Append(attrs);
					}
					sb.Append("/>");
				sb.Append("</ap:");
				sb.Append(cmd);
				sb.Append("Response>");
		sb.Append("</soap:Body>");
		sb.Append("</soap:Envelope>");
		
		return sb.ToString();
	}

}

}
