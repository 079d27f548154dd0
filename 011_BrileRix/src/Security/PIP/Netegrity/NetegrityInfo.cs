/*
 * Registers the Netegrity information module and holds its current configurator. The constructor
 * installs an initial configurator, GetConfigurator returns a new one on each call, and
 * SetCurrentConfigurator replaces the one that GetCurrentConfigurator returns.
 */
using BrileRix.AgentNS;
using BrileRix.Logging;
using BrileRix.Util.Text;

namespace BrileRix.Security.PIP.Netegrity
{
	public class NetegrityInfo : Module
	{
		public const string MODULE_NAME = "com.brilerix.security.pip.netegrity";
		private const string MODULE_DESC = "Netegrity Information Module";
		private const string MODULE_VER = "1.0";

		private const string CLASS_LOCAL = "NetegrityInfo";
		private static readonly string CLASS_NAME = MODULE_NAME + "." + CLASS_LOCAL;

		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		private static TextManager Errors = Package.Errors;

		private Backplane Backplane = null;
		private NetegrityInfoConfigurator NtyConfig = null;

		public NetegrityInfo()
			:base(MODULE_NAME,MODULE_DESC,MODULE_VER)
		{
			// Ensures that GetCurrentConfigurator has an instance to return before any replacement
			// is set.
			NtyConfig = new NetegrityInfoConfigurator(this);
		}
			
		public override ExtensionConfig GetConfigurator()
		{
			// Returns a new instance on each call rather than the current one.
			return new NetegrityInfoConfigurator(this);
		}

		public virtual NetegrityInfoConfigurator GetCurrentConfigurator()
		{
			return NtyConfig;
		}
		
		public virtual void SetCurrentConfigurator(NetegrityInfoConfigurator config)
		{
			NtyConfig = config;
		}

		public override void Initialize(Backplane bp)
		{
			Backplane = bp;
		}

		public override void InitializationComplete()
		{
		}
	}
}
