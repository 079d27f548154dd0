namespace BrileRix.Util.Logging {
  /// <summary>
  /// A log table whose individual entries can be deleted.
  /// </summary>
  public interface RotatingLogTable: LogTable {
    /**
     * Deletes a single entry;  the implementation only expected to
     * succeed if the passed in entry was created by previous call to
     * one of the <code>log(...)</code> methods.  Before calling this method,
     * <code>isValid()</code> must return true.  
     * @param entry
     * @see LogTable#log(LogEntryId,int,byte[],IJMap)
     */
    void DeleteEntry(LogEntry entry);

    /**
     * Deletes all data from the underlying log table, such that the next
     * call to <code>isValid</code> is guaranteed to be <code>true</code>.
     */
    void DeleteAll();
  }
}
