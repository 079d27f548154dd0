/*
 * Wraps a policy store configuration element together with its encryptor and backplane. The
 * constructor finds the amf controller and controllerConfiguration child elements and keeps the
 * controller text, trimmed. NewInstance reads the controller name and loads that type by name. It
 * returns an SKConfigJDBC when the type is a DBController. If the controller element is missing or
 * the type does not qualify, it throws PRPException. GetValue and SetValue read and write path
 * values below the kept element in the amf namespace.
 */
using System;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Util;
using BrileRix.DataStore;
using BrileRix.AgentNS;
using BrileRix.Util.Security;
using System.Xml;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Security.PRP.Util;
using BrileRix.Framework.Lang;
using BrileRix.Framework;
using BrileRix.Security.PRP.Storekeeper;

namespace BrileRix.Security.PRP.Storekeeper
{
	using Common = BrileRix.Security.PRP.Util.Common;
	using DOM = BrileRix.Xmlaccess.Xml.DOM;

	/// <summary>
	/// This class holds configuration information.
	/// </summary>
	public abstract class SKConfig : DataStoreConfig {
        /// <summary>
        /// Prefix for tag names in messages; for example, CONTROLLER_TAG becomes "ap:controller"
        /// and CFGBASE "ap:controllerConfiguration".
        /// </summary>
        protected internal static readonly String AP_PFX = "ap" + ":";
		public static readonly String CONTROLLER_TAG = AP_PFX + Storekeeper.SKConfig.CONTROLLER_ELEM_NAME;
		public static readonly String CONTROLLER_CONFIG_TAG = AP_PFX + Storekeeper.SKConfig.CONTROLLER_CONFIG_ELEM_NAME;
		public static readonly String CFGBASE = Storekeeper.SKConfig.CONTROLLER_CONFIG_TAG;
		public const String CONTROLLER_ELEM_NAME = "controller";
		public const String CONTROLLER_CONFIG_ELEM_NAME = "controllerConfiguration";

		protected internal Encryptor Encryptor;
		protected internal XmlElement PsConfigElem;
		protected internal XmlElement CtlrElem;
		protected internal XmlElement CtlrConfigElem;
		protected internal String Controller;
		/// <summary>
		/// Defaults to false and is changed only through the internal setter. PolicyStoreAction
		/// reads it to decide whether to import the default policies.
		/// </summary>
		private bool InitialConfiguration;
		private Backplane BackplaneRef;

		protected internal SKConfig(XmlElement psConfigElem, Encryptor encr, Backplane bp) {
            _AP_Init();
			Encryptor = encr;
			PsConfigElem = psConfigElem;
			CtlrElem = DOM.GetChildElement(psConfigElem, "http://namespace.brilerix.com/amf", CONTROLLER_ELEM_NAME);
			CtlrConfigElem = DOM.GetChildElement(psConfigElem, "http://namespace.brilerix.com/amf", CONTROLLER_CONFIG_ELEM_NAME);
			// Surrounding whitespace is removed, so a padded class name in the element still
			// matches.
			Controller = DOM.GetText(CtlrElem);
			if (Controller != null) {
				Controller = Controller.Trim();
			}
			BackplaneRef = bp;
		}

		public virtual XmlElement GetConfig() {
			return PsConfigElem;
		}

		public virtual String GetController() {
			return Controller;
		}

		public virtual Encryptor GetEncryptor() {
			return Encryptor;
		}

		public virtual String GetValue(String path) {
			return Common.GetPathValue(PsConfigElem, path, "http://namespace.brilerix.com/amf");
		}

		public virtual void SetValue(String path, String value) {
			Common.SetPathValue(PsConfigElem, path, value, "http://namespace.brilerix.com/amf");
		}

		public virtual  bool IsInitialConfiguration() {
			return InitialConfiguration;
		}

		internal virtual void SetInitialConfiguration(bool initConfig) {
			InitialConfiguration = initConfig;
		}

		public virtual Backplane GetBackplane() {
			return BackplaneRef;
		}
		
		/// <summary>
		/// Builds a configuration without an encryptor or backplane by passing null for both.
		/// </summary>
		public static SKConfig NewInstance(XmlElement psConfigElem) {
			return NewInstance(psConfigElem, null, null);
		}

		public static SKConfig NewInstance(XmlElement psConfigElem, Encryptor encryptor, Backplane bp) {
			// factory to instantiate subclasses
			
			String controller = Common.GetPathValue(psConfigElem, CONTROLLER_ELEM_NAME, "http://namespace.brilerix.com/amf");
			if (controller == null) {
				throw new PRPException("<" + CONTROLLER_TAG + "> tag not found in policy store configuration.");
			}

			Type cttrCls = null;
			// A ReflectionTypeLoadException is treated as an unknown type, which leads to the
			// unknown-controller PRPException below.
			try {
				cttrCls = ReflectionSupport.ClassForName(controller);
			}
			catch (System.Reflection.ReflectionTypeLoadException re) {
				cttrCls = null;
			}

			// Any type assignable to DBController qualifies; for example, a controller naming
			// DBControllerCleanInit yields an SKConfigJDBC.
			if (cttrCls != null && typeof(BrileRix.Security.PRP.Storekeeper.DBController).IsAssignableFrom(cttrCls)) {
				try {
					return new SKConfigJDBC(psConfigElem, encryptor, bp);
				}
				catch (InvalidEncryptionException ex) {
					PRPException pex = new PRPException("Encryption Exception in node: " + psConfigElem.Name, ex);
					if ((object) pex == ex) {
						throw;
					}
					else {
						throw pex;
					}
				}
			}
			else {
				throw new PRPException("Unknown controller class found in policy store configuration: " + controller);
			}
		}
        /// <summary>
        /// Clears the fields before the constructor assigns them.
        /// </summary>
        private void _AP_Init()
        {
            Encryptor = null;
            PsConfigElem = null;
            CtlrElem = null;
            CtlrConfigElem = null;
            Controller = null;
        }
	}
}
