namespace BrileRix.Wsutility.Wsdl.Converters {
  using System;

  ///<exclude>Internal; not part of the public API, may be removed from future releases.
  ///Do not use.</exclude>
  public interface ConverterFactory {
    Type GetBindingExtensionClass();
    /// <summary>
    /// Creates a converter for the given port.
    /// </summary>
    Converter Create(WSDLReader reader, Port port);
  }
}
