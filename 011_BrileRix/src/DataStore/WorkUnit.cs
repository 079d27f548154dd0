/*
 * Base class for a unit of database work. Its operation methods only write a trace line tagged
 * with the unit's Id, and subclasses call them before doing the real work. The base query returns
 * null and the base command returns false. Grouped commands from a reader are split by
 * MultiLineReader and run one by one through the single-command ExecuteCommand.
 */
using System;

using BrileRix.Logging;
using BrileRix.Util;
using BrileRix.Framework.IO;
using BrileRix.Framework;
using BrileRix.Util.Text;

namespace BrileRix.DataStore {
  public abstract class WorkUnit {

    private const string PACKAGE_NAME = "com.brilerix.datastore";

    private static readonly string CLASS_NAME = PACKAGE_NAME + ".WorkUnit";

    private static Logger Logger = Logger.GetLogger(CLASS_NAME);

    /// <summary>
    /// Shared by all work units; each constructor takes the current value as its Id and increments
    /// the counter.
    /// </summary>
    internal static int IdCount = 0;

    private int Id;

    public WorkUnit() {
      // For example, the first unit created gets Id 0 and logs lines such as "commit.0".
      Id = IdCount++;
    }

    public virtual void Commit (ErrorNotifier notify) {
      if (Logger.IsLoggable(Level.FINER)) {
        Logger.Log(Level.FINER,"commit."+Id); }
    }

    public virtual void Rollback (ErrorNotifier notify) {
      if (Logger.IsLoggable(Level.FINER)) {
        Logger.Log(Level.FINER,"rollback."+Id); }
    }

    public virtual void Release () {
      if (Logger.IsLoggable(Level.FINER)) {
        Logger.Log(Level.FINER,"release."+Id); }
    }

    public virtual void Close () {
      if (Logger.IsLoggable(Level.FINER)) {
        Logger.Log(Level.FINER,"close."+Id); }
    }

    public virtual QueryResult ExecuteQuery (string query,
                                             ErrorNotifier notify) {
      if (Logger.IsLoggable(Level.FINER)) {
        Logger.Log(Level.FINER,"query."+Id+" "+BrileRix.Framework.Support.ToString(query)); }
      // The base only logs, so subclasses call it first and then return their own result.
      return null;
    }

    public virtual QueryResult ExecuteQuery (string query) {
      return ExecuteQuery(query,null); }

    public virtual bool ExecuteCommand (string command,
                                                 ErrorNotifier notify) {
      if (Logger.IsLoggable(Level.FINER)) {
        Logger.Log(Level.FINER,"execute."+Id+" "+BrileRix.Framework.Support.ToString(command)); }
      return false;
    }

    public virtual bool ExecuteCommand (string command) {
      return ExecuteCommand(command,null); }

    public virtual void ExecuteCommand (JBufferedReader commands,
                                        ErrorNotifier notify) {
      try {
        // Constructing ExecuteCommands processes the whole reader; any exception from it is
        // wrapped in a DataStoreException.
        new ExecuteCommands(this,this,commands);
      } catch (Exception t) {
        Logger.Log(Level.FINE,"failed to execute a grouped command."+Id+" "
                   + BrileRix.Framework.Support.ToString(commands.ToString()),t);
        DataStoreException wt =
          new DataStoreException("database commands failed",t);
        if (wt == t)
          throw;
        throw wt;
      }
    }
    /// <summary>
    /// Adapter that receives each command read from the reader and passes it to the work unit.
    /// </summary>
    internal class ExecuteCommands : SingleLineExecutor {
      private readonly WorkUnit _AP_this;
        private WorkUnit Wu;
        public ExecuteCommands (WorkUnit _AP_this, WorkUnit wu,
                                JBufferedReader br) {
          this._AP_this = _AP_this;
          Wu = wu;
          new MultiLineReader(br,this).Process();
        }

        public virtual void Execute (string value) {
          // With no notifier, a failing command in a subclass such as DBWorkUnit throws instead of
          // being reported, and the exception reaches the handler in ExecuteCommand.
          Wu.ExecuteCommand(value,null); }
    }
    /// <summary>
    /// The message format is head, Id and text; for example, "ExecuteQuery.3 database query
    /// failed".
    /// </summary>
    protected internal virtual void Log (Level level,
                                         string head,string msg,Exception t) {
      Logger.Log(level,BrileRix.Framework.Support.ToString(head)+"."+Id+" "
                 +  BrileRix.Framework.Support.ToString(msg),t);
    }
  }
}
