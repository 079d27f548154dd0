#region Using Directives
using BrileRix.Framework.Util;
#endregion

namespace BrileRix.Util.Logging {
  /**
   * This class describes the read-only operations of a logging table.
   */
  public interface LogTableReader {
    /**
     * Determines if this LogTable is active;  an inactive log may either
     * be orphaned, or expunged.
     */
    bool IsActive();

    /**
     * Gets the map containing any properties of this Log, and may be null.
     */
    IJMap GetProperties();

    /**
     * Gets the name of the directory for this group of files.
     */
    string GetDirectoryName();

    /**
     * Gets the <code>LogEntry</code> with the oldest time stamp in this
     * LogTableReader;  may return <code>null</code>.
     */
    LogEntry GetOldestEntry(int[] types);

    /**
     * Gets the <code>LogEntry</code> with the most recent time stamp in
     * this LogTableReader;  may return <code>null</code>.
     */
    LogEntry GetNewestEntry(int[] types);

    /**
     * Gets a collection of <code>LogEntry</code> objects following the one
     * passed in;   the result will either contain 0 or
     * <code>maxToGet</code> unless there are fewer entries following
     * <code>start</code>.
     * @param start
     * @param maxToGet the maximum number of entries to retrieve.
     * @param types an array of entry type codes or <code>null</code>
     * to match all entries.
     * @return a collection of <code>LogEntry</code> objects.
     */
    IJList GetFollowingEntries(LogEntry start, int maxToGet, int[] types);

    /**
     * Gets a collection of <code>LogEntry</code> objects preceding the one
     * passed in;   the result will either contain 0 or
     * <code>maxToGet</code> unless there are fewer entries preceding
     * <code>start</code>.
     * @param start
     * @param maxToGet the maximum number of entries to retrieve.
     * @param types an array of entry type codes or <code>null</code>
     * to match all entries.
     * @return a collection of <code>LogEntry</code> objects.
     */
    IJList GetPrecedingEntries(LogEntry start, int maxToGet, int[] types);

    /**
     * Gets the name of a log.
     */
    string GetLogName();

    /**
     * Gets the time of the last entry in this log;  this value may contain
     * useful information if the log does not distinguish between open and
     * closed modes -- because the last entry will be flushed to disk before
     * the file is closed.
     * @return the time when the last entry was logged;  he value may also
     * be indeterminate, equal to <code>Long.MIN_VALUE</code>
     * if it does not have information about past entries.
     */
    long GetLastEntryTime();

    /**
     * Gets the time when this log file was created.
     */
    long GetStartTime();

    /**
     * Gets a block of this log table's data, starting at a given offset,
     * and of a certain length.  The length of the return data will
     * be equal to <code>length</code> unless the request has gone past
     * the current end come the readable portion of the log table, in
     * which case it will be smaller.
     */
    byte[] GetData(long offset, int length);
  }
}
