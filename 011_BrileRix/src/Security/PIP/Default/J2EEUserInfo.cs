namespace BrileRix.Security.PIP.Default
{
	using BrileRix.Framework;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.Util;
	using BrileRix.AgentNS;
	using BrileRix.Logging;
	using BrileRix.Util.Text;
	using BrileRix.Xmlaccess.Intrinsics;

	/// <summary>An extension module that supplies information about
	/// the user, client, etc. in the form of a context document.
	/// </summary>
	public class J2EEUserInfo : Module
	{
		private const string MODULE_NAME = "com.brilerix.security.pip.j2ee";
		private const string MODULE_DESC = "J2EE User Information Module";
		private const string MODULE_VER = "1.0";

		private const string CLASS_LOCAL = "J2EEUserInfo";
		private static readonly string CLASS_NAME
			= MODULE_NAME + "." + CLASS_LOCAL;

		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		private static TextManager Errors = Package.Errors;


		private Backplane Backplane = null;
		private J2EEUserInfoConfigurator J2eeConfig = null;


		/// <summary>A new instance of this module, to be 
		/// configured by a later call of <code>Configure</code>.
		/// </summary>
		public J2EEUserInfo() : base(MODULE_NAME, MODULE_DESC, MODULE_VER)
		{
			// The constructor makes a configurator so the role function installed by Initialize
			// has a role provider before any configuration completes. Until ConfigProcessStep
			// runs, that configurator's own role provider field is null.
			J2eeConfig = new J2EEUserInfoConfigurator(this);
		}

		/// <summary>Creates a new, as-yet inactive instance of J2EEUserInfoConfigurator
		/// to be filled in by a future call of J2EEUserInfoConfigurator.</summary>
		/// <returns>The new <code>J2EEUserInfoConfigurator</code> instance.</returns>
		/// <seealso cref="ExtensionConfig"/>
		public override ExtensionConfig GetConfigurator()
		{
			// This returns a fresh configurator, not the current one. A configuration pass fills
			// it in, and only ConfigurationComplete makes it current, so an aborted pass leaves
			// the running configuration as it was.
			return new J2EEUserInfoConfigurator(this);
		}

		/// <summary>Returns the current configuration.</summary>
		/// <returns>The current configuration.</returns>
		public virtual J2EEUserInfoConfigurator GetCurrentConfigurator()
		{
			return J2eeConfig;
		}


		/// <summary>Sets the current configuration.</summary>
		/// <param name="config">The configuration to be installed as the
		/// current configuration.</param>
		public virtual void SetCurrentConfigurator(J2EEUserInfoConfigurator config)
		{
			this.J2eeConfig = config;
		}


		/// <summary>Initializes the module, installing the <code>isUserInRole</code> xpath function.</summary>
		/// <param name="bp">The Backplane (XTS agent) within which this module is running.</param>
		public override void Initialize(Backplane bp)
		{
			Backplane = bp;
			// This installs isUserInRole against the constructor's configurator.
			// ConfigurationComplete installs it again with the chosen role provider and replaces
			// this one.
			FunctionManager.InstallFunction(new IsUserInRoleDesc(), new IsUserInRoleExec(J2eeConfig));
		}


		/// <summary>A notification that all modules are now initialized.</summary>
		public override void InitializationComplete()
		{
		}
	}
}
