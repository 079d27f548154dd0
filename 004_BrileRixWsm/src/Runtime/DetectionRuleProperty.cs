/*
 * Turns a detection rule's evaluated expression into a boolean context value. When that value is
 * true outside explain mode, it records an exception instance on the application and may mark the
 * application for termination. EvaluationComplete normalizes and stores the result, then fires the
 * exception hook, builds the instance through the overridable CreateExceptionInstance and sets the
 * termination flag. GetExplanation and IsTimerExpired use the rule's optional timer.
 */
using System;
using BrileRix.Wsm.Model;
using BrileRix.Logging;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Framework;

namespace BrileRix.Wsm.Runtime {

  public class DetectionRuleProperty: ComputedContextProperty {

    /// <summary>
    /// Shared by all instances and assigned in the static constructor.
    /// </summary>
    private static Logger Lgr;

    public DetectionRuleProperty(Application _app, ContextPropertyDef _cpDef)
        :  base(_app, _cpDef) {
    }

    protected internal override void EvaluationComplete(Object result) {
      bool logFiner =  Lgr.IsLoggable(Level.FINER);
      DetectionRuleDef drDef = (DetectionRuleDef)CpDef; // alias
      
      ExceptionHooker hook = App.GetAppDef().GetExceptionEngine().GetExceptionHook();

      string excTemplName = drDef.GetExcTemplName();
      // A JBoolean passes through unchanged. A string counts as true only if it is "true" in any
      // case, so "TRUE" gives true and "yes" gives false. Any other type, null included, becomes
      // false.
      if (result is JBoolean) {
      }
      else if (result is String)
        result = new JBoolean(StringSupport.EqualsIgnoreCase((string)result, "true"));
      else {
        Lgr.Warning("detection rule evaluation result is an unexpected data type--assuming condition is false");
        result = new JBoolean(false);
      }
      // Stored first because the checks below read it back through GetValue and GetValueAsBoolean.
      SetValue(result);
      if(excTemplName == null) {
        // Only terminator rules are expected to lack an exception name; any other rule without one
        // is logged as severe.
        if(!drDef.IsTerminator())
          Lgr.Severe("DetectionRule Expression '" + Support.ToString(drDef.GetExpression()) + "' evaluates to " + Support.ToString(GetValue()) +" HAS NO ASSOCIATED EXCEPTION NAME");
      }
      else {
        if(logFiner)
          Lgr.Finer("DetectionRule " + Support.ToString(excTemplName) +" evaluates to " + Support.ToString(GetValue()));
      }
      // Disabling suppresses only the exception record. A true terminator rule still marks
      // termination, even when it is disabled or has no name. An evaluation in explain mode only
      // explains the rule: it records nothing.
      if(GetValueAsBoolean() && !GetExplainMode()) {
        if(excTemplName != null) {
          if(drDef.IsDisabled()) {
            if(logFiner)
              Lgr.Finer("!!! Expression is TRUE; Skip Disabled DetectionRule " + Support.ToString(excTemplName));
          }
          else {
            if(logFiner)
              Lgr.Finer("!!! Expression is TRUE; Fire DetectionRule " + Support.ToString(excTemplName));
            if(hook != null)
              hook.ExceptionHook(drDef.GetExpression(),true,excTemplName);
            // The instance receives its application and template name before it is added to the
            // application.
            ExceptionInstance exc = CreateExceptionInstance();

            exc.SetAppInstance(App);
            exc.SetTemplateName(excTemplName);
            App.AddExceptionInstance(exc);
          }
        }
        if(drDef.IsTerminator()) {
          if(logFiner)
            Lgr.Finer("Application Instance will be terminated");
          if(hook != null)
            hook.ExceptionHook("termination",true,null);
          App.SetTerminationPending(true);
        }
      }
    }

    /// <summary>
    /// Subclasses can override this to supply another instance type; by default the instance is
    /// named after the rule's full name.
    /// </summary>
    protected internal virtual ExceptionInstance CreateExceptionInstance() {
      DetectionRuleDef drDef = (DetectionRuleDef)GetContextPropertyDef();
      return new ExceptionInstance(drDef.GetFullName());
    }

    public override String GetExplanation() {
      DetectionRuleDef drDef = (DetectionRuleDef)CpDef; // alias
      string expl = base.GetExplanation();
      if(drDef.GetTimer() == null)
        return expl;
      else return Support.ToString(drDef.GetTimer().ToString()) + " expired AND " + Support.ToString(expl);
		
    }

    /// <summary>
    /// A message component counts as expired when it arrived more than the timer duration after
    /// trigTime. For example, a duration of 5000 with trigTime 1000 and arrival 6500 gives 5500
    /// &gt; 5000, so the result is true.
    /// </summary>
    public virtual bool IsTimerExpired(long trigTime) {
      DetectionRuleDef drDef = (DetectionRuleDef)GetContextPropertyDef();
      if(drDef.GetTimer() == null)
        return false;
      long dur = drDef.GetTimer().GetDurationMsec();
      IJIterator it = drDef.GetExprComponents().Iterator();
      while(it.HasNext()) {
        ContextPropertyDef cpDef = (ContextPropertyDef)it.Next();
        if(cpDef is MsgCxtPropertyDef) {
          string pname = ((MsgCxtPropertyDef)cpDef).GetMsgPropName ();
          MsgCxtProperty prop = (MsgCxtProperty) App.GetContextProperty(pname);
          if(prop == null)
            return true; // something is wrong, this prop should exist
          // The first stored message with the same service, operation and phase is preferred; the
          // property itself is used when none is found.
          MsgCxtProperty cprop = App.FindFirstMesg(prop.GetServiceName(),prop.GetOperationName(),prop.GetPhaseCode());
          prop = (cprop == null) ? prop : cprop;
          if(prop.GetArrivalTime() - trigTime > dur)
            return true;
        }
      }
      // Components that are not message properties never cause expiry.
      return false;
    }


		    
    static DetectionRuleProperty() {
      Lgr = Logger.GetLogger("com.brilerix.wsm.runtime.DetectionRuleProperty");
    }
  }

}
