/*
 * Registers the HTTP request information module and tracks which configurator is current. The
 * constructor installs a default configurator, GetConfigurator creates a fresh one for each
 * configuration pass, and that configurator replaces the current one through
 * SetCurrentConfigurator when its pass completes.
 */
using BrileRix.AgentNS;
using BrileRix.Logging;
using BrileRix.Util.Text;

namespace BrileRix.Security.PIP.HttpInfo
{
	public class HttpRequestInfoModule : Module
	{
		private const string MODULE_NAME = Package.NAME;
		private const string MODULE_DESC = "HTTP Request Information Module";
		private const string MODULE_VER = "1.0";

		private const string CLASS_LOCAL = "HttpRequestInfoModule";
		private static readonly string CLASS_NAME = MODULE_NAME + "." + CLASS_LOCAL;

		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		private static TextManager Errors = Package.Errors;

		private Backplane Backplane = null;
		private HttpRequestInfoConfigurator HttpConfig = null;

		public HttpRequestInfoModule()
			:base(MODULE_NAME,MODULE_DESC,MODULE_VER)
		{
			// Gives callers a configurator, with both flags false, before any configuration pass
			// has completed.
			HttpConfig = new HttpRequestInfoConfigurator(this);
		}
			
		public override ExtensionConfig GetConfigurator()
		{
			// Returns a new instance each time; it becomes current only once its
			// ConfigurationComplete runs.
			return new HttpRequestInfoConfigurator(this);
		}

		public virtual HttpRequestInfoConfigurator GetCurrentConfigurator()
		{
			return HttpConfig;
		}
		
		public virtual void SetCurrentConfigurator(HttpRequestInfoConfigurator config)
		{
			HttpConfig = config;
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
