namespace BrileRix.Util
{
  /// <summary>
  /// An interface to map a host name to a new host name.  The implementation will
  /// probably do some  DNS lookup.
  /// </summary>
  public interface HostMapper
  {
    /// <summary>
    /// Returns the host name to use in place of the given one.
    /// </summary>
    string MapHost( string host );
    string Description();
  }
}
