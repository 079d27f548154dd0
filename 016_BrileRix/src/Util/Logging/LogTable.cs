#region Using Directives
using BrileRix.Framework.Util;
#endregion

namespace BrileRix.Util.Logging {
  /**
   * This interface allows a <code>LogFile</code> instance to communicate
   * logging operations to a file or a group of files.
   * @see LogFile
   */
  public interface LogTable: LogTableReader {
    /**
     * Logs a new entry in the log.  Clients are responsible for assigning a
     * valid id to the entry, and for assuring that all old entries have
     * already been consumed -- that is, <code>isOldItemsOutdated()</code>
     * returns <code>true</code>.
     * @param id a LogEntryId that is guaranteed to be unique.
     * @param entryType an integer that represents a type.  Although these
     * values are unused with simple log implementations, more capable logs
     * (e.g. the rotating logs) can make use of this to separate entries into
     * categories.
     * @param logEntry the entry to log
     * @param properties a set of properties to log in addition to the entry;
     * may be <code>null</code> to indicate no properties at all.
     * @see LogTableReader#isOldItemsOutdated()
     * @throws IllegalStateException if the entries must be archived and
     * re-created first.
     */
    void Log(LogEntryId id, int entryType, byte[] data, IJMap properties);
  }
}
