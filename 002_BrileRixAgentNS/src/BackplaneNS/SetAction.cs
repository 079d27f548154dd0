/*
 * Evaluates a configured XPath expression against the processing context and stores the result in
 * a named variable through the context's scope manager. Unless the action is a reference, the
 * constructor reads the variable name and the expression from the configuration element. Notify
 * then performs the assignment on every run.
 */
using BrileRix.Framework.Util;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using System;
using System.Xml;
using System.Xml.Xsl;

namespace BrileRix.AgentNS.BackplaneNS
{
	/// <summary>
	///	<code>SetAction</code> implements the setVariable action as described in the
	///	AgentConfig document.
	/// </summary>
	public class SetAction:Action
	{
        private const string PACKAGE_NAME = "com.brilerix.agent.backplane";
        private static readonly string CLASS_NAME = PACKAGE_NAME + ".SetAction";
        private static readonly TextManager TxtMgr = Package.Errors;

        /// <summary>
        /// Set by Configure. Both stay null when the action is a reference or the expected elements
        /// are missing.
        /// </summary>
        private XPathExpression M_expr;
        private string M_var;

        public SetAction(AgentConfig newConf, XmlNode root):base(newConf, root)
        {
            if (!IsAnyReference())
            {
                Configure(newConf, root);
            }
        }


        public override string GetSynopsis()
        {
            return "set " + M_var;
        }

        public override Result Notify(Context ctx)
        {
            try
            {
                // The expression is evaluated on every notification, so the variable receives the
                // value current for this context.
                ctx.GetScopeManager().SetVariable(M_var, ctx.Evaluate(M_expr));
            }
            catch (XsltException e)
            {
                // An XPath evaluation failure becomes a Server.BadExpression processing fault
                // whose message includes the expression, and that result is returned instead of
                // CONTINUE_PHASE.
                return ctx.SetProcessingFault(
                    this,
                    "Server.BadExpression", e,
                    "Error evaluating XPath expression \"{0}\"",
                    new object[] {M_expr});
            }

            return Result.CONTINUE_PHASE;
        }

        /// <summary>
        /// Expects variable (with a name attribute), value and xpath nested in that order, all in
        /// the amf namespace. Each step runs only when the previous element was found, so a gap
        /// leaves later fields unset. A name that is not an NCName is passed to CheckNCName for
        /// reporting.
        /// </summary>
        private void Configure(AgentConfig conf, XmlNode root)
        {

            XmlElement variable = (XmlElement)conf.GetRequiredChild(root, "http://namespace.brilerix.com/amf", "variable",
                    "variable definition");
            if (variable != null)
            {
                M_var = conf.GetRequiredAttr(variable, null, "name",
                    "variable name");
                if (M_var != null && !XMLUtils.IsNCName(M_var))
                    conf.CheckNCName(M_var, variable, "variable name");
                XmlElement value = (XmlElement)conf.GetRequiredChild(variable, "http://namespace.brilerix.com/amf", "value",
                        "value definition");
                if (value != null)
                {
                    XmlElement xpath = (XmlElement)conf.GetRequiredChild(value, "http://namespace.brilerix.com/amf", "xpath",
                            "expression");
                    if (xpath != null)
                    {
                        M_expr = conf.ParseXPathExpression(xpath);
                    }
                }
            }
	   }
	}
}
