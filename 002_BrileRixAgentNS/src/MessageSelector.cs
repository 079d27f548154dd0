/*
 * Wraps one XPath expression used as a condition and evaluates it against a processing context. It
 * is built either from an ap:messageSelector element, whose first ap:xpath child is parsed through
 * the agent config, or directly from an XPath string and namespace resolver. Matches returns 1, 0
 * or -1 instead of a boolean, so an evaluation error can be told apart from a non-match.
 */
using System;
using System.Threading;
using System.Xml;
using System.Xml.Xsl;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using Exception=System.Exception;

namespace BrileRix.AgentNS
{
	public class MessageSelector
	{

		#region Constants
		private const String PkgName = "com.brilerix.agent";
		public const String MessageSelectorTagName = "messageSelector";

		internal const String XpathTagName = "xpath";

		private static readonly String ClsName = PkgName + ".MessageSelector";

		private static Logger Logger = Logger.GetLogger(ClsName);
		#endregion

		#region Variables
		private XPathExpression XpathExpr;
		#endregion

		#region Construction

		public MessageSelector(AgentConfig conf, XmlElement selectorElement)
		{
			try
			{
				XpathExpr = ReadXML(conf, selectorElement);
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception e)
			{
				conf.ReportError(AgentConfig_Constants.FATAL, selectorElement, e,
				                 "Incorrect message selector element.", (object[])null);
			}
		}


		public MessageSelector(String xpathString, NamespaceResolver resolver)
		{
			XpathExpr = XPathExpressionFactory.Create(xpathString, resolver);
		}
		#endregion

		#region Matching

		public virtual String GetPattern()
		{
			return XpathExpr.ToString();
		}

		/**
		 * Evaluates the selector against a context.
		 *
		 * @param ctx Context in which to evaluate the selector.
		 * @return 1 on match, 0 on no match, -1 on error.
		 */

		public virtual int Matches(Context ctx, Action action)
		{
			if (ctx == null)
			{
				// Without a context there is nothing to evaluate, so this counts as no match
				// rather than an error.
				return 0;
			}

			// Check against message selector.
		                      
			bool traceAvailable = Logger.IsLoggable(Level.FINER);
			try
			{
				bool result = ctx.Evaluate(XpathExpr).AsBoolean();
				if (traceAvailable)
				{
					Logger.Log(Level.FINER, "Message selector {0} {1} context.",
					           XpathExpr.ToString(), result ? "matches" : "does not match");
				}
				return result ? 1 : 0;
			}
			catch (XsltException e)
			{
				var target = action == null ? "<null>": action.GetSynopsis();
				// The fault is recorded on the context with the action's synopsis, or <null> when
				// no action is given.
				ctx.SetProcessingFault(action, "Server.ProcessingError",
				                       e,
				                       "Error processing condition expression in action {0}.",
				                       target);
				return -1;
			}
		}
		#endregion

		#region Accessing

		/**
		 * Parses the XML definition of a selector.
		 * 
		 * @param node The messageSelector node of the selector.
		 * @return the XPath expression of the selector.
		 */

		private XPathExpression ReadXML(AgentConfig conf, XmlElement node)
		{
			if (BrileRix.Xmlaccess.Xml.Namespace.IsNodeNamed(node, "http://namespace.brilerix.com/amf", MessageSelectorTagName))
			{
				// Direct children are scanned in order and the first ap:xpath one is used. Later
				// ones and other children are ignored.
				XmlNode selector = node.FirstChild;
				while (selector != null)
				{
					
					if (BrileRix.Xmlaccess.Xml.Namespace.IsNodeNamed(selector, "http://namespace.brilerix.com/amf", XpathTagName))
						return conf.ParseXPathExpression((XmlElement) selector);
					selector = selector.NextSibling;
				}

				throw new System.ArgumentException("No xpath element found in messageSelector");
			}
			throw new System.ArgumentException("MessageSelector passed a " + node.Name
			                                   + " element. Expecting a messageSelector element");
		}
		#endregion
	}
}
