namespace BrileRix.AgentSec.Authz {
using System;
using System.Xml;
using Element = System.Xml.XmlElement;
using DOM = BrileRix.Xmlaccess.Xml.DOM;
using Logger = BrileRix.Logging.Logger;
using TextManager = BrileRix.Util.Text.TextManager;
using Support = BrileRix.Framework.Support;
		
	/// <summary> Factory utility for configuring an authorization strategy.
	/// <p>
	/// The <code>authzConfig</code> substructure is unpacked and the
	/// configurator for the enabled strategy, if any, is pulled out and
	/// returned.
	/// 
	/// </summary>
	public class StrategyFactory {
		/// <summary> Returns a new configured strategy based on the configuration element
		/// <code>azCfg</code>.
		/// </summary>
		public static Strategy NewStrategy(AuthzFacilityConfigurator azCfg, Element elem) {
			// The current strategy tag is checked first; the obsolete tag is read only when the
			// current one is absent.
			Element azCfgElem = DOM.GetChildElement(elem, "http://namespace.brilerix.com/amf", STRATEGY_TAG);
			if (azCfgElem == null) {
				azCfgElem = DOM.GetChildElement(elem, "http://namespace.brilerix.com/amf", OBSOLETE_STRATEGY_TAG);
			}
				
			// No strategy element under either tag returns null, which means authorization is off
			// rather than a config error.
			if (azCfgElem == null) {
				// This is an OK configuration (i.e., one in which authorization
				// is not turned on...
				return null;
			}
			
			// The type attribute wins; an absent or empty attribute falls back to the element's
			// trimmed text, as in older configs.
			String stratType	= azCfgElem.GetAttribute(TYPE_ATTR);
			if (Object.ReferenceEquals(stratType, null) || "".Equals(stratType)) {
				// check old style...
				stratType = DOM.GetTrimmedText(azCfgElem);
				// Null text becomes "" so the chain below reports it as an unknown type rather
				// than failing on null.
				if (Object.ReferenceEquals(stratType, null)) {
					stratType = "";
				}
			}

			Strategy result = null;
			// Type names match exactly and are case-sensitive; anything else throws
			// StrategyConfigException carrying the element.
			if (STRAT_TYPE_ALL.Equals(stratType)) {
				result = new PermissiveStrategy(azCfg);
			} else {
				if (STRAT_TYPE_NONE.Equals(stratType)) {
					result = new RestrictiveStrategy(azCfg);
				} else {
					if (STRAT_TYPE_PRP.Equals(stratType)) {
						result = new PRPStrategy(azCfg);
					} else {
					    if (STRAT_TYPE_SSO.Equals(stratType)) {
					        result = new SSOStrategy(azCfg);
					    } else {
					        if (STRAT_TYPE_ROLES.Equals(stratType)) {
					            // Only the role strategy also gets the element, to read its own
					            // settings from it.
					            result = new RoleStrategy(azCfg, azCfgElem);
						    } else {
						    	String badType = Errors.GetText("bad-authz-strategy-unknown", stratType);
						    	throw new StrategyConfigException(badType, azCfgElem);
						    }
					   }
					}
				}
			}
			
			return result;
		}

		internal const System.String STRATEGY_TAG = "strategy";
		internal const System.String OBSOLETE_STRATEGY_TAG = "startupOverPolicy";
		internal const System.String TYPE_ATTR = "type";

		private static readonly System.String CLASS_NAME = "com.brilerix.agent.authz" + "." + CLASS_LOCAL;

		private const System.String CLASS_LOCAL = "StrategyFactory";

		private static Logger Logger = Logger.GetLogger(CLASS_NAME);
		
		private const System.String STRAT_TYPE_ALL = "permitAll";
		private const System.String STRAT_TYPE_NONE = "permitNone";
		/// <summary>
		/// Must stay equal to SSOStrategy's strategy name.
		/// </summary>
		private const System.String STRAT_TYPE_SSO = "permitBrileRixSSO";
		private const System.String STRAT_TYPE_PRP = "usePolicyStore";
		private const System.String STRAT_TYPE_ROLES = "permitRoles";

		private static TextManager Errors = Package.Errors;
	} // StrategyFactory   
} 
