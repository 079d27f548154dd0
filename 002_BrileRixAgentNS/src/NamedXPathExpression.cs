/*
 * Holds a named, optionally described XPath expression read from the agent configuration, and
 * registers each one with the config. ConfigureAll finds the definitions, the constructor reads
 * each one through Configure, and AddNamedXPathExpression hands it to the config. An expression
 * may also be usable as a destination. GetXPathDestination works that out lazily on first use and
 * caches the result, which IsExpressionOnly relies on.
 */
using System;
using System.Xml;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using Exception=System.Exception;

namespace BrileRix.AgentNS
{
    public class NamedXPathExpression
    {
        private const String PACKAGE_NAME = "com.brilerix.agent";
        private static readonly String CLASS_NAME = PACKAGE_NAME + ".NamedXPathExpression";

        private static readonly TextManager TxtMgr = Package.Errors;

        public const String SECTION_TAG = "xpathExpressions";
        public const String EXPRESSION_TAG = "xpathExpression";

        /// <summary>
        /// Matches an ap:xpathExpressions section at any depth below the node searched.
        /// </summary>
        public static readonly String SECTION_XPATH =
            ".//" + "ap" + ":" + SECTION_TAG;

        /// <summary>
        /// Matches only ap:xpathExpression elements that are direct children of a section.
        /// </summary>
        public static readonly String EXPRESSION_XPATH =
            "./" + "ap" + ":" + EXPRESSION_TAG;

        private String M_name;
        private QName M_qname;
        private String M_description;
        private XPathExpression M_expr;
        private XPathDestination M_dest;
        
        public NamedXPathExpression(AgentConfig newConf, XmlElement root)
        {
            Configure(newConf, root);
        }

        public static void ConfigureAll(AgentConfig conf, XmlNode confDoc)
        {
            // A null iterator means no section was found, and nothing is registered. Otherwise
            // every definition in every section is built and added.
            var iter = conf.GetNodeIterator(confDoc, SECTION_XPATH);
            if (iter != null)
            {
                XmlNode sectionNode;
                while ((sectionNode = iter.NextNode()) != null)
                {
                    var defIter = conf.GetNodeIterator(sectionNode, EXPRESSION_XPATH);
                    if (defIter != null)
                    {
                        XmlNode expNode;
                        while ((expNode = defIter.NextNode()) != null)
                        {
                            var exp = new NamedXPathExpression(conf, (XmlElement) expNode);
                            conf.AddNamedXPathExpression(exp, expNode);
                        }
                    }
                }
            }
        }

        private void Configure(AgentConfig newConf, XmlElement root)
        {
            // Reads name, if present:
            
            M_name = newConf.GetRequiredAttr(root, null, "name", "expression name");
            // The qualified name is built only when a name was read; otherwise M_qname stays null.
            if (M_name != null) M_qname = newConf.BuildDefinitionQName(M_name);

            // Reads description, if present:
            
            var desc = BrileRix.Xmlaccess.Xml.DOM.GetChild(root, "http://namespace.brilerix.com/amf", "description");
	        if (desc != null)
	        {
		        M_description = XMLUtils.GetNodeString(desc);
            }
            // Reads XPath expression:
             
            var expr = (XmlElement) newConf.GetRequiredChild(
                root, "http://namespace.brilerix.com/amf", "xpath", "XPath expression");
            // M_expr stays null when the xpath child is missing, and then no destination is ever
            // computed.
            if (expr != null) M_expr = newConf.ParseXPathExpression(expr, false);

        }
        
        // Public method(s): 

        /**
         * Gets the qualified name of the expression.
         */
         
        public virtual QName GetName()
        {
            return M_qname;
        }

        /**
         * Gets the XPath expression.
         */
         
        public virtual XPathExpression GetXPath()
        {
            return M_expr;
        }

        public virtual bool IsExpressionOnly()
        {
            GetXPathDestination();
            // GetXPathDestination must run first, so that M_dest holds either a destination or the
            // Invalid marker instead of null.
            return M_expr != null && M_dest == XPathDestinationRef.Invalid;
        }
        
        /**
         * Gets the XPath destination. If this couldn't be parsed, return null; we treat the object 
         * as an expression then.
         */
         
        public virtual XPathDestination GetXPathDestination()
        {
            // M_dest doubles as a cache: null means not yet tried, and Invalid means tried and
            // failed. A failing parse is therefore attempted only once, and callers see null.
            if (M_dest == null && M_expr != null)
            {
                try
                {
                    // The expression's own text and namespace resolver are reused, so prefixes
                    // resolve the same way as in the expression.
                    M_dest = XPathDestinationFactory.Create(M_expr.ToString(), M_expr.GetNamespaceResolver());
                }
                catch (Exception)
                {
                    // This failure will occur when expression is not a valid expression of
                    // destination type in context of resolver 
                    M_dest = XPathDestinationRef.Invalid;
                }
            }
            return M_dest == XPathDestinationRef.Invalid ? null : M_dest;
        }
        
        /**
         * Gets the user description of the expression.
         */

        public virtual String GetDescription()
        {
            return M_description;
        }

    }
}
