namespace BrileRix.AgentSec.MsgSec.XMLEnc {
	using System;

	using BrileRix.AgentNS;
	using BrileRix.Framework;
	using BrileRix.Framework.Util;
	using BrileRix.Xmlaccess.Digester;
	using BrileRix.Xmlaccess.Xml;
	using BrileRix.Logging;
	using BrileRix.Util.Text;
	using BrileRix.Instruments;
	using BrileRix.DOM;
	using BrileRix.Common.MsgSec.XmlEnc;
	using BrileRix.Security.Util;

	/// <summary>
	/// The Agent module that provides XML encryption behaviors.
	/// Behaviors include:
	/// <UL>
	///   <LI> Encrypting portions of XML documents </LI>
	///   <LI> Decrypting portions of XML documents </LI>
	/// </UL>
	/// The encryption and decryption is compliant with the
	/// <code>http://www.w3.org/2001/04/xmlenc-core</code> specification.
	/// </summary>
	public class XmlEncModule : Module {

		/// <summary>
		/// The name of this class, without the package name.
		/// </summary>
		private const String CLASS_LOCAL = "XmlEncModule";

		/// <summary>
		/// The name of this class.
		/// </summary>
		private static readonly String CLASS_NAME = Package.NAME + "." + CLASS_LOCAL;

		/// <summary>
		/// The name of this module.
		/// </summary>
		private const String MODULE_NAME = "com.brilerix.msgsec.xmlenc";

		/// <summary>
		/// A description of this module.
		/// </summary>
		private const String MODULE_DESC = "BrileRix's XML Encryption module";

		/// <summary>
		/// The VERSION of this module.
		/// </summary>
		private const String MODULE_VER = "1.0";

		/// <summary>
		/// The name of the instrument for tracking the number of encryptions
		/// performed by this Agent module.
		/// </summary>
		public const String ENCRYPTS_PERFORMED_NAME = "ap:EncryptionsPerformed";

		/// <summary>
		/// The description of the instrument for tracking the number of encryptions
		/// performed by this Agent module.
		/// </summary>
		private const String ENCRYPTS_PERFORMED_DESC = "Number of encryptions performed";

		/// <summary>
		/// The name of the instrument for tracking the number of decryptions
		/// performed by this Agent module.
		/// </summary>
		public const String DECRYPTS_PERFORMED_NAME = "ap:DecryptionsPerformed";

		/// <summary>
		/// The description of the instrument for tracking the number of decryptions
		/// performed by this Agent module.
		/// </summary>
		private const String DECRYPTS_PERFORMED_DESC = "Number of decryptions performed";

		/// <summary>
		/// The <code>Logger</code> for this instance.
		/// </summary>
		private static Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);

		/// <summary>
		/// The error message <code>TextManager</code> for this instance.
		/// </summary>
		private static TextManager Errors = Package.Errors;

		/// <summary>
		/// Instruments used by this Agent module.
		/// </summary>
		private IJList XmlEncInstruments;

		/// <summary>
		/// Instrument that tracks the number of encryptions performed by this Agent module.
		/// </summary>
		private Counter EncryptsPerformed;

		/// <summary>
		/// Instrument that tracks the number of decryptions performed by this Agent module.
		/// </summary>
		private Counter DecryptsPerformed;

		/// <summary>
		/// Reference to the core backplane for this Agent module.
		/// </summary>
		private Backplane Backplane;

		/// <summary>
		/// Settings for this module.
		/// </summary>
		private XmlEncModuleConfigurator XmlEncConfig;
		/// <summary>
		/// Constructor
		/// </summary>
		public XmlEncModule()
				: base(MODULE_NAME, MODULE_DESC, MODULE_VER) {
			// Starting with a configurator means GetCurrentConfigurator is not null before the
			// first configuration pass completes.
			XmlEncConfig = new XmlEncModuleConfigurator(this);
		}

		/// <summary>
		/// Gets a configurator instance to be used by this Agent module.
		/// </summary>
		/// <returns> Configurator, for use by this Agent module, not yet null-checked. </returns>
		public override ExtensionConfig GetConfigurator() {
			// Each configuration pass gets a fresh configurator. It becomes current only in its
			// ConfigurationComplete, so a pass that aborts leaves the previous configurator in
			// use.
			return new XmlEncModuleConfigurator(this);
		}

		/// <summary>
		/// Gets this module's current configurator object.
		/// </summary>
		/// <returns> configuration for this module. </returns>
		public virtual XmlEncModuleConfigurator GetCurrentConfigurator() {
			return XmlEncConfig;
		}

		/// <summary>
		/// Sets this module's current configurator object.
		/// </summary>
		///
		/// <param name="config"> the new configuration object. </param>
		internal virtual void SetCurrentConfigurator(XmlEncModuleConfigurator config) {
			// Called from XmlEncModuleConfigurator.ConfigurationComplete once a pass has finished.
			this.XmlEncConfig = config;
		}

		/// <summary>
		/// Initializes this module, providing it a reference
		/// to the agent's core backplane.
		/// </summary>
		///
		/// <param name="bp"> the core backplane. </param>
		public override void Initialize(Backplane bp) {
			// The backplane is kept so that GetBackplane can hand it out later.
			Backplane = bp;
		}

		public override void InitializationComplete() {
		}

		/// <summary>
		/// Retrieves a reference to the core backplane.
		/// </summary>
		///
		/// <returns> a reference to the core backplane. </returns>
		public virtual Backplane GetBackplane() {
			return Backplane;
		}

		/// <summary>
		/// Retrieves the <code>List</code> of <code>Instrument</code>s
		/// contributed by this module.
		/// </summary>
		///
		/// <returns> <code>List</code> of <code>Instrument</code>s contributed by this module. </returns>
		public virtual IJList GetInstruments() {
			return XmlEncInstruments;
		}
	 }
}
