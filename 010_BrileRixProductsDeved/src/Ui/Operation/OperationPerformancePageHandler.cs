/*
 * Serves the operation performance tab with Excel export links for the current operation, the
 * encoded bufferId parameter name and the selected flash tab.
 */
using System;
using BrileRix.Awpx.Page;

namespace BrileRix.Products.Deved.Ui.Operation {

  public class OperationPerformancePageHandler : OperationPageHandlerBase {

    public virtual String GetExcelLinkIncomplete() {
      return OperationExcelPageHandler.MakeLink(GetOperationId(), "");
    }

    public virtual String GetExcelLinkDefault() {
      return OperationExcelPageHandler.MakeLink(GetOperationId(), "0");
    }

    public virtual string GetBufferIdParam() {
      return AwpxNavigator.EncodeParamName("bufferId");
    }

    public virtual String GetParamFlashTab() {
      String tab = GetNavigationStateAttribute("flashTab");
      // Falls back to "5Minutes" when no flashTab attribute is set.
      if (tab != null)
        return tab;
      return "5Minutes";
    }
  }
}
