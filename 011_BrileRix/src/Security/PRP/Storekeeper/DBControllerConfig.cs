/*
 * Declares database setup steps driven by an SKConfig, plus SQL string conversion, a boolean
 * update call, and table existence and listing queries.
 */
using System;

namespace BrileRix.Security.PRP.Storekeeper
{
    public interface DBControllerConfig
    {
	String ConvertSQLString(String str);
        void InitializeTableNames(SKConfig cfg);
        void InitializeDB(SKConfig skcfg);
        bool DbUpdate(String value);
        bool DbHasTable (String tableName);
        String[] ListTableNames();
        void InitializeValues(SKConfig skcfg);
    }
}
