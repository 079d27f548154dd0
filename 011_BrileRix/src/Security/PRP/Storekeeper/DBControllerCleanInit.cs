/*
 * Drops every table that ListTableNames returns, one DDL command per table, and commits the work
 * unit once all of them are dropped. Any exception is swallowed, and the commit is then skipped.
 */
using System;
using BrileRix.DataStore;
using BrileRix.Framework;

namespace BrileRix.Security.PRP.Storekeeper
{
    /// <summary>
    /// Controls the access to the PRP storage.
    /// </summary>
    public class DBControllerCleanInit : DBController
    {
        public DBControllerCleanInit() : base()
        {
        }

        public override void DropTables(WorkUnit wu)
        {
            try
            {
                String[] tableNames = ListTableNames();
                // Walks the list backward, so the last-listed table is dropped first, and pauses
                // one second after each drop.
                for (int i = tableNames.Length - 1; i >= 0; --i)
                {
                    String tableName = tableNames[i];
                    String ddl = "DROP TABLE " + tableName;
                    wu.ExecuteCommand(ddl, null);
                    try
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    catch (System.Exception ex)
                    {
                    }
                }
                wu.Commit(null);
            }
            catch (System.Exception)
            {
            }
        }

    }


}
