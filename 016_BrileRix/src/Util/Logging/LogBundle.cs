#region Using Directives
using BrileRix.Framework.Util;
#endregion

namespace BrileRix.Util.Logging {
  /// <summary>
  /// Adds writing, syncing, rotation and removal to the read operations of LogBundleReader.
  /// </summary>
  public interface LogBundle: LogBundleReader {
    /**
     * Logs the entry, and returns the <code>LogEntryId</code>
     */
    LogEntryId Log(int entryType, byte[] entry, IJMap properties);

    /**
     * Performs a buffer flush an all files in this directory.  This operation
     * should not cause a performance penalty as writes are usually sliently
     * synchronized at a more granular level.
     * @return <code>true</code> if the sync succeeded
     */
    bool Sync();

    /**
     * May rotate the files
     */
    void Rotate();

    /**
     * Deletes all of the logs.
     */
    void DeleteAll();

    /**
     * Removes all the logs that are no longer active
     * @see LogBundleReader#isActive()
     */
    void RemoveObsolete();
  }
}
