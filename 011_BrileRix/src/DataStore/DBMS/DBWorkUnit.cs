/*
 * Runs queries and commands for one open ADO.NET connection inside a transaction that starts with
 * the first statement and ends on Commit or Rollback. Each operation calls the WorkUnit base
 * method first, for its trace logging, and then does the database work. On PostgreSQL a savepoint
 * before each statement lets a failed statement be undone alone. Failures go to the given
 * ErrorNotifier, or are thrown as DataStoreException when there is none.
 */
using System;

using System.Data;

using BrileRix.Logging;

using BrileRix.Util.Text;

namespace BrileRix.DataStore.DBMS {
  public class DBWorkUnit : WorkUnit {
    private WorkUnitPool pool;
    private IDbConnection cn;
    /// <summary>
    /// Null between transactions; PrepareCommand begins one, and a successful commit or rollback
    /// clears it.
    /// </summary>
    private IDbTransaction tr;
    public DBWorkUnit (WorkUnitPool pool,IDbConnection connection) {
      this.pool = pool;
      cn = connection;
      tr = null;
    }

    public override void Commit (ErrorNotifier notify) {
      base.Commit(notify);
      ProcessCommitRollback(true, notify);
    }

    public override void Rollback (ErrorNotifier notify) {
      base.Rollback(notify);
      ProcessCommitRollback(false,notify);
    }

    /// <summary>
    /// With no open transaction there is nothing to do, so committing twice in a row is harmless.
    /// </summary>
    private void ProcessCommitRollback (bool commit, ErrorNotifier notify) {
      if (tr != null) {
        try {
          if (commit) {
            tr.Commit(); }
          else {
            tr.Rollback(); }
          // The field is cleared only on success; after a failed commit or rollback, the same
          // transaction object stays in place.
          tr = null;
        } catch (Exception t) {
          // For example, a failed commit reports "commit failed" with the provider's exception as
          // the cause.
          string msg = (commit ? "commit" : "rollback") + " failed";
          if (notify != null) {
           notify.NotifyError(msg,t); }
          else {
            throw new DataStoreException(msg,t); }
        }
      }
    }

    public override void Release () {
      // Units built with no pool, as InitializeDataStore builds them, skip this entirely,
      // including the base logging; they have to be closed instead.
      if (pool != null) {
        base.Release();
        pool.CheckIn(this); }
    }

    public override void Close () {
      base.Close();
      cn.Close();
    }

    /// <summary>
    /// Every statement runs inside a transaction, so nothing is committed until Commit is called.
    /// </summary>
    private void PrepareCommand () {
      if (tr == null) {
         tr = cn.BeginTransaction(); }
      // PostgreSQL aborts the whole transaction when one statement fails; a savepoint before
      // each statement undoes only the failed one, as the OLE DB providers do.
      if (tr is Npgsql.NpgsqlTransaction) {
        ((Npgsql.NpgsqlTransaction) tr).Save(STATEMENT_SAVEPOINT); }
    }

    private const string STATEMENT_SAVEPOINT = "statement";

    /// <summary>
    /// Errors from rolling back to the savepoint are swallowed, so the caller sees the statement's
    /// own failure.
    /// </summary>
    private void UndoStatement () {
      if (tr is Npgsql.NpgsqlTransaction) {
        try {
          ((Npgsql.NpgsqlTransaction) tr).Rollback(STATEMENT_SAVEPOINT); }
        catch (Exception) {
        }
      }
    }

    public override QueryResult ExecuteQuery (string query,
                                              ErrorNotifier notify) {
      try {
        base.ExecuteQuery(query, notify);
        PrepareCommand();
        IDbCommand command = cn.CreateCommand();
        command.CommandText=query;
        command.Transaction=tr;
        return new DBQueryResult(command.ExecuteReader());
      } catch (Exception t) {
        string msg = "database query failed";
        // The savepoint is undone before the error is logged or passed on, so the transaction
        // stays usable for later statements.
        UndoStatement();
        base.Log(Level.FINE,"ExecuteQuery",msg,t);
        if (notify != null) {
         notify.NotifyError(msg,t);
          // With a notifier, a failed query returns null instead of throwing, so callers passing
          // one must check for null.
          return null; }
        throw new DataStoreException(msg,t);
      }
    }

    public override bool ExecuteCommand (string command,ErrorNotifier notify) {
      try {
        base.ExecuteCommand(command,notify);
        PrepareCommand();
        IDbCommand sc = cn.CreateCommand();
        sc.CommandText=command;
        sc.Transaction=tr;
        sc.ExecuteNonQuery();
      } catch (Exception t) {
        string msg = "database query failed";
        UndoStatement();
        base.Log(Level.FINE,"ExecuteCommand",msg,t);
        if (notify != null) {
          notify.NotifyError(msg,t); }
        else {
          throw new DataStoreException(msg,t); }
        // This is reached only when a notifier took the error; without one, the throw above leaves
        // the method.
        return false;
      }
      return true;
    }
  }
}
