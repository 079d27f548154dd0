namespace BrileRix.Wsutility.Wsdl {
  using System.Xml;
  
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface BindingExtensionFactory : ExtensionFactory {
    /// <summary>
    /// Builds the extension for a binding element found under the owning binding.
    /// </summary>
    BindingExtension Create(WSDLReader reader, Binding owningBinding, XmlElement bindingElement);
  }
}
