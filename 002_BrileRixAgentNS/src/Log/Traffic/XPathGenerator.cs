/*
 * Turns an expression tree, written as amf-namespace XML elements, into an XPath expression
 * string. GetXPath starts a recursive walk in Process. Process looks up each element's qualified
 * name in NodeMap to get an integer code and switches on it. Binary and the function-call case
 * recurse into element children, so nested elements become nested XPath. All output goes into one
 * StringBuilder passed down the recursion, and NodeMap is filled once by the static constructor
 * and only read afterwards.
 */
using System;
using System.Text;
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS.Log.Traffic
{
    public class XPathGenerator
    {
        #region Constants

        /// <summary>
        /// Codes for the switch in Process. Each must be paired with its element name in the static
        /// constructor.
        /// </summary>
        private const int CODE_AND = 1;
        private const int CODE_CONST = 2;
        private const int CODE_EQUALS = 3;
        private const int CODE_FUNCTION_CALL = 4;
        private const int CODE_GREATER_THAN = 5;
        private const int CODE_GREATER_OR_EQUALS = 6;
        private const int CODE_LESS_THAN = 7;
        private const int CODE_LESS_OR_EQUALS = 8;
        private const int CODE_OR = 9;
        private const int CODE_PROPERTY = 10;

        /// <summary>
        /// The two XPath string delimiters used by MakeXPathString.
        /// </summary>
        private const char QUOTE = '\"';
        private const char APOS = '\'';

        /**
         * A map from qualified names to integer codes. The codes allow 
         * a switch statement.
         */

        private static IJMap NodeMap;

        #endregion
        #region Construction

        /// <summary>
        /// Private and empty, so the class cannot be instantiated from outside; every member is
        /// static.
        /// </summary>
        private XPathGenerator()
        {            
        }

        #endregion
        #region Interpreting XML code

        public static String GetXPath(XmlElement elm)
        {
            var buffer = new StringBuilder();
            Process(elm, buffer);
            return buffer.ToString();
        }

        private static void Process(XmlElement elm, StringBuilder buffer)
        {
            // The element is identified by namespace URI plus local name. An element with a known
            // local name in another namespace is therefore not found in NodeMap and is rejected.
            var qn = new QName(BrileRix.DOM.NodeSupport.GetNamespaceURI(elm), elm.LocalName);
            var ki = (BrileRix.Framework.Lang.JInteger) NodeMap.Get(qn);
            if (ki == null) throw new System.ArgumentException("Unknown element " + System.Convert.ToString(qn));
            switch (ki.IntValue())
            {
                case CODE_AND:
                    Binary(elm, buffer, "and");
                    break;
                case CODE_CONST:
                {
                    // Constants are written by type: integers verbatim, strings quoted through
                    // MakeXPathString, and booleans as a call, so a value of true becomes true().
                    var t = elm.GetAttribute("type");
                    var v = elm.GetAttribute("value");
                    if ("integer".Equals(t)) BrileRix.System_Mappings.StringBuilder.append(buffer, v);
                    else if ("string".Equals(t)) BrileRix.System_Mappings.StringBuilder.append(buffer, MakeXPathString(v));
                    else if ("boolean".Equals(t))
                    {
                        BrileRix.System_Mappings.StringBuilder.append(buffer, v);
                        BrileRix.System_Mappings.StringBuilder.append(buffer, "()");
                    }
                    else throw new System.ArgumentException("Unknown constant type " + System.Convert.ToString(t));
                    break;
                }
                case CODE_EQUALS:
                    Binary(elm, buffer, "=");
                    break;
                case CODE_FUNCTION_CALL:
                {
                    // Emits name(arg1,arg2,...), with each element child processed in turn. With
                    // no element children the result is name().
                    BrileRix.System_Mappings.StringBuilder.append(buffer, elm.GetAttribute("name"));
                    BrileRix.System_Mappings.StringBuilder.append(buffer, '(');
                    var a = GetFirstElementChild(elm);
                    if (a != null)
                    {
                        Process(a, buffer);
                        a = GetNextElementSibling(a);
                        while (a != null)
                        {
                            BrileRix.System_Mappings.StringBuilder.append(buffer, ',');
                            Process(a, buffer);
                            a = GetNextElementSibling(a);
                        }
                    }
                    BrileRix.System_Mappings.StringBuilder.append(buffer, ')');
                    break;
                }
                case CODE_GREATER_THAN:
                    Binary(elm, buffer, ">");
                    break;
                case CODE_GREATER_OR_EQUALS:
                    Binary(elm, buffer, ">=");
                    break;
                case CODE_LESS_THAN:
                    Binary(elm, buffer, "<");
                    break;
                case CODE_LESS_OR_EQUALS:
                    Binary(elm, buffer, "<=");
                    break;
                case CODE_OR:
                    Binary(elm, buffer, "or");
                    break;
                case CODE_PROPERTY:
                    // Properties become XPath variable references, so name x becomes $x.
                    BrileRix.System_Mappings.StringBuilder.append(buffer, '$');
                    BrileRix.System_Mappings.StringBuilder.append(buffer, elm.GetAttribute("name"));
                    break;
            }
        }

        /// <summary>
        /// Writes (left op right) from the first two element children. For example, equals over a
        /// property x and integer 1 gives ($x = 1). The parentheses keep the nesting of the tree
        /// whatever XPath precedence would do. Element children after the second are not read.
        /// </summary>
        private static void Binary(XmlElement elm, StringBuilder buffer, String op)
        {
            var a = GetFirstElementChild(elm);
            var b = GetNextElementSibling(a);
            // A null first child also lands here, since GetNextElementSibling returns null for a
            // null argument.
            if (b == null) throw new System.ArgumentException(
                "Too few arguments for " + System.Convert.ToString(op));
            BrileRix.System_Mappings.StringBuilder.append(buffer, "(");
            Process(a, buffer);
            BrileRix.System_Mappings.StringBuilder.append(buffer, " ");
            BrileRix.System_Mappings.StringBuilder.append(buffer, op);
            BrileRix.System_Mappings.StringBuilder.append(buffer, " ");
            Process(b, buffer);
            BrileRix.System_Mappings.StringBuilder.append(buffer, ")");
        }

        /// <summary>
        /// Skips text, comment and other non-element nodes, so whitespace between child elements
        /// does not count as an argument. Returns null when there is no element child or elm is
        /// null.
        /// </summary>
        internal static XmlElement GetFirstElementChild(XmlElement elm)
        {
            if (elm == null) return null;
            var n = elm.FirstChild;
            while (n != null && !(n is XmlElement))
                n = n.NextSibling;
            return (XmlElement) n;
        }

        internal static XmlElement GetNextElementSibling(XmlElement elm)
        {
            if (elm == null) return null;
            var n = elm.NextSibling;
            while (n != null && !(n is XmlElement))
                n = n.NextSibling;
            return (XmlElement) n;
        }

        /// <summary>
        /// XPath string literals have no escape. A value is wrapped in double quotes when it
        /// contains none, otherwise in apostrophes when it contains none, and otherwise it is built
        /// as a concat() call.
        /// </summary>
        private static String MakeXPathString(String value)
        {
            if (value.IndexOf(QUOTE) < 0)
                return QUOTE + System.Convert.ToString(value) + QUOTE;
            if (value.IndexOf(APOS) < 0)
                return APOS + System.Convert.ToString(value) + APOS;
            // Splits at each apostrophe, emitting the text before it in apostrophes followed by a
            // double-quoted apostrophe. For example, a'b"c becomes concat('a',"'",'b"c'). A
            // trailing apostrophe leaves an empty '' as the last argument.
            var buffer = new StringBuilder("concat(");
            var isFirst = true;
            var len = value.Length;
            var from = 0;
            // The loop ends through the break once no apostrophe is left from position from
            // onward. After a trailing apostrophe, from equals len for one last pass.
            while (from <= len)
            {
                if (!isFirst) BrileRix.System_Mappings.StringBuilder.append(buffer, ',');
                var to = value.IndexOf(APOS, from);
                if (to >= 0)
                {
                    BrileRix.System_Mappings.StringBuilder.append(buffer, APOS);
                    BrileRix.System_Mappings.StringBuilder.append(buffer, BrileRix.Framework.Lang.StringSupport.Substring(value, from, to));
                    BrileRix.System_Mappings.StringBuilder.append(buffer, APOS);
                    BrileRix.System_Mappings.StringBuilder.append(buffer, ",\"'\"");
                }
                else
                {
                    BrileRix.System_Mappings.StringBuilder.append(buffer, '\'');
                    BrileRix.System_Mappings.StringBuilder.append(buffer, BrileRix.System_Mappings.String.substring(value, from));
                    BrileRix.System_Mappings.StringBuilder.append(buffer, '\'');
                    break;
                }
                from = to + 1;
                isFirst = false;
            }
            BrileRix.System_Mappings.StringBuilder.append(buffer, ")");
            return buffer.ToString();
        }

        #endregion
        #region Building the node map

        /// <summary>
        /// Builds NodeMap from two parallel arrays matched by index. Adding an element therefore
        /// means adding its name and its code at the same position in both arrays.
        /// </summary>
        static XPathGenerator()
        {
            NodeMap = new JHashMap();
            QName[] nodes =
            {
                new QName("http://namespace.brilerix.com/amf", "and"),
                new QName("http://namespace.brilerix.com/amf", "const"),
                new QName("http://namespace.brilerix.com/amf", "equals"),
                new QName("http://namespace.brilerix.com/amf", "functionCall"),
                new QName("http://namespace.brilerix.com/amf", "greaterThan"),
                new QName("http://namespace.brilerix.com/amf", "greaterOrEquals"),
                new QName("http://namespace.brilerix.com/amf", "lessThan"),
                new QName("http://namespace.brilerix.com/amf", "lessOrEquals"),
                new QName("http://namespace.brilerix.com/amf", "or"),
                new QName("http://namespace.brilerix.com/amf", "property")
            };
            BrileRix.Framework.Lang.JInteger[] codes =
            {
                new BrileRix.Framework.Lang.JInteger(CODE_AND),
                new BrileRix.Framework.Lang.JInteger(CODE_CONST),
                new BrileRix.Framework.Lang.JInteger(CODE_EQUALS),
                new BrileRix.Framework.Lang.JInteger(CODE_FUNCTION_CALL),
                new BrileRix.Framework.Lang.JInteger(CODE_GREATER_THAN),
                new BrileRix.Framework.Lang.JInteger(CODE_GREATER_OR_EQUALS),
                new BrileRix.Framework.Lang.JInteger(CODE_LESS_THAN),
                new BrileRix.Framework.Lang.JInteger(CODE_LESS_OR_EQUALS),
                new BrileRix.Framework.Lang.JInteger(CODE_OR),
                new BrileRix.Framework.Lang.JInteger(CODE_PROPERTY)
            };
            for (var qi = 0; qi < nodes.Length; qi++) NodeMap.Put(nodes[qi], codes[qi]);
        }

        #endregion
    }
}
