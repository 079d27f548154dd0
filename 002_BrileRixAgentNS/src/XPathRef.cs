/*
 * XPathDestinationRef and XPathExpressionRef implement XPathDestination and XPathExpression for a
 * name rather than a parsed expression. Each holds an AgentConfig, a QName and a node. On an
 * explicit Resolve or on first use, it looks the name up with GetNamedXPathExpression, and every
 * interface call then delegates to the found target. A missing name, or an expression-only entry
 * for a destination, is reported against the node. The reference is then pointed at a shared
 * Invalid object, after which calls return fixed fallbacks. Resolution happens once, and the node
 * is released after it.
 */
using System;
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Framework;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.XPath;
using BrileRix.Xmlaccess.Digester;

namespace BrileRix.AgentNS
{
	/// <summary>
	/// Base type exposing Resolve, so a reference can be resolved without knowing its kind.
	/// </summary>
	public abstract class XPathRef
	{
    public abstract void Resolve();
	}
	
	public class XPathDestinationRef : XPathRef, XPathDestination
    {
        private static readonly TextManager TxtMgr = Package.Errors;
        private QName              M_name;
        private AgentConfig        M_owner;
        /// <summary>
        /// Null until resolved; after Resolve it holds either the target destination or Invalid,
        /// and is never null again.
        /// </summary>
        private XPathDestination   M_dest;
        private XmlNode            M_node;
        /// <summary>
        /// Shared marker made with the private constructor and compared by reference to flag a
        /// failed lookup.
        /// </summary>
        internal static XPathDestinationRef Invalid = new XPathDestinationRef();

		private XPathDestinationRef()
		{
		}

        public XPathDestinationRef (AgentConfig conf, QName name, XmlNode node)
        {
            M_owner = conf;
            M_name  = name;
            M_node  = node;
        }

        /// <summary>
        /// Does work only while M_dest is null, so repeat calls do nothing. A missing entry is
        /// reported as invalid-xpath-ref. An entry with IsExpressionOnly true is reported as
        /// invalid-xpath-dest. Any other entry supplies GetXPathDestination, and a null from it
        /// also ends as Invalid.
        /// </summary>
        public override void Resolve()
        {
            if (M_dest == null)
            {
                NamedXPathExpression expr = M_owner.GetNamedXPathExpression(M_name);
                if (expr == null)
                {
                    M_owner.ReportError(AgentConfig_Constants.ERROR, M_node, null, TxtMgr, "invalid-xpath-ref", M_name);
                }
                else if (expr.IsExpressionOnly())
                {
                    M_owner.ReportError(AgentConfig_Constants.ERROR, M_node, null, TxtMgr, "invalid-xpath-dest", M_name);
                }
                else
                {
                    M_dest = expr.GetXPathDestination();
                }

                if (M_dest == null)
                    M_dest = Invalid;

                // The node is only needed for error reports, which cannot recur once M_dest is
                // set.
                M_node = null;
            }
        }

        #region XPATHDESTINATION INTERFACE IMPLEMENTATION
        /// <summary>
        /// When resolution failed, GetMode falls back to MODE_APPEND, and the other members fall
        /// back to null or false.
        /// </summary>
        public virtual int GetMode()
        {
            return IsOK() ? M_dest.GetMode() : XPathDestinationFactory.MODE_APPEND;
        }

        public virtual BrileRix.Xmlaccess.Xml.QName GetDocument()
        {
            return IsOK() ? M_dest.GetDocument() : null;
        }

        public virtual Boolean HasDocument()
        {
            return IsOK() ? M_dest.HasDocument() : false;
        }

        public virtual Boolean HasChildSteps()
        {
            return IsOK() ? M_dest.HasChildSteps() : false;
        }

        public virtual XPathDestination GetDestinationImplementation()
        {
            return IsOK() ? M_dest.GetDestinationImplementation() : null;
        }
        #endregion

        public override String ToString()
        {
            if (IsOK())
                return M_dest.ToString();
            else if (this != Invalid)
                return "Expression named " + Support.ToString(M_name);
            else
                return "Invalid Expression";
        }

        /// <summary>
        /// Resolves on first use, so lookup errors appear at the first member call if Resolve was
        /// not run earlier. Returns true only when a real destination was found.
        /// </summary>
        Boolean IsOK()
        {
            if (M_dest == null)
                Resolve();

            return (M_dest != Invalid);
        }
    }


    /// <summary>
    /// Same pattern for plain expressions, except that any existing named entry is accepted and
    /// GetXPath supplies the target.
    /// </summary>
    public class XPathExpressionRef : XPathRef, XPathExpression
    {
        private static readonly TextManager TxtMgr = Package.Errors;

        private QName            M_name;
        private AgentConfig      M_owner;
        /// <summary>
        /// Null until resolved; afterward the target expression or Invalid.
        /// </summary>
        private XPathExpression  M_expr;
        private XmlNode          M_node;
        internal static XPathExpressionRef Invalid = new XPathExpressionRef();

		private XPathExpressionRef()
		{
		}
        public XPathExpressionRef (AgentConfig conf, QName name, XmlNode node)
        {
            M_owner = conf;
            M_name  = name;
            M_node  = node;
        }

        public override void Resolve()
        {
            if (M_expr == null)
            {
                NamedXPathExpression expr = M_owner.GetNamedXPathExpression(M_name);
                if (expr == null)
                {
                    M_owner.ReportError(AgentConfig_Constants.ERROR, M_node, null, TxtMgr, "invalid-xpath-ref", M_name);
                }
                else
                {
                    M_expr = expr.GetXPath();
                }

                if (M_expr == null)
                    M_expr = Invalid;

                M_node = null;
            }
        }
        /// <summary>
        /// Fallbacks after a failed lookup: a null resolver, IsValid false, and null tree and
        /// implementation.
        /// </summary>
        public virtual NamespaceResolver GetNamespaceResolver()
        {
            return IsOK() ? M_expr.GetNamespaceResolver() : null;
        }

        public virtual Boolean IsValid ()
        {
            return IsOK() ? M_expr.IsValid() : false;
        }

        public virtual ExpressionNode GetExpressionTree()
        {
            return IsOK() ? M_expr.GetExpressionTree() : null;
        }

        public virtual XPathExpression GetExpressionImplementation()
        {
            return IsOK() ? M_expr.GetExpressionImplementation() : null;
        }

        public override String ToString()
        {
            if (IsOK())
                return M_expr.ToString();
            else if (this != Invalid)
                return "Expression named " + Support.ToString(M_name);
            else
                return "Invalid Expression";
        }

        /// <summary>
        /// Resolves lazily, as in XPathDestinationRef, and reports success as not being Invalid.
        /// </summary>
        Boolean IsOK()
        {
            if (M_expr == null)
                Resolve();

            return (M_expr != Invalid);
        }
    }
	}
