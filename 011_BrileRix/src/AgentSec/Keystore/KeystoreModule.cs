namespace BrileRix.AgentSec.Keystore {
using System;
using Object = System.Object;
using String = System.String;
using Action = BrileRix.AgentNS.Action;
using Backplane = BrileRix.AgentNS.Backplane;
using Context = BrileRix.AgentNS.Context;
using ExtensionConfig = BrileRix.AgentNS.ExtensionConfig;
using Logger = BrileRix.Logging.Logger;
using Module = BrileRix.AgentNS.Module;
using TextManager = BrileRix.Util.Text.TextManager;
using Support = BrileRix.Framework.Support;
		
	public class KeystoreModule : Module {
		/// <summary>
		/// The name of the messaging operation used to query and manage keystore
		/// configuration.
		/// </summary>
		public const System.String KEYSTORE_MANAGEMENT_OP = "keystoreQuery";
		
		/// <summary>The backplane this module was initialized with.</summary>
		private Backplane _bp = null;
		
		/// <summary>Configurator for this module</summary>
		private KeystoreModuleConfigurator _ksConfig;
		
		// ctor
		public KeystoreModule():base(MODULE_NAME, MODULE_DESC, MODULE_VER) {
			// Must run before the configurator is set, because it nulls _ksConfig.
			_AP_Init();
			this._ksConfig = new KeystoreModuleConfigurator(this);
		} // KeystoreModule
		
		/// <summary> Return the configurator for this module.</summary>
		/// <returns> configurator
		/// </returns>
		public override ExtensionConfig GetConfigurator() {
			// Returns a new configurator on every call. It is separate from the current one until
			// it is passed to SetCurrentConfigurator.
			return new KeystoreModuleConfigurator(this);
		} // getConfigurator
		
		/// <summary> Gets the extension configurator for this module.</summary>
		/// <returns> the current configurator
		/// </returns>
		public virtual KeystoreModuleConfigurator GetCurrentConfigurator() {
			return this._ksConfig;
		} // getCurrentConfigurator
		
		/// <summary> Sets the current configurator.</summary>
		/// <param name="config">the new configurator
		/// </param>
		internal virtual void SetCurrentConfigurator(KeystoreModuleConfigurator config) {
			this._ksConfig = config;
		} // setCurrentConfigurator
		
		/// <summary> Initializes this module. Sets the backplane reference 
		/// and registers the keystore management operation with the messaging system.
		/// </summary>
		/// <param name="bp">the backplane for this runtime
		/// </param>
		public override void  Initialize(Backplane bp) {
			this._bp = bp;
			// bp must not be null. The handler looks up the current configurator for each message,
			// so a later SetCurrentConfigurator takes effect without registering again.
			bp.GetMessagingSystem().RegisterMessageHandler(KEYSTORE_MANAGEMENT_OP, new KeystoreOperation(
                                                                                                         this
                                                                                                        , this));
		} // initialize

        public override void InitializationComplete() {}

        public virtual Backplane GetBackplane() {
			// Null until Initialize has run.
			return this._bp;
		} // getBackplane
		
		/// <summary>Module name </summary>
		private const System.String CLASS_LOCAL = "KeystoreModule";
		public const System.String MODULE_NAME = "com.brilerix.keystore";
		
		/// <summary>Module description</summary>
		private const System.String MODULE_DESC = "BrileRix's Keystore module";
		
		/// <summary>Module version</summary>
		private const System.String MODULE_VER = "1.0";
		
		// Logging, error handling utilities...
		private static readonly System.String CLASS_NAME = "com.brilerix.agent.keystore" + "." + CLASS_LOCAL;
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		private static TextManager Errors = Package.Errors;
		
		/// <summary> An operation whose only behavior is to dispatch configuration
		/// management requests (via the enclosing <code>KeystoreModule</code>
		/// instance) to its current configurator.
		/// 
		/// </summary>
		public class KeystoreOperation : Action {
			public KeystoreOperation(KeystoreModule _AP_this, KeystoreModule km) : base("Keystore management operation") {
				this._AP_this = _AP_this;
				this._km = km;
			} // KeystoreOperation
			
			/// <summary>
			/// Dispatches the message encapsulated in
			/// <code>ctx</code> to the currently configured specialized configurator.
			/// </summary>
			/// <param name="ctx">the context for this message / authN data combination
			/// </param>
			/// <returns> determined by specialized configurator
			/// </returns>
			public override Result Notify(Context ctx) {
                // With no module or no current configurator, the message gets a null result
                // instead of an exception.
                if (!(_km == null || _km.GetCurrentConfigurator() == null))
                    return _km.GetCurrentConfigurator().DispatchMessage(ctx);
                
                return null;
            }
			
			public override System.String GetSynopsis() {
				return ("Keystore management operation");
			} // getSynopsis
			private KeystoreModule _AP_this;
			
			/// <summary>Trivial reference to enclosing module instance.</summary>
			private KeystoreModule _km;
		} // KeystoreOperation
		private void  _AP_Init() {
			_bp = null;
			_ksConfig = null;
		}
	} // KeystoreModule
}
