/*
 * Abstract holder for the key strings dbms_insert, dbms_delete and dbms_update.
 */
namespace BrileRix.DataStore.Broker {
	
	public abstract class StoreCommandCache_Constants {
		
		public const string DBMS_INSERT = "dbms_insert";
		public const string DBMS_DELETE = "dbms_delete";
		public const string DBMS_UPDATE = "dbms_update";

	}
	
}
