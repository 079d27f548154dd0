/*
 * Runs a configured set of actions whenever an instrument changes. Each notification is logged at
 * FINE when enabled, then wrapped in an operation descriptor that uses the change type as its
 * operation name. It is turned into a context carrying the notification's document and handed,
 * together with the stored action collection, to the messaging system.
 */
using System;
using BrileRix.AgentNS;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Instruments;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Monitoring{
 public class ChangeProcessor : ChangeListener
 {
   private const String CLASS_LOCAL = "ChangeProcessor"; private static readonly String CLASS_NAME = "com.brilerix.agent.monitoring" + "." + CLASS_LOCAL;
   private static Logger M_logger = Logger.GetLogger(CLASS_NAME);
   private static TextManager Errors = Package.Errors;

   internal IJCollection M_actions;
   internal AgentConfig M_config;
   internal MessagingSystem M_system;

   internal ChangeProcessor(AgentConfig config, IJCollection actions, MessagingSystem system)
   {
     M_config = config;
     M_actions = actions;
     M_system = system;
   }

   /// <summary>
   /// Always returns true, so this listener never reports itself inactive.
   /// </summary>
   public virtual bool IsActive()
   {
     return true;
   }

   public virtual void InstrumentChanged(ChangeNotification note)
   {
     // The level is checked first so that the message text is only built when FINE logging is on.
     bool doLog = M_logger.IsLoggable(Level.FINE);
     if (doLog)
       M_logger.Log(Level.FINE, Errors.GetText("received-notice", note.GetChangeType(), note.GetSourceName()));

     OpInfo opInfo = new OpInfo(new QName("http://com.brilerix.agent.backplane.MonitoringFacility", "com.brilerix.agent.backplane.MonitoringService"), note.GetChangeType(), true);
     Context context = M_system.BuildContext(M_config, 3, note.GetDocument(), opInfo);
     M_system.ProcessActions(context, M_actions, null);
   }
 }
}
