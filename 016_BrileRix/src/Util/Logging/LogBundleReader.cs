#region Using Directives
using BrileRix.Framework.Util;
#endregion

namespace BrileRix.Util.Logging {
  /**
   * This class provides the read-only operations for a <code>LogBundle</code>.
   */
  public interface LogBundleReader {
    /**
     * Opens the bundle.  Until this method is called, the rest of this
     * interface behaves unpredictably.
     */
    void Open();

    /**
     * Gets the log name for this bundle.  The directory for
     * the files of this bundle will have this name.  Different bundle
     * implementations might interpret this parameter in different ways.
     */
    string GetLogName();

    /**
     * Gets an entry from this List;  may be null, if the ID matches no entries.
     */
    LogEntry GetLogEntry(LogEntryId id);

    /**
     * Gets an entry from this List;  A variation of {@link
     * #getLogEntry(LogEntryId)}.
     */
    LogEntry GetLogEntry(string id);

    /**
     * Gets a log entry with a time near the passed in time.  May return
     * <code>null</code> if there are no entries around the passed in time.
     */
    LogEntry GetLogEntryNear(long time, int[] types);

    /**
     * Creates a new LogEntryId which matches the LogTables used
     * by this LogBundle.
     */
    LogEntryId CreateId(string id);

    /**
     * Gets the time of the oldest log entry in this collection;   if there
     * are no elements in the collection, and there is no suitable value,
     * otherwise <code>Long.MIN_VALUE</code>.
     */
    long GetOldestEntryTime();

    /**
     * Gets the oldest entry whose type matches those passed in.  May
     * return <code>null</code> if the list is empty or no matching
     * entry is found.
     * @param types an array of entry type codes or <code>null</code>
     * to match all entries.
     */
    LogEntry GetOldestEntry(int[] types);

    /**
     * Gets the time of the youngest log entry in this collection;   if there
     * are no elements in the collection, and there is no suitable value,
     * otherwise <code>Long.MIN_VALUE</code>.
     */
    long GetNewestEntryTime();

    /**
     * Gets the newest entry whose type matches those passed in.  May
     * return <code>null</code> if the list is empty or no matching
     * entry is found.
     * @param types an array of entry type codes or <code>null</code>
     * to match all entries.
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
     * <code>maxToGet</code> unless there are fewer entries following
     * <code>start</code>.
     * @param start
     * @param maxToGet
     * @param types an array of entry type codes or <code>null</code>
     * to match all entries.
     * @return a collection of <code>LogEntry</code> objects
     */
    IJList GetPrecedingEntries(LogEntry start, int maxToGet, int[] types);

    /**
     * Closes the bundle.  Although <code>LogBundle</code> instances
     * are not disposable, the log tables they hold might be.
     */
    void Close();
  }
}
