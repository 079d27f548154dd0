/*
 * Domain is built by the digester from a configuration element in the amf namespace. Configure
 * reads a required name element into DomainURI and an optional sourceList into Sources, then
 * checks what follows. It keeps the whole element in SourceNode. Domains order by DomainURI, so
 * sorted lists of domains come out alphabetically by name.
 */
namespace BrileRix.AgentNS.Subscribe {
  using System;
  using System.Xml;
  using BrileRix.Framework.Util;
  using BrileRix.Logging;
  using BrileRix.Xmlaccess;
  using BrileRix.Xmlaccess.Digester;
  using BrileRix.Xmlaccess.Xml;

public class Domain : DigesterConfigurable, IComparable {

  /** Logger */
  private const String PACKAGE_NAME = "com.brilerix.agent.subscribe";
  private const String CLASS_LOCAL = "Publisher";
  /// <summary>
  /// The logger category is the package name joined to CLASS_LOCAL.
  /// </summary>
  private static readonly String CLASS_NAME = PACKAGE_NAME + "." + CLASS_LOCAL;
  private static Logger Logger = Logger.GetLogger (CLASS_NAME);

  /** Constants */
  private const String DOMAIN_DESC = "subscription domain";
  private const String NAME = "name";
  private const String NAME_DESC = "subscription domain name";
  private const String SRC = "source";
  private const String SRC_DESC = "subscription source name";
  private const String SRC_LIST = "sourceList";
  private const String SRC_LIST_DESC = "subscription sources list";

  /** public members */
  public String DomainURI;
  /// <summary>
  /// Filled from the digested children of sourceList; stays null when no sourceList follows the
  /// name.
  /// </summary>
  public QName[] Sources;
  /// <summary>
  /// This empty typed array makes ToArray return a QName[], so the cast on the result succeeds.
  /// </summary>
  private static readonly QName[] ArrayType = new QName[0];
  
  public XmlNode SourceNode;
  
  public Domain() { }
  
  /** Place holder for the digester: this method is called by the
   * generic element handler to populate this domain object.*/
  public virtual void Configure(Digester dig, XmlNode argList) {
    // Checked once so the log call at the end is skipped when FINE is off.
    bool logEnabled = Logger.IsLoggable(Level.FINE);
    
    SourceNode = argList;
    
    XmlNode child = DOM.GetFirstChildElement(argList, "http://namespace.brilerix.com/amf");
    // DomainURI is read only when the first child is accepted as the required name element.
    if (dig.IsRequiredNode(argList, child, NAME, NAME_DESC)) {
      DomainURI = dig.GetRequiredText(child, NAME_DESC);
    }
    // Without a name, configuration stops here: Sources stays unset and no trailing check runs,
    // though SourceNode is already stored.
    if (DomainURI == null) {
      return;
    }
  
    // sourceList is recognised only as the element directly after name.
    child = DOM.GetNextElement(child, "http://namespace.brilerix.com/amf");
    if (child != null && dig.IsRequiredNode(argList, child, SRC_LIST, SRC_LIST_DESC)) {
      // (source) children of the source list.
      IJList children = dig.DigestChildrenOf(child, "http://namespace.brilerix.com/amf");
      Sources = (QName[])children.ToArray(ArrayType);
    }
    // Any further element is handed to IsTrailingGarbage under the domain description.
    child = DOM.GetNextElement(child, null);
    dig.IsTrailingGarbage(argList, child, null, DOMAIN_DESC); 
    
    if (logEnabled)
      Logger.Log(Level.FINE, "Created domain {0}", new Object[] { DomainURI });
  }

  /// <summary>
  /// Compares DomainURI strings; passing an object that is not a Domain throws InvalidCastException
  /// from the cast.
  /// </summary>
  public virtual int CompareTo(Object obj) {
    Domain domain = (Domain)obj;
    return DomainURI.CompareTo(domain.DomainURI);
  }

}
}
