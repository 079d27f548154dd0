#region Using Directives
using BrileRix.Framework.Util;
#endregion

namespace BrileRix.Util.Logging {
  /// <summary>
  /// A single stored log record with its data, properties, id and time.
  /// </summary>
  public interface LogEntry {
    /**
     * Gets entry data.
     */
    byte[] GetData();

    /**
     * Gets the map containing any properties of this entry, and may be null.
     */
    IJMap GetProperties();

    /**
     * Gets a property of this entry; may be <code>null</code> if no such
     * property exists.
     */
    string GetProperty(string propName);

    /**
     * Gets the ID of this record;  may even act as an entry in a sorted
     * collection of entries.
     */
    LogEntryId GetId();

    /**
     * Gets the time of this entry;  the following calls will be equivalent:
     * <p>
     * <code>getId().getLogTime();</code>
     * <code>getLogTime();</code>
     * <p>
     */
    long GetLogTime();

    /**
     * Gets the log containing this entry.
     */
    LogTableReader GetParent();

    /**
     * Gets the entry type.
     * @see LogTable#log(LogEntryId,int,byte[],IJMap)
     */
    int getType();
  }
}
