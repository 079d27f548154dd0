/*
 * Runs queries and commands on one open ADO.NET connection, which belongs to a pool channel when
 * one is given. Each command first calls PrepareCommand, which begins a transaction if none is
 * open. Queries reuse that transaction but never start one, so a query issued before any command
 * runs outside a transaction. Commit or Rollback ends the open transaction and clears it, so the
 * next command begins a new one. Failures are logged and then either passed to the given
 * ErrorNotifier or thrown as DataStoreException.
 */
using System;
using System.Data;
using BrileRix.DataStore.Broker.Query;
using BrileRix.DataStore.Store;
using BrileRix.DataStore.Store.DBMS;
using BrileRix.DataStore.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;

namespace BrileRix.DataStore.Access.DBMS
{
    using ErrorNotifier = BrileRix.DataStore.Util.ErrorNotifier;
    using QueryResult = BrileRix.DataStore.Broker.Query.QueryResult;
    /// <summary>
    /// One pooled database connection with at most one open transaction, started lazily by the first
    /// command.
    /// </summary>
    public class DBMSChannelUnit : ChannelUnitBase
    {
        /// <summary>
        /// The channel this unit is returned to on Release. It is null for a unit made outside a
        /// pool, such as the one from DotNetConfigurator.InitializeDatastore.
        /// </summary>
        private StoreChannel pool;
        private IDbConnection cn;
        /// <summary>
        /// The open transaction, or null when none has begun. Only PrepareCommand sets it, and only
        /// a successful commit or rollback clears it.
        /// </summary>
        private IDbTransaction tr;

        public DBMSChannelUnit(StoreChannel pool, IDbConnection connection)
        {
            this.pool = pool;
            this.cn = connection;
            this.tr = null;
        }

        public override void Commit(ErrorNotifier notify)
        {
            base.Commit(notify);
            ProcessCommitRollback(true, notify);
        }

        public override void Rollback(ErrorNotifier notify)
        {
            base.Rollback(notify);
            ProcessCommitRollback(false, notify);
        }

        private void ProcessCommitRollback(bool commit, ErrorNotifier notify)
        {
            // With no open transaction there is nothing to end, so the call does nothing and
            // reports nothing.
            if (tr != null)
            {
                try
                {
                    if (commit)
                    {
                        tr.Commit();
                    }
                    else
                    {
                        tr.Rollback();
                    }
                    // Cleared only after success; if Commit or Rollback throws, tr keeps the same
                    // transaction object.
                    tr = null;
                }
                catch (Exception t)
                {
                    String msg = (commit? "commit" : "rollback") + " failed";
                    // With a notifier, the failure is reported and the method returns normally;
                    // without one, it throws.
                    if (notify != null)
                    {
                        notify.NotifyError(msg, t);
                    }
                    else
                    {
                        throw new DataStoreException(msg, t);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the unit to its pool without committing or rolling back. A unit with no pool
        /// does nothing here, not even log.
        /// </summary>
        public override void Release()
        {
            if (pool != null)
            {
                base.Release();
                pool.CheckIn(this);
            }
        }

        public override void Close()
        {
            base.Close();
            // Closes the connection itself. The pool calls Close on shutdown, while Release only
            // hands the unit back.
            cn.Close();
        }


        private void PrepareCommand()
        {
            if (tr == null)
            {
                // Begun lazily, so a unit that only runs queries never opens a transaction.
                tr = cn.BeginTransaction();
            }
        }


        /// <summary>
        /// Schema reads use GetOleDbSchemaTable on an OLE DB connection, and the standard schema
        /// collections on the connection of another provider.
        /// </summary>
        public override StoreMetaData GetMetaData()
        {
            base.GetMetaData();
            // The OLE DB check must come first because OleDbConnection is itself a DbConnection
            // and would otherwise take the generic schema path.
            if (cn is System.Data.OleDb.OleDbConnection)
            {
                return new DBMSMetaData((System.Data.OleDb.OleDbConnection)cn);
            }
            else if (cn is System.Data.Common.DbConnection)
            {
                return new DBMSMetaData((System.Data.Common.DbConnection)cn);
            }
            else
            {
                throw new DataStoreException("Schema MetaData query only supported through OleDbConnection. Current connection is " + cn.ToString());
            }
        }


        public override QueryResult ExecuteQuery(String query, ErrorNotifier notify)
        {
            try
            {
                base.ExecuteQuery(query, notify);
                IDbCommand cmd = cn.CreateCommand();
                cmd.CommandText = query;
                // When tr is null, the query runs outside any transaction.
                cmd.Transaction = tr;
                // The reader stays open inside the result until DBMSQueryResult.Release closes it.
                return new DBMSQueryResult(cmd.ExecuteReader());
            }
            catch (Exception t)
            {
                base.Warning("The query '" + query + "' failed for the following reason: " + t.Message);
                String msg = "database query failed";
                base.Log(Level.FINE, "ExecuteQuery", msg, t);
                if (notify != null)
                {
                    notify.NotifyError(msg, t);
                    // With a notifier, the caller gets null instead of an exception.
                    return null;
                }
                else
                {
                    throw new DataStoreException(msg, t);
                }
            }
        }


        public override bool ExecuteCommand(String command, ErrorNotifier notify)
        {
            try
            {
                base.ExecuteCommand(command, notify);
                PrepareCommand();
                IDbCommand cmd = cn.CreateCommand();
                cmd.CommandText = command;
                cmd.Transaction = tr;
                cmd.ExecuteNonQuery();
            }
            catch (Exception t)
            {
                base.Warning("The command'" + command + "' failed for the following reason: " + t.Message);
                String msg = "database query failed";
                base.Log(Level.FINE, "ExecuteCommand", msg, t);
                if (notify != null)
                {
                    notify.NotifyError(msg, t);
                }
                else
                {
                    throw new DataStoreException(msg, t);
                }
                // Reached only when a notifier took the error; without one, the throw above ends
                // the method.
                return false;
            }
            return true;
        }
    }
}
