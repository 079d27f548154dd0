namespace BrileRix.Wsutility.Wsdl {
  using System;

  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface HTTPPhaseContent {
    String GetElementName();
    /// <summary>
    /// Called when the owning phase is assigned, passing the reader and the phase.
    /// </summary>
    void OwnerPhaseSet(WSDLReader reader, Phase phase);
  }
}
