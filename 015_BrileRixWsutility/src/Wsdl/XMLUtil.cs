/*
 * Static helpers for WSDL XML: reading attribute text, resolving a prefix against a node's
 * in-scope namespaces, and evaluating XPath from a node. GetNodeIterator builds an ArrayResolver
 * from a flat namespaces array, wraps the node's document, compiles and evaluates the expression,
 * then returns the node set.
 */
namespace BrileRix.Wsutility.Wsdl {
  using System;
  using System.Xml;
  using BrileRix.Util.Text;
  using BrileRix.Xmlaccess;
  using BrileRix.Xmlaccess.Intrinsics;
  using BrileRix.DOM;
  using BrileRix.Xmlaccess.Utils;

  public class XMLUtil {
    private XMLUtil() {
    }

    public static String GetTextAttr(XmlElement elm, String attrName) {
      XmlAttribute a = elm.GetAttributeNode(attrName);
      if (a != null) {
        return a.Value;
      } else {
        // A missing attribute gives null, so callers can tell it apart from an empty value.
        return null;
      }
    }

    public static String GetNamespaceForPrefix(String prefix, XmlNode context) {
      NamespaceResolver nr = XMLUtils.GetNamespacesForElement(context);
      return nr.GetNamespaceForPrefix(prefix);
    }

    public static NodeIterator GetNodeIterator(XmlNode node, String xpathExpr, String[] namespaces)
    {
      // A null array means no prefix bindings; an odd length cannot form pairs.
      if (namespaces != null && namespaces.Length % 2 != 0) {
        throw new ArgumentException("Illegal argument to com.brilerix.util.wsdl.XMLUtil.getNodeIterator. The namespaces array must have an even number of elements.");
      }
      if (node == null) {
        throw new ArgumentException("Illegal argument to com.brilerix.util.wsdl.XMLUtil.getNodeIterator. The node argument can not be null.");
      }
      if (xpathExpr == null) {
        throw new ArgumentException("Illegal argument to com.brilerix.util.wsdl.XMLUtil.getNodeIterator. The xpathExpr argument can not be null.");
      }
      NamespaceResolver nr = new ArrayResolver(namespaces);
      try {
        // When node is itself the document, OwnerDocument is null, so the node is used directly.
        DocumentInstance doc = DocumentInstanceFactory.Create((node as XmlDocument) ?? node.OwnerDocument, false);
        XPathExpression expr = XPathExpressionFactory.Create(xpathExpr, nr);
        XPathObject obj = doc.Evaluate(expr, node);
        return obj.AsNodeSet();
      } catch (Exception)  {
        return null;
      }
    }

    internal class ArrayResolver : NamespaceMap {
      internal ArrayResolver(String[] namespaces) {
        if (namespaces != null && namespaces.Length % 2 != 0) {
          throw new ArgumentException();
        }
        // Elements i and i+1 form one pair; a length-4 array adds two entries, at i=0 and i=2.
        for (int i = 0; namespaces != null && i < namespaces.Length; i+=2) {
          Add(namespaces[i], namespaces[i + 1]);
        }
      }
    }
  }
}
