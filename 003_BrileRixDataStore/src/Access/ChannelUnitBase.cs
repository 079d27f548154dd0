/*
 * Provides the base behaviour for one store channel unit: each operation only logs with the unit's
 * sequence number and returns an empty result (null for a query result or metadata, false for a
 * command). DBMSChannelUnit overrides these methods and calls the base version first to keep the
 * log line. For a grouped command, a MultiLineReader is given an executor that sends each command
 * back through the virtual ExecuteCommand, so the subclass does the real work.
 */
using System;
using BrileRix.DataStore.Broker.Query;
using BrileRix.DataStore.Store;
using BrileRix.DataStore.Util;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Logging;
using BrileRix.Util.Text;

namespace BrileRix.DataStore.Access
{
    using Support = BrileRix.Framework.Support;
    using ErrorNotifier = BrileRix.DataStore.Util.ErrorNotifier;
    using MultiLineReader = BrileRix.DataStore.Util.MultiLineReader;
    using QueryResult = BrileRix.DataStore.Broker.Query.QueryResult;
    using SingleLineExecutor = BrileRix.DataStore.Util.SingleLineExecutor;
    public abstract class ChannelUnitBase : StoreChannelUnit
    {
        #region static fields

        private const String PACKAGE_NAME = "com.brilerix.datastore";
        private static readonly String CLASS_NAME = PACKAGE_NAME + ".ChannelUnitBase";
        private static Logger Logger = Logger.GetLogger(CLASS_NAME);

        /// <summary>
        /// Shared counter that numbers units as they are created: the first unit gets 0, the next
        /// 1, and so on.
        /// </summary>
        internal static int IdCount = 0;

        #endregion
        #region instance fields

        /// <summary>
        /// This unit's number, appended to log heads such as "commit.3" so that lines from
        /// different pooled units can be told apart.
        /// </summary>
        private int Id = IdCount++;

        #endregion
        #region constructor
        public ChannelUnitBase() { }
        #endregion

        #region public methods

        public virtual void Commit(ErrorNotifier notify)
        {
            if (Logger.IsLoggable(Level.FINER)) Logger.Log(Level.FINER, "commit." + Id);
        }


        public virtual void Rollback(ErrorNotifier notify)
        {
            if (Logger.IsLoggable(Level.FINER)) Logger.Log(Level.FINER, "rollback." + Id);
        }


        public virtual void Release()
        {
            if (Logger.IsLoggable(Level.FINER)) Logger.Log(Level.FINER, "release." + Id);
        }


        public virtual void Close()
        {
            if (Logger.IsLoggable(Level.FINER)) Logger.Log(Level.FINER, "close." + Id);
        }


        public virtual QueryResult ExecuteQuery(String query, ErrorNotifier notify)
        {
            if (Logger.IsLoggable(Level.FINER))
                Logger.Log(Level.FINER, "query." + Id + " " + Support.ToString(query));
            // The base has no store behind it, so it yields no result; DBMSChannelUnit calls it
            // only for the log line.
            return null;
        }


        public virtual QueryResult ExecuteQuery(String query)
        {
            // Passing a null notifier means that, in DBMSChannelUnit, a failing query throws
            // instead of being reported.
            return ExecuteQuery(query, null);
        }


        public virtual bool ExecuteCommand(String command, ErrorNotifier notify)
        {
            if (Logger.IsLoggable(Level.FINER))
                Logger.Log(Level.FINER, "execute." + Id + " " + Support.ToString(command));
            return false;
        }


        public virtual bool ExecuteCommand(String command)
        {
            return ExecuteCommand(command, null);
        }


        public virtual void ExecuteCommand(JBufferedReader commands, ErrorNotifier notify)
        {
            try
            {
                // The constructor does all the work: it reads and executes the commands before
                // returning, so the object is not kept.
                new ExecuteCommands(this, this, commands);
            }
            catch (Exception t)
            {
                // Any failure while reading or executing is logged together with the reader and
                // rethrown wrapped in a DataStoreException.
                Logger.Log(Level.FINE, "failed to execute a grouped command." + Id + " " + commands, t);
                Exception newT = new DataStoreException("database commands failed", t);
                if (newT == t) throw;
                else throw newT;
            }
        }


        public virtual StoreMetaData GetMetaData()
        {
            if (Logger.IsLoggable(Level.FINER)) Logger.Log(Level.FINER, "getMetaData." + Id);
            return null;
        }

        #endregion
        #region protected/private methods

        /// <summary>
        /// Formats the message as head.Id msg. For example, head "ExecuteQuery" on unit 2 gives
        /// "ExecuteQuery.2 database query failed".
        /// </summary>
        protected internal virtual void Log(Level level, String head, String msg, Exception t)
        {
            Logger.Log(level, Support.ToString(head) + "." + Id + " " + Support.ToString(msg), t);
        }


        protected internal virtual void Warning(String msg)
        {
            // Unlike Log, this message carries no unit number.
            Logger.Warning(msg);
        }

        #endregion

        #region sub class ExecuteCommands
        internal class ExecuteCommands : SingleLineExecutor
        {
            /// <summary>
            /// When called from ExecuteCommand(JBufferedReader), both ChannelUnitBase arguments are
            /// the same unit.
            /// </summary>
            public ExecuteCommands(ChannelUnitBase _AP_this, ChannelUnitBase wu, JBufferedReader br)
            {
                this._AP_this = _AP_this;
                Wu = wu;
                // MultiLineReader is given this executor, whose Execute runs one command;
                // processing happens synchronously inside this constructor.
                new MultiLineReader(br, this).Process();
            }

            public virtual void Execute(String value)
            {
                // The null notifier makes a failing command throw in DBMSChannelUnit rather than
                // be reported, so the error reaches the catch in ExecuteCommand(JBufferedReader).
                Wu.ExecuteCommand(value, null);
            }

            private ChannelUnitBase _AP_this;
            private ChannelUnitBase Wu;
        }
        #endregion
    }
}
