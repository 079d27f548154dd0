/*
 * Builds document maps, either empty (optionally given an owner) or filled from a snapshot XML
 * read from a file, a string or an InputSource. FromSnapshot parses the snapshot, selects its
 * document elements with a namespaced XPath, and turns each element's name attribute into a QName
 * and its text into a separately parsed DocumentInstance added under that name. Parse, I/O and
 * prefix errors are rethrown as XsltException with a message saying where in the snapshot they
 * arose. The static constructor binds the "ap" prefix that the XPath needs before any snapshot is
 * read.
 */
using System;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.DOM;
using BrileRix.SAX;
using BrileRix.Xmlaccess.Xml;
using System.Xml;
using System.Xml.Xsl;


namespace BrileRix.Xmlaccess
{
  public class DocumentMapFactory
  {
    public static DocumentMap Create()
    {
      return new DocumentMapImpl();
    }

    public static DocumentMap Create(object owner)
    {
      return new DocumentMapImpl(owner);
    }

    /// <summary>
    /// Matches document elements under a context element anywhere in the snapshot, plus those under
    /// a documentMap child of the context node; the "ap" prefix resolves only through
    /// SnapshotNamespaces.
    /// </summary>
    private const string SNAPSHOT_DOCUMENT_XPATH = "//ap:context/ap:document|ap:documentMap/ap:document";

    private static NamespaceMap SnapshotNamespaces = new NamespaceMap();

    /// <summary>
    /// Runs before the first use of the class, so the prefix is bound before FromSnapshot compiles
    /// the XPath.
    /// </summary>
    static DocumentMapFactory()
    {
      SnapshotNamespaces.Add("ap", "http://namespace.brilerix.com/amf");
    }

    /// <summary>
    /// Wraps the file in a reader and delegates to the InputSource overload.
    /// </summary>
    public static DocumentMap FromSnapshot(JFile snapshot)
    {
      return FromSnapshot(new InputSource(new JFileReader(snapshot)));
    }

    /// <summary>
    /// The string is the snapshot XML itself, not a path; it is read through a string reader.
    /// </summary>
    public static DocumentMap FromSnapshot(string snapshot)
    {
      return FromSnapshot(new InputSource(new JStringReader(snapshot)));
    }

    /// <summary>
    /// The first invalid entry throws, so callers get either a complete map or an exception, never
    /// a partly filled map.
    /// </summary>
    public static DocumentMap FromSnapshot(InputSource snapshotSource)
    {
      DocumentMap documentMap = new DocumentMapImpl();

      DocumentInstance di = null;
      XPathExpression xpe = null;
      XPathObject xobj = null;

      try
      {
        di = DocumentInstanceFactory.Create(snapshotSource, false);
        xpe = XPathExpressionFactory.Create(SNAPSHOT_DOCUMENT_XPATH, SnapshotNamespaces);
        xobj = di.Evaluate(xpe);
      }
      catch (System.Xml.Xsl.XsltException xe)
      {
        // The XPath text and the original message are kept; the original exception is not attached
        // as an inner exception.
        Exception newXe = new XsltException("An internal error occurred while evaluating the XPath \"" + Support.ToString(SNAPSHOT_DOCUMENT_XPATH) + "\": " + Support.ToString(xe.Message), null);
        if (newXe == xe)
          throw;
        else
          throw newXe;
      }
      catch (XmlException xe)
      {
        Exception newXe = new XsltException("Invalid snapshot: the snapshot is unparsable: " + Support.ToString(xe.Message), null);
        if (newXe == xe)
          throw;
        else
          throw newXe;
      }
      catch (System.IO.IOException ioe)
      {
        Exception newXe = new XsltException("An I/O error has made the entire snapshot unreadable: " + Support.ToString(ioe.Message), null);
        if (newXe == ioe)
          throw;
        else
          throw newXe;
      }

      // A null evaluation result and a result that is not a node set both end in the error below.
      NodeIterator nl = null;
      if (xobj != null)
        nl = xobj.AsNodeSet();

      if (nl == null)
        throw new XsltException("Invalid snapshot: the XPath \"" + Support.ToString(xpe) + "\" failed to evaluate to a node set", null);

      XmlNode n;
      while ((n = nl.NextNode()) != null)
      {
        // Any non-element node in the result aborts the whole load.
        if (!(NodeSupport.GetNodeType(n) == NodeSupport.ELEMENT_NODE))
          throw new XsltException("Invalid snapshot: the node " + Support.ToString(n.Name) + " isn't an element", null);

        XmlElement el = (XmlElement)n;
        string name = null;
        // A missing attribute gives null and fails below; name="" passes that check and reaches
        // new QName(null, "").
        XmlAttribute nameAttr = el.GetAttributeNode("name");
        if (nameAttr != null)
          name = nameAttr.Value;

        string body = Xml.DOM.GetText(el);

        if (name == null)
          throw new XsltException("Invalid snapshot: the document at " + Support.ToString(BrileRix.Xmlaccess.Utils.XMLUtils.GetXPathForNode(n)) + " is missing the name attribute", null);

        if (body == null)
          throw new XsltException("Invalid snapshot: the document at " + Support.ToString(BrileRix.Xmlaccess.Utils.XMLUtils.GetXPathForNode(n)) + " is missing its body", null);

        try
        {
          bool isQualified = false;
          // Example: "ns:order" gives ndx 2 and prefix "ns"; a leading colon gives ndx 0 and is
          // never split; "a:b:c" gives prefix "a:b", which is not an NCName, so it stays
          // unqualified.
          int ndx = name.LastIndexOf(':');
          if (ndx > 0)
          {
            String pref = name.Substring(0, ndx);
            if (BrileRix.Xmlaccess.Utils.XMLUtils.IsNCName(pref) && BrileRix.Xmlaccess.Utils.XMLUtils.GetNamespaceForNode(el, pref) != null)
              isQualified = true;
          }

          // Qualified names resolve the prefix against the element's in-scope namespaces;
          // otherwise the whole string, colons included, becomes the local name with no namespace.
          QName qname = isQualified ? new QName(name, el) : new QName(null, name);

          // Each body is parsed as its own document, independent of the snapshot tree.
          DocumentInstance doc = DocumentInstanceFactory.Create(body, false);
          documentMap.Add(qname, doc);
        }
        catch (XmlException xe)
        {
          Exception newXe = new XsltException("Invalid snapshot: the document at " + Support.ToString(BrileRix.Xmlaccess.Utils.XMLUtils.GetXPathForNode(n)) + " has an unparsable body: " + Support.ToString(xe.Message), null);
          if (newXe == xe)
            throw;
          else
            throw newXe;
        }
        catch (System.IO.IOException ioe)
        {
          Exception newXe = new XsltException("An I/O error has made the the document at " + Support.ToString(BrileRix.Xmlaccess.Utils.XMLUtils.GetXPathForNode(n)) + " unreadable: " + Support.ToString(ioe.Message), null);
          if (newXe == ioe)
            throw;
          else
            throw newXe;
        }
        catch (QName.UnknownNamespaceException uke)
        {
          // Reports the raw name attribute so the offending prefix can be located.
          Exception newXe = new XsltException("Invalid snapshot: the document name " + Support.ToString(name) + " contains an unknown prefix: " + Support.ToString(uke.Message), null);
          if (newXe == uke)
            throw;
          else
            throw newXe;
        }
      }

      return documentMap;
    }
  }

  /// <summary>
  /// The two-argument form joins the messages as "message: DOMmessage".
  /// </summary>
  [Serializable]
  public class DOMException : Exception
  {
    public DOMException(string message) : base(message) { }

    public DOMException(string message, string DOMmessage) : base(Support.ToString(message) + ": " + Support.ToString(DOMmessage)) { }
  }
}
