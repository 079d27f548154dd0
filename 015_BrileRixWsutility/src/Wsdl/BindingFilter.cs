namespace BrileRix.Wsutility.Wsdl {
  /// <exclude>Internal; not part of the public API, may be removed from future releases.
  /// Do not use.</exclude>
  public interface BindingFilter {
    /// <summary>
    /// Returns true when binding b should be kept, as with the HTTP filter used for service and
    /// port lookups.
    /// </summary>
    bool Matches(Binding b);
  }
}
