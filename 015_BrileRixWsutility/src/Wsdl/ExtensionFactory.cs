namespace BrileRix.Wsutility.Wsdl {
  using System;
  
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface ExtensionFactory {
    /// <summary>
    /// The namespace URI and local name together identify the element this factory handles.
    /// </summary>
    String GetExtensionNamespaceURI();
    String GetExtensionLocalName();
  }
}
