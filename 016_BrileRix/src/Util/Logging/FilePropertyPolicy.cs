#region Using Directives
using BrileRix.Framework.Util;
#endregion

namespace BrileRix.Util.Logging {
  /**
   * An interface for setting file properties.  <code>LogTable</code>
   * instances call the method <code>{@link
   * LogTable#getProperties()}</code> to get a map of properties for a
   * file.  This method will set default properties, call the method
   * <code>{@link
   * FilePropertyPolicy#getProperties(LogTable)}</code>, and merge the
   * results with the defaults to derive a final set of properties.  To set only
   * some properties, an implementation of this interface may set some and
   * return <code>null</code> for others to allow defaults to be used.
   * <p>
   * <em>Properties</em><P>
   * This section describes properties that this codebase supports.  Of course,
   * users may invent their own supplementary properties as well.
   * <p>
   * <ul>
   * <li><b><code>"archiveTime"</code></b>:  The time at which a file was
   * archived.  The value will be set as a <code>Long</code> containing the
   * milliseconds since January 1, 1970.
   * </li>
   * </ul>
   */
  public interface FilePropertyPolicy {

    /**
     * Gets properties for the file;  may be <code>null</code>.
     * @param previous the previous readable file, or
     * the current file if there is no previous file.
     * @return a map of properties, or <code>null</code>.
     * @see LogTableReader#getProperties()
     */
    IJMap GetProperties(LogTable previous);

  }
}
