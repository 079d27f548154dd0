namespace BrileRix.Wsutility.Wsdl {
  using System.Xml;
  
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface AddressExtensionFactory : ExtensionFactory {
    /// <summary>
    /// Builds the extension for an address element found under the owning port.
    /// </summary>
    AddressExtension Create(WSDLReader reader, Port owningPort, XmlElement addressElement);
  }
}
