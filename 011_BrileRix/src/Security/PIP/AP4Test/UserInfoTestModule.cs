using BrileRix.AgentNS;
using BrileRix.Logging;
using BrileRix.Util.Text;

namespace BrileRix.Security.PIP.AP4Test
{
    /// <summary>An {@link BrileRix.AgentNS.Extension extension} for
    /// testing the plug-in point for User Information Providers.
    ///
    /// @version   2.7
    ///
    /// </summary>
    public class UserInfoTestModule:Module
    {
        /// <summary>
        /// The module name is the package name, the same name under which this package's logger and
        /// error texts are looked up.
        /// </summary>
        public const string MODULE_NAME = Security.PIP.AP4Test.Package.NAME;
        private const string MODULE_DESC = "BrileRix User Information Test Module";
        private const string MODULE_VER = "1.0";

        // Static field declarations
        internal const string USER_INFO_DOC_NAME = "userInformation";
        /// <summary>
        /// Element that holds the caller's user id in the userInformation document. IsUserInRole
        /// reads it back by this name.
        /// </summary>
        internal const string USER_IDENTITY_TAG = "userIdentity";


        // Instance fields

        // definition of the curren configurator and param
        private UserInfoTestModuleConfigurator UiConfig;


        public UserInfoTestModule() : base(MODULE_NAME, MODULE_DESC, MODULE_VER)
        {
            // _AP_Init sets UiConfig to null, and the next line then replaces it at once.
            _AP_Init();
            // Until a configuration pass completes, the current configurator is this one, which
            // has no realm.
            UiConfig = new UserInfoTestModuleConfigurator(this);
        }

        /// <summary>Get a {@link BrileRix.AgentNS.ExtensionConfig configurator} for
        /// this extension instance.</summary>
        public override ExtensionConfig GetConfigurator()
        {
            // Each call returns a fresh configurator. It replaces the current one only when its
            // configuration completes.
            return new UserInfoTestModuleConfigurator(this);
        }

        /// <summary>Get the {@link BrileRix.AgentNS.ExtensionConfig configurator}
        /// used to configure this extension instance.</summary>
        public virtual UserInfoTestModuleConfigurator GetCurrentConfigurator()
        {
            return UiConfig;
        }

        /// <summary>Set the current {@link BrileRix.AgentNS.ExtensionConfig configurator},
        /// used to configure this extension instance.</summary>
        public virtual void SetCurrentConfigurator(UserInfoTestModuleConfigurator config)
        {
            UiConfig = config;
        }

        /// <summary>Initialize the extension instance.</summary>
        public override void Initialize(Backplane bp)
        {
        }

        /// <summary>Called when initialization of the extension instance is complete.</summary>
        public override void InitializationComplete()
        {
        }


        private void _AP_Init()
        {
            UiConfig = null;
        }
    }
}
