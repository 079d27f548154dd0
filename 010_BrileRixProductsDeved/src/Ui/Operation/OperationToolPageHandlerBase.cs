/*
 * Base for tool pages shown inside the operation page. Subclasses supply the tool command, the
 * blocking flag and the done action. This class turns tool mode on in OnCommand and off again in
 * DefaultHandler.
 */
using System;
using BrileRix.Awpx.Framing;
using BrileRix.Awpx.Page;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Ui.Message;

namespace BrileRix.Products.Deved.Ui.Operation {

  public abstract class OperationToolPageHandlerBase : OperationPageHandlerBase, ToolPageHandlerInterface {
    public abstract AwpxForward DoActionDone();
    public abstract String GetToolCommand();
    public abstract bool IsBlockingSelector();

    protected internal static String MakeToolLink(String command, String wsId) {
      String link = OperationMainPageHandler.MakeLink(wsId);
      // The link is the operation page link with the command parameter set to "1".
      link = AwpxFramingNavigator.AddUrlParameter(link, command, "1");
      return link;
    }

    public virtual AwpxFramingNavigator OnCommand() {
      if (IsBlockingSelector()) {
        SetToolMode(true);
      }
      return null;
    }

    public override AwpxForward OnEnter() {
      return base.OnEnter();
    }

    public override AwpxForward DefaultHandler() {
      // State is cleared before the actions are checked, so every outcome leaves tool mode; cancel
      // redirects to the same page, and any other action returns null.
      RemoveNavigationStateAttribute(GetToolCommand());
      SetToolMode(false);
      if (GetRequestContext().ConsumeAction("cancel")) {
        return CreateRedirectToSelf(true);
      } else if (GetRequestContext().ConsumeAction("done")) {
        return DoActionDone();
      }
      return null;
    }
  }
}
