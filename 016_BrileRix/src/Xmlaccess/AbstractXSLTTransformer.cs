/*
 * Declares the transformer base that DocumentMapImpl's transform methods cast to: they call the
 * matching Do method with the input node, the map itself as DocumentFinder, and the variable map,
 * and each Do method returns the result in its own form (node, document, stream, bytes or string).
 */
using System.Xml;

using BrileRix.Xmlaccess;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Xmlaccess.Intrinsics;
using BrileRix.Xmlaccess.Utils;

namespace BrileRix.Xmlaccess {
  ///<summary>
  /// The base class for XSLT transformers.
  ///</summary>
  public abstract class AbstractXSLTTransformer : XSLTTransformer {

    internal abstract XmlNode DoTransform(XmlNode node, DocumentFinder finder, IJMap vars);

    internal abstract DocumentInstance DoTransformToDocument(XmlNode node, DocumentFinder finder, IJMap vars);

    internal abstract JInputStream DoTransformToStream(XmlNode node, DocumentFinder finder, IJMap vars);

    internal abstract byte[] DoTransformToBytes(XmlNode node, DocumentFinder finder, IJMap vars);

    internal abstract string DoTransformToString(XmlNode node, DocumentFinder finder, IJMap vars);

    /// <summary>
    /// Returns false by default, meaning no trace writer was added; a subclass that supports
    /// tracing overrides this.
    /// </summary>
    public virtual bool AddTracePrintWriter(JPrintWriter pw) {
      return false;
    }

    public abstract void SetOutputProperties(Properties oformat);

    public abstract Properties GetOutputProperties();

    public abstract void SetOutputProperty(string name, string value);

    public abstract string GetOutputProperty(string name);

    public abstract void SetSynchronized(bool sync);

    /// <summary>
    /// Nodes that are neither a document nor a direct child of one are imported into a new
    /// document; other nodes are used as they are.
    /// </summary>
    protected internal virtual XmlNode InputNode(XmlNode node) {
      if (!(node is XmlDocument) && !(node.ParentNode is XmlDocument)) {
        XmlDocument doc = DocumentInstanceFactory.NewDocument();
        return XMLUtils.ImportNode(node,doc);
      } else 
        return node;
    }
  }
}
