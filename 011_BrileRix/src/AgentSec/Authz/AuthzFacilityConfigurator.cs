/*
 * Reads the authorization part of an agent configuration and keeps the result for the
 * authorization facility. The agent drives it through StartConfigSteps, ConfigReadStep,
 * ConfigProcessStep and EndConfigSteps, then ConfigurationComplete or ConfigurationAbort. The
 * authentication config fetched in the start step is needed later, when the process step builds
 * the policy store descriptor. The read step picks the facility-wide strategy, remembers the
 * policyStore element and registers one CheckAccessAction per checkAccess element. The process
 * step turns the remembered element into a PRPUsageDescriptor and may replace the strategy.
 * Actions hold this configurator and read its strategy at call time, so a strategy swapped in
 * during the process step still reaches them.
 */
using BrileRix.AgentNS;
using BrileRix.AgentSec.Authn;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Logging;
using BrileRix.DOM;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Security.PRP;
using BrileRix.Util.Text;

using System;
using System.Xml;

namespace BrileRix.AgentSec.Authz {
  // ============================================================================
  public class AuthzFacilityConfigurator : ExtensionConfig {
    // --------------------------------------------------------------------------
    private const string CLASS_LOCAL = "AuthzFacilityConfigurator";
    // --------------------------------------------------------------------------
    private const string AUTHZ_CONFIG_TAG = "authorizationConfiguration";
    private const string CHECK_ACCESS_TAG = "checkAccess";
    private const string POLICY_STORE_TAG = "policyStore";
    // --------------------------------------------------------------------------
    private static readonly string CLASS_NAME = Support.ToString(
      "com.brilerix.agent.authz") + "." + CLASS_LOCAL;
    private static Logger Logger = Logger.GetLogger(CLASS_NAME);
    private static TextManager Errors = Package.Errors;
    // --------------------------------------------------------------------------
    private static readonly string AUTHZ_CONFIG_XPATH =
      ".//" +
      "ap" + ":" +
      AUTHZ_CONFIG_TAG ;
    
    /// <summary>
    /// Like the path above, this matches elements at any depth below the given node, here
    /// checkAccess under the ap prefix, not only direct children.
    /// </summary>
    private static readonly string CHECK_ACCESS_XPATH =
      ".//" +
      "ap" + ":" +
      CHECK_ACCESS_TAG ;
    // --------------------------------------------------------------------------
    private AuthzFacility AuthzFac = null;
    // --------------------------------------------------------------------------
    // data for configuring the PRP; see ConfigReadStep()
    private XmlNode PrpNode = null;
    /// <summary>
    /// Built in ConfigProcessStep from PrpNode. It stays null when no policy store is configured or
    /// building it threw, and the getters below then return null, false or 0.
    /// </summary>
    private PRPUsageDescriptor PrpDesc = null;
    // --------------------------------------------------------------------------
    private Strategy FacilityStrategy = null;
    /// <summary>
    /// Fallback used when no authorizationConfiguration element yields a strategy; it is created
    /// once per configurator and given this configurator.
    /// </summary>
    private Strategy DefaultDefaultStrategy = null;
    // --------------------------------------------------------------------------
    private AgentAuthnConfig AgentAuthn = null;
    // --------------------------------------------------------------------------
    internal AuthzFacilityConfigurator(AuthzFacility az) : base() {
      DefaultDefaultStrategy = new PermissiveStrategy(this);
      AuthzFac = az;
    }
    // --------------------------------------------------------------------------
    public virtual void StartConfigSteps(AgentConfig newConf) {
      Logger.Log(Level.FINE, Errors.GetText("configuring-authz-facility",
        (Object)"startConfigSteps"));
      // Kept because ConfigProcessStep passes it to PRPUsageDescriptor, so this step must run
      // before that one; the cast requires the module stored under that key to be an
      // AgentAuthnConfig.
      AgentAuthn = (AgentAuthnConfig)newConf.GetModuleConfig(
        "com.brilerix.agentAuthentication");
    }
    // --------------------------------------------------------------------------
    public virtual void ConfigReadStep(AgentConfig newConf, XmlNode configDoc,
      ConfigStep step) {
      Logger.Log(Level.FINE, Errors.GetText("configuring-authz-facility",
        (Object)"configReadStep"));

      String errmsg = null;

      // As the branch below shows, a null iterator is treated as no matching elements.
      NodeIterator i = newConf.GetNodeIterator(configDoc, AUTHZ_CONFIG_XPATH);

      if (i == null) {
        // no <authorizationConfiguration> tags found!
        FacilityStrategy = DefaultDefaultStrategy;

        Logger.Log(Level.CONFIG, Errors.GetText("no-authz-config-node"));

      } else {
        // Counts nodes only to number the log messages, so the second node is logged as 2nd; the
        // count is used for nothing else.
        int n = 0;

        for (XmlNode node = i.NextNode(); node != null; node = i.NextNode()) {
          if (Logger.IsLoggable(Level.CONFIG)) {
            n++;
            Logger.Log(Level.FINE, Errors.GetText("configuring-nth-authz-config-node", Nth(n)));
          }

          try {
            // Each element overwrites FacilityStrategy, so with several elements the last one that
            // does not throw decides the strategy. A null from that element is replaced by the
            // default further down, while a throw keeps the value from an earlier element.
            FacilityStrategy = StrategyFactory.NewStrategy(this, (XmlElement)node);

            if (FacilityStrategy == null) {
              Logger.Log(Level.CONFIG, Errors.GetText("no-authz-strategy-tag"));
            }

          } catch (StrategyConfigException e) {
            // A config exception names the node that was bad, so that node is reported; any other
            // exception reports the whole element.
            errmsg = e.Message;
            Logger.Log(Level.SEVERE, errmsg);
            newConf.ReportError(AgentConfig_Constants.ERROR, e.GetBadNode(), e, errmsg);

          } catch (Exception e) {
            errmsg = Errors.GetText("bad-authz-strategy-exception", (Object)e);
            Logger.Log(Level.SEVERE, errmsg);
            newConf.ReportError(AgentConfig_Constants.ERROR, node, e, errmsg);
          }

          // Read even when building the strategy threw, and overwritten by each later element.
          // ConfigProcessStep therefore sees the last element's policyStore child, or null if that
          // element has none.
          PrpNode = XMLUtil.GetChild(node, "http://namespace.brilerix.com/amf",
            POLICY_STORE_TAG);
        }
      }

      // Reached when nothing matched or when the last element gave no strategy; it ensures a
      // non-null strategy for the log below and for the actions.
      if (FacilityStrategy == null) {
        FacilityStrategy = DefaultDefaultStrategy;
      }

      // Logged at CONFIG so the chosen strategy shows even when FINE output is off.
      Logger.Log(Level.CONFIG, Errors.GetText("using-authz-strategy",
        (Object)(FacilityStrategy.ToString())));

      // --------

      i = newConf.GetNodeIterator(configDoc, CHECK_ACCESS_XPATH);

      if (i == null) {
        Logger.Log(Level.CONFIG, Errors.GetText("no-check-access-nodes"));

      } else {
        int n = 0;

        for (XmlNode node = i.NextNode(); node != null; node = i.NextNode()) {
          if (Logger.IsLoggable(Level.CONFIG)) {
            n++;
            Logger.Log(Level.FINE, Errors.GetText("configuring-nth-check-access-node", Nth(n)));
          }

          // Each checkAccess element becomes its own action holding this configurator, so its
          // fallback strategy is whatever FacilityStrategy holds when it runs.
          CheckAccessAction a = new CheckAccessAction(newConf, node, this);
          newConf.RegisterAction(a);
        }
      }
    }
    // --------------------------------------------------------------------------
    public virtual void ConfigProcessStep(AgentConfig newConf, ConfigStep step) {
      Logger.Log(Level.FINE, Errors.GetText("configuring-authz-facility",
        (Object)"configProcessStep"));

      String errmsg = null;

      // --------

      if ((PrpNode != null) && (FacilityStrategy is PRPStrategy)) {
        try {
          // Only reached when the chosen strategy is PRPStrategy and a policyStore element was
          // found; AgentAuthn comes from StartConfigSteps.
          PrpDesc = new PRPUsageDescriptor(newConf, PrpNode, AgentAuthn);

        } catch (AuthnConfigException e) {
          errmsg = e.Message;
          Logger.Log(Level.SEVERE, errmsg);
          newConf.ReportError(AgentConfig_Constants.ERROR, e.GetBadNode(), e.InnerException, errmsg);

          // Returning here leaves PrpNode set and PrpDesc unassigned, and the PRPStrategy remains
          // in place without a descriptor.
          return;

        } catch (PRPUsageConfigException e) {
          errmsg = e.Message;
          Logger.Log(Level.SEVERE, errmsg);
          newConf.ReportError(AgentConfig_Constants.ERROR, e.GetBadNode(), e.InnerException, errmsg);

          return;
        }

        try {
          // The accessor is fetched only to prove the store can be reached now. The result is
          // discarded, and GetPRPAccessor asks the descriptor again later.
          PRPAccessor pa = PrpDesc.GetPRPAccessor();
          Logger.Log(Level.CONFIG, Errors.GetText("using-policy-store",
            (Object)PrpDesc));

        } catch (Exception e) {
          errmsg = Errors.GetText("cannot-initialize-policy-store-access",
            e.Message);
          Logger.Log(Level.WARNING, errmsg);
          newConf.ReportError(AgentConfig_Constants.WARNING, null, e, errmsg);

          // An unreachable store demotes the facility to SSOStrategy with a warning instead of an
          // error. PrpDesc stays set, so IsPRPLocal and GetPolicyShelfLife still answer from it.
          FacilityStrategy = new SSOStrategy(this);
        }

        // Cleared once the descriptor is built; only PrpDesc is used after this point.
        PrpNode = null;

      } else {
        PrpDesc = null;

        // A PRPStrategy without a policyStore element is an error, while any other strategy simply
        // runs without a store.
        if (FacilityStrategy is PRPStrategy) {
          errmsg = Errors.GetText("cannot-use-policy-store-without-one");
          Logger.Log(Level.SEVERE, errmsg);
          newConf.ReportError(AgentConfig_Constants.ERROR, null, null, errmsg);

        } else {
          Logger.Log(Level.CONFIG, Errors.GetText("no-policy-store-tag"));
        }
      }
    }
    // --------------------------------------------------------------------------
    public virtual void EndConfigSteps(AgentConfig newConf) {
      Logger.Log(Level.FINE, Errors.GetText("configuring-authz-facility",
        (Object)"endConfigSteps"));
    }
    // --------------------------------------------------------------------------
    public virtual void ConfigurationComplete(AgentConfig newConf) {
      Logger.Log(Level.FINE, Errors.GetText("configuring-authz-facility",
        (Object)"configurationComplete"));

      // ConfigurationAbort makes no such call, so an aborted configuration is never handed to the
      // facility.
      AuthzFac.SetCurrentConfigurator(this);
    }
    // --------------------------------------------------------------------------
    public virtual void ConfigurationAbort(AgentConfig newConf) {
      Logger.Log(Level.FINE, Errors.GetText("configuring-authz-facility",
        (Object)"configurationAbort"));
    }
    // --------------------------------------------------------------------------
    public virtual AuthzFacility GetAuthzFacility() {
      return AuthzFac;
    }

    // --------------------------------------------------------------------------
    // --------------------------------------------------------------------------
    public virtual String GetName() {
      // Name and version are taken from the owning facility.
      return AuthzFac.GetName();
    }

    public virtual String GetVersion() {
      return AuthzFac.GetVersion();
    }

    public virtual PRPUsageDescriptor GetPRPUsageDescriptor() {
      return PrpDesc;
    }

    public virtual PRPAccessor GetPRPAccessor() {
      // Null when no descriptor exists; otherwise each call asks the descriptor again.
      return ((PrpDesc==null)
        ? null
        : PrpDesc.GetPRPAccessor());
    }

    public virtual bool IsPRPLocal() {
      return ((PrpDesc!=null) && PrpDesc.IsLocal());
    }

    public virtual int GetPolicyShelfLife() {
      // Returns 0 when no descriptor exists.
      return ((PrpDesc==null)
        ? 0
        : PrpDesc.GetPolicyShelfLife());
    }

    public virtual Strategy GetFacilityStrategy() {
      return FacilityStrategy;
    }

    // package-private, but accessible from CheckAccessAction
    internal virtual void SetFacilityStrategy(Strategy newStrategy) {
      FacilityStrategy = newStrategy;
    }

    // --------------------------------------------------------------------------
    // private support methods
    // --------------------------------------------------------------------------
    private static String Nth(int n) {
      // Builds an ordinal for log messages: 1 gives 1st, 2 gives 2nd and 3 gives 3rd, and any
      // other number gets th appended, so 4 gives 4th.
      String r = null;

      if (n == 1) {
        r = "1st";
      } else if (n == 2) {
        r = "2nd";
      } else if (n == 3) {
        r = "3rd";
      } else {
        r = "" + n + "th";
      }

      return r;
    }
  }
}
