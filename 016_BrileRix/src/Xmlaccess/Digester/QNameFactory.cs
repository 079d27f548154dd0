using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using System;
using System.Xml;

namespace BrileRix.Xmlaccess.Digester {

/// <summary>
/// Creates a QName from the text of the node, its prefix resolved at the node. A missing name or an
/// unknown prefix is reported to the digester and gives null; desc names what the name is for.
/// </summary>
public class QNameFactory : ObjectFactory {

  private string Desc;

  public QNameFactory(string desc) {
    Desc = desc;
  }

  public virtual object NewInstance(Digester dig, XmlNode node) {
    string text = XMLUtils.GetNodeString(node).Trim();

    if (text.Length == 0) {
      dig.ReportError (ErrorList.ERROR, node, null, "Missing name of the {0}", Desc);
      return null;
    }
    try {
      return new QName(text, node);
    } catch (QName.UnknownNamespaceException e) {
      dig.ReportError (ErrorList.ERROR, node, e, "Bad name ''{1}'' of the {0}: {2}", Desc, text, e.Message);
    }
    return null;
  }
}
}
