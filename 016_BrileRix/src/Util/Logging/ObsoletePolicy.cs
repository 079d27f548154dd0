#region Using Directives

#endregion

namespace BrileRix.Util.Logging {
  /**
   * An interface for archiving a log file.  <code>LogBundle</code>
   * instances call the method <code>{@link
   * LogTableReader#expunge()}</code> when the contents of a file are no longer
   * needed.  This method will call the method <code>{@link
   * ObsoletePolicy#obsoleteFile(LogTable)}</code> unless the log table is
   * attempting to expunge itself for reasons of shutdown.  To archive a log
   * file implementations of this interface may do things such as <code>{@link
   * LogTable#close()} it, copy it to an archive location, add entries to some
   * archive files, and then finally <code>{@link LogTable#expunge()}</code>
   * the original table.
   * @see LogBundleReader#removeObsolete()
   * @see LogTableReader#expunge()
   */
  public interface ObsoletePolicy {
    /**
     * Archives the file or group of files represented by the log table argument
     * @param the log table that wants to archive.
     */
    void ObsoleteFile(LogTable logTable);
  }
}
