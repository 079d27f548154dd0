/*
 * Sets up the AWPX UI module when the application starts and shuts the model down when it stops.
 * Init lowers the logger from CONFIG to INFO outside development mode and runs the base init. It
 * then sends the lifecycle, request, render and application loggers into one in-memory handler and
 * saves the request driver context in a static field. Next it sets the module id, registers each
 * page handler either by directory or with an explicit page file, and registers the formatter for
 * the id URL parameter. The first Init also picks the test model file through
 * SetSimpleContainerModelFile, which needs the saved driver context. Destroy logs the stop and
 * shuts the KuiModel down.
 */
using BrileRix.Logging;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Framework.Controller;
using BrileRix.Awpx.Framework.Config;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Framing;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Awpx.Utils;

using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Framing;
using BrileRix.Products.Deved.Ui.Error;
using BrileRix.Products.Deved.Ui.Ws;
using BrileRix.Products.Deved.Ui.Operation;
using BrileRix.Products.Deved.Ui.Message;
using BrileRix.Products.Deved.Ui.Util;
using BrileRix.Products.Deved.Ui.Flash;

using BrileRix.Products.Deved.Model;

namespace BrileRix.Products.Deved.Ui.Module
{
  public class DevedModule : AwpxModule
  {
    /// <summary>
    /// Directory names passed as the first argument of DefinePage, grouping the page handlers by UI
    /// area.
    /// </summary>
    private const string DIR_FRAMING = "framing";
    private const string DIR_ERROR   = "error";
    private const string DIR_WS      = "ws";
    private const string DIR_OPERATION = "operation";
    private const string DIR_MESSAGE   = "message";
    private const string DIR_UTIL      = "util";

    // for testing purposes
    private const int LAST_MODEL_NUMBER = 3;
    /// <summary>
    /// Static, so the one-time model file choice in Init is shared by all module instances.
    /// </summary>
    private static bool InitDone   = false;
    /// <summary>
    /// Saved by Init so that the static SetSimpleContainerModelFile can resolve real paths; it is
    /// null until Init has run.
    /// </summary>
    private static AwpxRequestDriverContext StaticRequestDriverContext;
    /// <summary>
    /// Starts one below the last number, so the first increment gives 3 - 1 + 1 = 3 and the first
    /// file chosen is model3.xml.
    /// </summary>
    private static int ModelNumber = LAST_MODEL_NUMBER-1;
    
    public DevedModule() {}
    
    //------------------------------------------------------------------------
    // Overrides
    //------------------------------------------------------------------------
    
    public override void Init()
    {
      // Outside development mode, a logger that would emit CONFIG messages is set to INFO so that
      // configuration detail is dropped.
      if (!AwpxFrameworkUtils.IsDevelopmentMode()) {
        var logger = DevedLogger.GetLogger();
        if (logger != null) {
          if (logger.IsLoggable(Level.CONFIG))
            logger.SetLevel(Level.INFO);
        }
      }
      base.Init();
      // One handler instance is shared by all four loggers, so their messages end up together in a
      // single in-memory log.
      var logHandler = new DevedInMemoryLogHandler();
      AwpxLoggerUtil.GetLifecycleLogger().AddHandler(logHandler);
      AwpxLoggerUtil.GetRequestLogger("apexpress").AddHandler(logHandler);
      AwpxLoggerUtil.GetRenderLogger("apexpress").AddHandler(logHandler);
      AwpxLoggerUtil.GetApplicationLogger("apexpress").AddHandler(logHandler);
      DevedLogger.GetLogger().Info("---------- Starting BrileRix Express Application ---------- \n");

      // This must be stored before SetSimpleContainerModelFile runs further down, because that
      // method calls GetRealPath on it.
      StaticRequestDriverContext = GetRequestDriverContext();
      
      // ------ Set AWPX Module ID
      SetId("ui");

      // ------ Call the page handlers and declare the pages that belong to them
      // Home Page
      AddPageConfig(new AwpxPageConfig(typeof(MainPageHandler), "main.xhtml", true));
      // Error pages
      DefinePage(DIR_ERROR, typeof(DevedExceptionPageHandler), true);
      DefinePage(DIR_ERROR, typeof(PartialDisplayDevedExceptionPageHandler));
      // Framing pages
      DefinePage(DIR_FRAMING, typeof(SelectorChooserPageHandler));
      DefinePage(DIR_FRAMING, typeof(SelectorWsOpListPageHandler));
      DefinePage(DIR_FRAMING, typeof(ExhibitPageHandler));
      DefinePage(DIR_FRAMING, typeof(WaitContainerCreationPageHandler), true);
      DefinePage(DIR_FRAMING, typeof(BrileRixResourcesPageHandler));
      // Web Service Pages
      DefinePage(DIR_WS, typeof(WsMainPageHandler));
      DefinePage(DIR_WS, typeof(WsHeaderPageHandler));
      DefinePage(DIR_WS, typeof(WsToolbarPageHandler));
      DefinePage(DIR_WS, typeof(WsPerformancePageHandler));
      DefinePage(DIR_WS, typeof(WsStopManagementToolPageHandler));
      DefinePage(DIR_WS, typeof(WsStartManagementToolPageHandler));
      DefinePage(DIR_WS, typeof(WsSetupManagementToolPageHandler));
      DefinePage(DIR_WS, typeof(WsExcelPageHandler), true);
      DefinePage(DIR_WS, typeof(WsInfoPageHandler));
      DefinePage(DIR_WS, typeof(WsLoggingToolPageHandler));
      // Operation Pages
      DefinePage(DIR_OPERATION, typeof(OperationMainPageHandler));
      DefinePage(DIR_OPERATION, typeof(OperationHeaderPageHandler));
      DefinePage(DIR_OPERATION, typeof(OperationToolbarPageHandler));
      DefinePage(DIR_OPERATION, typeof(OperationPerformancePageHandler));
      DefinePage(DIR_OPERATION, typeof(OperationSendMessageToolPageHandler));
      DefinePage(DIR_OPERATION, typeof(OperationExcelPageHandler), true);
      // Message
      DefinePage(DIR_MESSAGE, typeof(ShowStatementPageHandler));
      DefinePage(DIR_MESSAGE, typeof(MessageListPageHandler));
      DefinePage(DIR_MESSAGE, typeof(MessageDetailPageHandler));
      // Util
      DefinePage(DIR_UTIL, typeof(DevedLogViewerPageHandler), true);
      DefinePage(DIR_UTIL, typeof(DiscoveryMessagesPageHandler), true);

      // These handlers are registered with explicit page file names instead of a directory.
      AddPageConfig(new AwpxPageConfig(typeof(AwpxHelpAreaPageHandler), "AwpxHelpAreaPageHandler.awpx", true));
      AddPageConfig(new AwpxPageConfig(typeof(FlashPerformancePageHandler), "FlashPerformancePageHandler.awpx", true));
      AddPageConfig(new AwpxPageConfig(typeof(VSManageDeploymentPageHandler), "VSManageDeploymentPageHandler.awpx", true));
      AddPageConfig(new AwpxPageConfig(typeof(ManagerPageHandler), "manager.awpx", true));
      
      // ------ These are used to translate URL parameters.
      AddFormatterConfig(new AwpxFormatterConfig("id", typeof(KomObjectIdFormatter)));

      // Only the first Init in the process selects a model file; later Init calls skip this step.
      lock (this) {
        if (!InitDone) {
          InitDone = true;
          SetSimpleContainerModelFile();
        }
      }
    }

    /// <summary>
    /// Does nothing unless the debug simple container is on. Otherwise it advances ModelNumber
    /// cyclically through 0 to LAST_MODEL_NUMBER and points the container factory at
    /// webtestmodels/modelN.xml, resolved to a real path through the saved driver context.
    /// </summary>
    public static void SetSimpleContainerModelFile()
    {
      if (!KomContainerFactory.DEBUG_USE_SIMPLE_CONTAINER)
        return;
      
      // Pre-increment, then wrap: from 3 the value becomes 4, which exceeds 3, so it resets to 0
      // and the next file is model0.xml.
      if (++ModelNumber > LAST_MODEL_NUMBER)
        ModelNumber = 0;
      
      var modelFile = StaticRequestDriverContext.GetRealPath("webtestmodels/model" + ModelNumber + ".xml");

      // The check avoids building the log string unless FINER logging is enabled.
      if (DevedLogger.IsFiner()) {
        DevedLogger.GetLogger().Finer("SimpleContainer is using model file " + Support.ToString(modelFile));
      }
      
      KomContainerFactory.SetSimpleContainerModelFile(modelFile);
    }
    
    /// <summary>
    /// Releases the shared model through KuiModel.Shutdown once the module stops.
    /// </summary>
    public override void Destroy()
    {
      DevedLogger.GetLogger().Info("---------- Stopping BrileRix Express Application ---------- \n");
      BrileRix.Products.Deved.Ui.Model.KuiModel.Shutdown();
    }
  }
}
