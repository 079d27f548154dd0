/*
 * Static helpers that read the first text child of an XML element, found directly or one level
 * down by namespace and tag. They throw a plain Exception whenever a node or its text is missing.
 * The class also holds a shared prefix-to-namespace map, filled once by its static constructor.
 */
namespace BrileRix.AgentSec.Authz {
using System;
using System.Xml;
using Node = System.Xml.XmlNode;
using Logger = BrileRix.Logging.Logger;
using NamespaceMap = BrileRix.Xmlaccess.NamespaceMap;
using TextManager = BrileRix.Util.Text.TextManager;
using Support = BrileRix.Framework.Support;
		
		public class XMLHelper {
			//
			//
			// utilities
			//
			//
			public static System.String FetchTextValue(Node parent, System.String ns, System.String childTag) {
				Node n = BrileRix.AgentNS.XMLUtil.GetChild(parent, ns, childTag);

				if (n == null) {
					throw new System.Exception("Missing Node: " + Support.ToString(childTag)); 
					
				}
				return GetTextChildValue(n);
			} // fetchTextValue
			
			/// <summary>
			/// The child is looked up first, then the grandchild inside it. The exception message
			/// names whichever tag was absent.
			/// </summary>
			public static System.String FetchTextValue(Node parent, System.String childNs, System.String childTag, System.String grandChildNs, System.String grandChildTag) {
				Node n = BrileRix.AgentNS.XMLUtil.GetChild(parent, childNs, childTag);
				if (n == null) {
					throw new System.Exception("Missing Node: " + Support.ToString(childTag));
				}

				Node child = BrileRix.AgentNS.XMLUtil.GetChild(n, grandChildNs, grandChildTag);
				if (child == null) {
					throw new System.Exception("Missing Node: " + Support.ToString(grandChildTag));
				}
				return GetTextChildValue(child);
			} // fetchTextValue
			
			public static System.String GetTextChildValue(Node n) {
				// Element children and CDATA sections are skipped. Only the first XmlText child
				// counts, and any text after it is never read.
				n = n.FirstChild;
				while (n != null) {
					if (n is XmlText) {
						String res = n.Value;
						// An empty first text node throws rather than returning an empty string,
						// even if a later sibling holds text.
						if (res == null || "".Equals(res)) {
							throw new System.Exception("Empty Text Node");
						}
						return res;
					}
					n = n.NextSibling;
				}
				// Reached when the node has no children or none of them is a text node, for
				// example an empty element.
				throw new System.Exception("Missing Text Node");
			} // getTextChildValue
			
			/// <summary> A map for bootstrapping access to XML names ...</summary>
			public static NamespaceMap AP_NAMESPACE_MAP = new NamespaceMap();
			/// <summary>
			/// Runs once before first use, so the ap, soap, soapenv and xslt prefixes are all
			/// present before any caller reads the map.
			/// </summary>
			static XMLHelper() {
				AP_NAMESPACE_MAP.Add("ap", "http://namespace.brilerix.com/amf");
				AP_NAMESPACE_MAP.Add("soap", "http://schemas.xmlsoap.org/wsdl/soap/");
				AP_NAMESPACE_MAP.Add("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
				AP_NAMESPACE_MAP.Add("xslt", "http://www.w3.org/1999/XSL/Transform");
			}

			private static readonly System.String CLASS_NAME = "com.brilerix.agent.authz" + ".XMLHelper";
			private static Logger Logger = Logger.GetLogger(CLASS_NAME);
			private static TextManager Errors = Package.Errors;
		} // XMLHelper
} 
