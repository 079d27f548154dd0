/*
 * Action that ends an action list. At run time it evaluates an optional XPath value, pops the
 * current variable scope with that result, and signals a return from the action list. The
 * constructor checks where the element sits: it reports an error unless the parent is an actions
 * element, and a reference must also have an actionList grandparent. Only non-reference instances
 * read the value expression.
 */
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS.BackplaneNS {

public class ReturnAction: Action {
  private const string PACKAGE_NAME =
      "com.brilerix.agent.backplane";

  private static readonly string CLASS_NAME =
        Framework.Support.ToString(PACKAGE_NAME) + ".ReturnAction";

  private static readonly TextManager TxtMgr = Package.Errors;

  /// <summary>
  /// Stays null when there is no value element or its xpath child is missing; Notify then pops the
  /// scope with an empty node-set.
  /// </summary>
  private BrileRix.Xmlaccess.XPathExpression M_expr;

  public ReturnAction(AgentConfig newConf,
                      System.Xml.XmlNode root)
         : base(newConf, root)
  {
      System.Xml.XmlNode parent = root.ParentNode;

      if (IsAnyReference()) {
          System.Xml.XmlNode grandparent = (parent==null)
              ? null
              : parent.ParentNode;

          if (!Namespace.IsNodeNamed(parent, "http://namespace.brilerix.com/amf",
              "actions")
              || !Namespace.IsNodeNamed(grandparent, "http://namespace.brilerix.com/amf",
              "actionList"))
          {
              newConf.ReportError(AgentConfig_Constants.ERROR, root,
                      null, TxtMgr, "return-outside-actionList", null);
          }
      } else {
          if (!Namespace.IsNodeNamed(parent, "http://namespace.brilerix.com/amf",
              "actions"))
          {
              newConf.ReportError(AgentConfig_Constants.ERROR, root,
                      null, TxtMgr, "return-outside-actionList", null);
          }

          Configure(newConf, root);
      }
  }


  public override string GetSynopsis() {
    return "return";
  }

  public override Result Notify(Context ctx) {
      XPathObject result;

    if (M_expr != null) {
        try {
            result = ctx.Evaluate(M_expr);
        } catch (System.Xml.Xsl.XsltException x) {
            return ctx.SetProcessingFault(this,
                    "Server.BadExpression",
                    x, "Error evaluating XPath expression \"{0}\"",
                    new object[] { M_expr });
        }
    } else {
        result = XPathObjectFactory.GetEmptyNodeset();
    }

    // The popped scope receives the result, so the caller of the action list can see the returned
    // value.
    ctx.GetScopeManager().PopScope(result);
    return Result.RETURN_FROM_ACTION_LIST;
  }


  private void Configure(AgentConfig conf,
                         System.Xml.XmlNode root)
  {
      System.Xml.XmlElement el = (System.Xml.XmlElement) root;


      // Get the value element, if any.
      System.Xml.XmlNode valueNode = BrileRix.Xmlaccess.Xml.DOM.GetChild(
              root, "http://namespace.brilerix.com/amf", "value");

      // If no value, we are done.
      if (valueNode == null) {
          return;
      }

      // If there is a value, there must be one and only one XPath child.
      System.Xml.XmlElement xpathEl = (System.Xml.XmlElement)
              conf.GetRequiredChild(valueNode, "http://namespace.brilerix.com/amf",
                      "xpath", "XPath expression");
      // GetRequiredChild is relied on to report the missing child; the expression stays null here.
      if (xpathEl == null) {
          // Error
          return;
      }

      M_expr = conf.ParseXPathExpression(xpathEl);

  }
}
}
