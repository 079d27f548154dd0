#region Using Directives

#endregion

namespace BrileRix.Util.Logging {
  /**
   * An interface for rotating a log file.
   */
  public interface RotatePolicy {
    /**
     * Asks the rotation policy to rotate one log file.
     * If there is not enough data for rotation no archived file is
     * created.
     */
    void RotateFile(RotatingLogTable logTable);
  }
}
