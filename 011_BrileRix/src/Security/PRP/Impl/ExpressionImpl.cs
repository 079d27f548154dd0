/*
 * Holds an XPath expression as text, the namespace map used to compile it, and the Rule it belongs
 * to. The text is compiled afresh on each GetXPathExpression call, so later changes to the text or
 * the map show up in the next compile. Read-only state comes from the parent rule. The dump
 * methods render the expression as one indented line.
 */
using System.Text;
using BrileRix.Util.Text;
using BrileRix.Security.PRP.Util;
using BrileRix.Xmlaccess;
using BrileRix.Framework;

namespace BrileRix.Security.PRP.Impl
{
	using Common = BrileRix.Security.PRP.Util.Common;
    public class ExpressionImpl : Expression, CheckReader
    {
        private string ExpressionText;
        private Rule Parent;
        private NamespaceMap NamespaceMap;

        public ExpressionImpl(Rule parent)
        {
            ExpressionText = null;
            Parent = parent;
            NamespaceMap = new NamespaceMap();
        }

        internal virtual void SetParent(Rule rule)
        {
            Parent = rule;
        }

        public virtual string GetAsString()
        {
            return ExpressionText;
        }

        public virtual void SetExpression(string expression)
        {
            ExpressionText = expression;
        }

        public virtual NamespaceMap GetNamespaceMap()
        {
            return NamespaceMap;
        }

        public virtual void SetNamespaceMap(NamespaceMap map)
        {
            NamespaceMap = map;
        }

        public virtual XPathExpression GetXPathExpression()
        {
            return XPathExpressionFactory.Create(ExpressionText, NamespaceMap);
        }

        /// <summary>
        /// Equality looks only at the text, compared against any Expression through GetAsString, so
        /// namespace maps and parents are ignored; GetHashCode hashes the same text, using 0 for
        /// null, to stay consistent with it.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            if (obj is Expression)
            {
                Expression other = (Expression)obj;
                return Common.CompareObjects(ExpressionText, other.GetAsString());
            }
            return false;
        }

        public override int GetHashCode()
        {
            return ExpressionText == null ? 0 : ExpressionText.GetHashCode();
        }

        /// <summary>
        /// Relies on a parent rule, set by the constructor or by SetParent.
        /// </summary>
        public virtual bool IsReadOnly()
        {
            return Parent.IsReadOnly();
        }

        public virtual string ValueOf()
        {
            return DumpIt(new StringBuilder(), "", true).ToString();
        }

        public virtual string Dump()
        {
            return DumpIt(new StringBuilder(), "", false).ToString();
        }

        /// <summary>
        /// Writes a newline, the indent, then the word Expression, the object id from GetObjId and
        /// the text in parentheses after exp:; ValueOf and Dump differ only in the pretty flag
        /// passed on to GetObjId.
        /// </summary>
        internal virtual StringBuilder DumpIt(StringBuilder str, string indent, bool pretty)
        {
            str.Append("\n");
            str.Append(indent).Append(AsString(pretty));
            return str;
        }

        public override string ToString()
        {
            return AsString(false);
        }

        private string AsString(bool pretty)
        {
            return "Expression." + Support.ToString(Common.GetObjId(this, pretty))
                + " (exp:" + Support.ToString(ExpressionText) + ")";
        }
    }
}
