/*
 * Picks the timer an agent uses. It returns a local timer when no timer service URL is given, or
 * when that URL equals the agent's own management URL. Otherwise it returns a messaged timer
 * configured with both URLs. Initialize only obtains the messaged timer for a messaging system and
 * discards the result.
 */
using System;

using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.Net;
using BrileRix.Logging;

using static BrileRix.Timers.TimedActionsFacility;

namespace BrileRix.Timers
{
public class AgentTimerFactory
{
  private static Logger SLogger =
    Logger.GetLogger("com.brilerix.agent.timers.AgentTimerFactory");

  public static void Initialize(MessagingSystem messSys)
  {
    MessagedAgentTimer init = MessagedAgentTimer.GetInstance(messSys);
  }

  public static AgentTimer GetInstance(AgentConfig conf, JUrl timerSvcURL)
  {
    bool fineLoggable = SLogger.IsLoggable(Level.FINER);

    AgentTimer inst = null;

    JUrl localMgmtURL = null;
    try {
      // A malformed management URL leaves localMgmtURL null. That is only fatal on the messaged
      // path below.
      localMgmtURL = new JUrl(conf.GetManagementURL());
    } catch (UriFormatException)
    {
    }

    if (null == timerSvcURL || (null != localMgmtURL &&
                                localMgmtURL.Equals(timerSvcURL))) {
      if (fineLoggable) {
        SLogger.Finer("factory: getting local timer instance");
      }

      LocalAgentTimer lat = LocalAgentTimer.GetInstance();
      lat.Configure(conf);
      inst = lat;
    } else {
      // The messaged timer is configured with localMgmtURL, so a malformed agent URL stops this
      // path here.
      if (null == localMgmtURL) {
        throw new SystemException("messaged timer config: malformed agent URL");
      }

      if (fineLoggable) {
        SLogger.Finer("factory: getting messaged timer instance");
      }

      MessagedAgentTimer mat = MessagedAgentTimer.GetInstance(
                                  conf.GetBackplane().GetMessagingSystem());
      // A MessagedAgentTimer held by the active configuration's timed-actions facility takes
      // precedence over the one from the backplane's messaging system.
      if (null != conf.GetActiveConfiguration()) {
        MessagedAgentTimer cmat = GetMessagedAgentTimer(
                                     conf.GetActiveConfiguration());
        mat = (null == cmat) ? mat : cmat;
      }

      // Configure returns the timer to use, and that return value is kept rather than the original
      // instance.
      mat = mat.Configure(conf, timerSvcURL, localMgmtURL);

      inst = mat;
    }

    return inst;
  }

  /// <summary>
  /// Returns null when the facility config is missing or its timer is not a MessagedAgentTimer.
  /// </summary>
  private static MessagedAgentTimer GetMessagedAgentTimer(AgentConfig config)
  {
    MessagedAgentTimer mat = null;

    Configurer tafConf = (Configurer) config.GetFacilityConfig(
                            "com.brilerix.timedActions");
    if (null != tafConf) {
      AgentTimer at = tafConf.GetAgentTimer();
      if (null != at && (at is MessagedAgentTimer)) {
        mat = (MessagedAgentTimer) at;
      }
    }

    return mat;
  }
}
}
