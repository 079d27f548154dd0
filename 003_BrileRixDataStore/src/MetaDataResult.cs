/*
 * A serializable hash map holding one metadata row, keyed by the column name constants declared
 * here and read through MetaDataQueryResult's named getters.
 */
using System;
using BrileRix.DataStore;
using BrileRix.Framework.Util;
using BrileRix.Util;

namespace BrileRix.DataStore {
	[Serializable()]
	public class MetaDataResult : JHashMap  {
		public const String TABLE_NAME = "TABLE_NAME";
		public const String TABLE_CATALOG = "TABLE_CATALOG";
		public const String TABLE_SCHEMA = "TABLE_SCHEMA";
		public const String COLUMN_NAME = "COLUMN_NAME";
		public const String DATA_TYPE = "DATA_TYPE";
		public const String COLUMN_SIZE = "COLUMN_SIZE";
		public const String NULLABLE = "NULLABLE";
	}
}
