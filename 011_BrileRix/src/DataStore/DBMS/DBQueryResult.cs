/*
 * Reads typed column values from the current row of a data reader, with integer column positions
 * counted from one and SQL null turned into 0 or null.
 */
using System.Data;

namespace BrileRix.DataStore.DBMS {
	/// <summary>
	/// Query result backed by a data reader.
	/// </summary>
	public class DBQueryResult:QueryResult {
		private System.Data.IDataRecord record;

		public DBQueryResult(System.Data.IDataRecord record) {
			this.record = record;
		}

		/// <summary>
		/// Assumes the record passed in is also an IDataReader; advancing moves every getter on to
		/// the next row.
		/// </summary>
		public virtual bool Next() {
			return ((System.Data.IDataReader) this.record).Read();
		}

		public virtual int GetInt(int index) {
			// Positions are one-based, so GetInt(1) reads column 0 of the record.
			index--;
			if(record.IsDBNull(index)) return 0;
			object v = record.GetValue(index);
			if(v is decimal) {
				// decimal.ToInt32 drops the fraction toward zero, so 7.9 gives 7, and it throws
				// OverflowException outside the int range.
				return decimal.ToInt32((decimal) v);
			} else if(v is int) {
				return (int) v;
			} else return record.GetInt32(index);
		}

		public virtual int GetInt(string name) {
			int i = record.GetOrdinal(name);
			if(record.IsDBNull(i)) return 0;
			int index = record.GetOrdinal(name);
			object v = record.GetValue(index);
			if(v is decimal) {
				return decimal.ToInt32((decimal) v);
			} else if(v is int) {
				return (int) v;
			} else return record.GetInt32(index);
		}

		public virtual string GetString(int index) {
			index--;
			if(record.IsDBNull(index)) return null;
			return record.GetString(index);
		}

		public virtual string GetString(string name) {
			int i = record.GetOrdinal(name);
			if(record.IsDBNull(i)) return null;
			return record.GetString(i);
		}

		public virtual void Release() {
			((System.Data.IDataReader) record).Close();
		}
	}
}
