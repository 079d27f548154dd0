/*
 * Builds the main page for one operation. OnCommand first checks that the operation and its web
 * service can be found, and turns either failure into a full-page error. It then creates the
 * framing navigator, titled with the operation label and the formatted operation id. Navigation
 * state attributes then pick one of three layouts: a send-message tool frame, a toolbar with a
 * partial error frame, or the normal toolbar, header and tabs. MakeLink and GetLinkParameters
 * build the command other handlers use to reach this page.
 */
using System;
using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Handlers;
using BrileRix.Awpx.Page;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Error;
using BrileRix.Products.Deved.Ui.Framing;
using BrileRix.Products.Deved.Ui.Message;
using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Products.Deved.Ui.Util;
using BrileRix.Products.Deved.Ui.Ws;
using BrileRix.Framework;
using BrileRix.Framework.Util;

namespace BrileRix.Products.Deved.Ui.Operation {
  public class OperationMainPageHandler : OperationPageHandlerBase, AwpxFramingPageHandler {

    /// <summary>
    /// Key under which the operation id is added to the request trace when tracing is on.
    /// </summary>
    public const string TRACE_TOKEN = "OperationPageHandler";
    private const string FRAME_TABS = "OperationTabs";

    public const string CMD = "operation";

    /// <summary>
    /// These frame names stay null unless the layout chosen in OnCommand adds that child, so their
    /// getters can return null.
    /// </summary>
    private String ToolbarFrame;
    private String HeaderFrame;
    private String ToolFrame;
    private String PartialErrorFrame;
    private String TabsFrame;
    private KomObjectIdFormatter IdFormatter;

    public virtual AwpxFramingNavigator OnCommand() {
      String opId = GetOperationId();
      try {
        // validate that operation exists
        GetOperation();
      }
      catch (KuiOperationNotFoundException e1) {
        throw new TotalDisplayDevedException(this,
            GetTextOrKey("error.label.operationNotFound", new string[] {GetOperationId() }),
            "Cannot get Operation [" + BrileRix.Framework.Support.ToString(GetOperationId()) + "]", e1);
      }
      catch (KuiWebServiceNotFoundException e1) {
        throw new TotalDisplayDevedException(this,
            GetTextOrKey("error.label.webServiceNotFoundForOperation", new string[] {GetOperationId() }),
            "Cannot get Web Service for operation [" + BrileRix.Framework.Support.ToString(GetOperationId()) + "]", e1);
      }

      FramingNavigator = new FramingNavigator(this);
      FramingNavigator.SetRootTitle(BrileRix.Framework.Support.ToString(GetTextOrKey("label.operation")) + " " + BrileRix.Framework.Support.ToString(IdFormatter.Format(GetRequestContext(),opId)));

      if (GetRequestContext().IsTrace()) {
        GetRequestContext().GetTrace().Add(TRACE_TOKEN, opId);
      }
            
      // The send-message check comes first, so when both attributes are "1" the partial error
      // attribute is left in place.
      if ("1".Equals(GetNavigationStateAttribute("sendMessage"))) {
        ToolFrame = AddChildOfType(typeof(OperationSendMessageToolPageHandler));
      } else if ("1".Equals(GetNavigationStateAttribute("PartialDisplayException"))) {
        // Cleared here so that this attribute does not pick the partial error layout again.
        RemoveNavigationStateAttribute("PartialDisplayException");
        ToolbarFrame = AddChildOfType(typeof(WsToolbarPageHandler));
        PartialErrorFrame = AddChildOfType(typeof(PartialDisplayDevedExceptionPageHandler));
      } else {
        // Only the normal layout registers a replaceable URL with the navigator.
        FramingNavigator.SetReplaceableUrl(MakeLink(opId));

        ToolbarFrame = AddChildOfType(typeof(OperationToolbarPageHandler));
        HeaderFrame = AddChildOfType(typeof(OperationHeaderPageHandler));
        AwpxTabsHandler tabsFrame = (AwpxTabsHandler) AddChildOfType(FRAME_TABS, typeof(AwpxTabsHandler));
        // The messages tab gets the op prefix, and the wsid and operation id parameters are passed
        // on to it under the same names.
        tabsFrame.AddChildNamePrefix("messages", "op");
        tabsFrame.AddChildNameMapping("messages", "wsid", "wsid");
        tabsFrame.AddChildNameMapping("messages", PARAM_OP_ID, PARAM_OP_ID);
        tabsFrame.SetTabs(new AwpxTabsHandler.TabEntry[] {
            CreateTab("performance", "tab.label.performance", "tab_performance", typeof(OperationPerformancePageHandler)),
            CreateTab("messages", "tab.label.messages", "tab_messages", typeof(ShowStatementPageHandler))
        });
      }
      return FramingNavigator;
    }

    private AwpxTabsHandler.TabEntry CreateTab(String tabName,
                                                      String tabLabel, String helpId,
                                                      Type cls) {
      AwpxTabsHandler.TabEntry tab = new AwpxTabsHandler.TabEntry(tabName, GetTextOrKey(tabLabel), cls);
      tab.SetHelpId(helpId);
      return tab;
    }

    public static String MakeLink(String opId) {
      string link = BrileRix.Products.Deved.Ui.Framing.FramingNavigator.AddCommand(CMD);
      link = AwpxFramingNavigator.AddUrlParameter(link, PARAM_OP_ID, opId);
      return link;
    }

    /// <summary>
    /// Holds the same command and operation id as MakeLink, but as a parameter map rather than a
    /// URL string.
    /// </summary>
    public static IJMap GetLinkParameters(String opId) {
      IJMap parms = AwpxFramingNavigator.CommandMap(CMD);
      parms.Put(PARAM_OP_ID, opId);
      return parms;
    }

    public virtual String GetToolbarFrame() {
      return ToolbarFrame;
    }

    public virtual String GetHeaderFrame() {
      return HeaderFrame;
    }

    public virtual String GetTabsFrame() {
      return TabsFrame;
    }

    public virtual String GetToolFrame() {
      return ToolFrame;
    }

    public virtual String GetPartialErrorFrame() {
      return PartialErrorFrame;
    }
    public OperationMainPageHandler() {
      _AP_Init();
    }

    private void _AP_Init() {
      // Set here instead of in OnCommand, so GetTabsFrame returns the tabs frame name even when a
      // layout without tabs was chosen.
      TabsFrame = FRAME_TABS;
      IdFormatter = new KomObjectIdFormatter();
    }
  }
}
