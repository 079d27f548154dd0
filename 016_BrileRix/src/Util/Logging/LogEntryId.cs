using System;

#region Using Directives
using BrileRix.Framework.Util;
#endregion

namespace BrileRix.Util.Logging {
  /**
   * <code>LogEntryId</code> instances are returned by a
   * <code>LogBundle</code> instance to identify a log entry, and are
   * required in order to retrieve log entries.  The class overrides
   * <code>java.lang.Object.hashCode()</code> and
   * <code>java.lang.Object.equals()</code>, just like most value classes
   * should.  In addition, this class imposes a natural ordering so that it
   * might be placed in a <code>SortedMap</code> and be subsequently retrieved.
   * @see J.Lang.Comparable#compareTo(Object)
   * @see J.Util.SortedMap
   */
  public interface LogEntryId: IComparable {
    /**
     * Gets a <code>String</code> representation of this ID.  This format
     * of this output is guaranteed to be the same as the format expected by
     * static factory methods that create a unique ID.
     * @see LogBundle#getLogEntry(String)
     */
    string ToString();

    /**
     * Gets the time encapsulated by this;  this time may not be in any specific
     * time frame, but subsequent calls to get log time will be in the same time
     * frame.
     */
    long GetLogTime();

    /**
     * Gets the object's hash code.
     */
    int GetHashCode();

    /**
     * Determines if a passed in object is equal to this object.
     * @param o the object.
     * @return <code>true</code> if the object is equal to this object, and
     * <code>false</code> otherwise.
     * @see J.Lang.Object#equals(Object)
     */
    bool Equals(Object o);
  }
}
