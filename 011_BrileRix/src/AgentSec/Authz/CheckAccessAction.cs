/*
 * Carries out the authorization check for one checkAccess element when the agent notifies it. Each
 * call builds an OperationDescriptor from the context and dumps the context documents at FINEST.
 * It then asks the effective strategy for a Verdict, bumps the matching permit or deny counter of
 * the facility and returns the verdict's result. The strategy is the element's own, built at
 * construction, or else the facility strategy read from the configurator at call time.
 */
using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Logging;
using BrileRix.Instruments;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Security.PIP;
using BrileRix.Security.PRP;
using BrileRix.Util.Text;

using System;
using System.Xml;

using Action = BrileRix.AgentNS.Action;

namespace BrileRix.AgentSec.Authz {
  // ============================================================================
  public class CheckAccessAction : Action {
    // --------------------------------------------------------------------------
    private static readonly string CLASS_NAME = Support.ToString(
      "com.brilerix.agent.authz") + ".CheckAccessAction";
    private static Logger Logger = Logger.GetLogger(CLASS_NAME);
    private static TextManager Errors = Package.Errors;
    // --------------------------------------------------------------------------
    private AuthzFacilityConfigurator AzCfg = null;
    private Strategy Strategy = null;
    // --------------------------------------------------------------------------
    private Counter MgmtPermitCount = null;
    private Counter MgmtDenyCount = null;
    private Counter NormalPermitCount = null;
    private Counter NormalDenyCount = null;
    // --------------------------------------------------------------------------
    public CheckAccessAction(AgentConfig newConf, XmlNode root,
    AuthzFacilityConfigurator azCfg) : base(newConf, root) {
      AzCfg = azCfg;

      AuthzFacility af = azCfg.GetAuthzFacility();
      MgmtPermitCount = af.GetMgmtPermitCounter();
      MgmtDenyCount = af.GetMgmtDenyCounter();

      NormalPermitCount = af.GetNormalPermitCounter();
      NormalDenyCount = af.GetNormalDenyCounter();


      Logger.Log(Level.FINE, "new <checkAccess> Action");

      // A reference element is resolved through Resolve instead of being parsed, so its own
      // Strategy stays null.
      if (!IsAnyReference()) {
        Configure(newConf, root);
      }
    }
    // --------------------------------------------------------------------------
    public override String GetSynopsis() {
      if (IsAnyReference()) {
        // A reference reports the synopsis of the action it resolves to.
        return Resolve().GetSynopsis();

      } else {
        return "checkAccess";
      }
    }
    // --------------------------------------------------------------------------
    public override Action.Result Notify(Context ctx) {
      // Checked once so the user lookup and both log messages are only built at FINE. The
      // OperationDescriptor constructor throws ActionException when the operationInformation
      // document is missing or unreadable, and then no verdict is reached and no counter changes.
      bool f = Logger.IsLoggable(Level.FINE);
      String log = null;
      String user = null;

      // ------------------------------------------------------------------------
      OperationDescriptor opDesc = new OperationDescriptor(ctx);

      if (f) {
        user = UserInfoHelper.WhoAmI(ctx);
        string str = GetEffectiveStrategy().ToString();

        log = Errors.GetText("log-check-access", (Object)opDesc, (Object)(user), (Object)str);

        Logger.Log(Level.FINE, log);
      }

      // ------------------------------------------------------------------------
      // dump the context documents

      ContextDumper.ToLog(ctx);

      // ------------------------------------------------------------------------
      Verdict verdict = null;
      // Judge also receives this action. TheVerdict picks the counter: 1 counts a permit, -1
      // counts a deny, and any other value, such as 0, counts neither.
      verdict = GetEffectiveStrategy().Judge(ctx, opDesc, this);

      if (verdict.TheVerdict == 1) {
        // Management operations, as IsManagementOp decides, are counted apart from normal ones.
        if (opDesc.IsManagementOp()) {
          if (MgmtPermitCount != null) {
            MgmtPermitCount.Increment();
          }
        } else {
          if (NormalPermitCount != null) {
            NormalPermitCount.Increment();
          }
        }

      } else if (verdict.TheVerdict == -1) {
        if (opDesc.IsManagementOp()) {
          if (MgmtDenyCount != null) {
            MgmtDenyCount.Increment();
          }
        } else {
          if (NormalDenyCount != null) {
            NormalDenyCount.Increment();
          }
        }
      }

      // Reuses the user found before judging instead of looking it up again.
      if (f) {
        log = Errors.GetText("verdict-with-user-is", (Object)opDesc,
          (Object)(user), (Object)(verdict));

        Logger.Log(Level.FINE, log);
      }

      // ------------------------------------------------------------------------
      return verdict.Result;
    }
    // --------------------------------------------------------------------------
    private Strategy GetEffectiveStrategy() {
      // A per-element strategy takes priority; a reference uses the strategy of the action it
      // resolves to; otherwise the facility strategy is read at each call, not captured at construction.
      if (Strategy == null && IsAnyReference() && Resolve() is CheckAccessAction) {
        return ((CheckAccessAction)Resolve()).GetEffectiveStrategy();
      }
      if (Strategy == null) {
        return AzCfg.GetFacilityStrategy();

      } else {
        return Strategy;
      }
    }
    // --------------------------------------------------------------------------
    private void Configure(AgentConfig conf, XmlNode root) {
      String errmsg = null;

      // Nodes that are not elements get no strategy of their own.
      if (root is XmlElement) {
        XmlElement elem = (XmlElement)root;

        try {
          // On either exception Strategy stays null, and a null from the factory leaves it null
          // too. In both cases GetEffectiveStrategy falls back to the facility strategy, so a
          // badly configured element is still judged.
          Strategy = StrategyFactory.NewStrategy(AzCfg, elem);

        } catch (StrategyConfigException e) {
          errmsg = e.Message;
          Logger.Log(Level.SEVERE, errmsg);
          conf.ReportError(AgentConfig_Constants.ERROR, e.GetBadNode(), e, errmsg);

        } catch (Exception e) {
          errmsg = Errors.GetText("bad-authz-strategy-exception", (Object)e);
          Logger.Log(Level.SEVERE, errmsg);
          conf.ReportError(AgentConfig_Constants.ERROR, elem, e, errmsg);
        }
      }
    }
    // --------------------------------------------------------------------------
    // --------------------
    protected internal override bool DoMayPivot() {
      return true;
    }
  }
}
