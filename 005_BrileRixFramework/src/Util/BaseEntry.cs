/*
 * A key/value pair whose equality and hash depend only on its current key and value, so SetValue
 * changes both. Equals accepts any IJMap_Entry, and the hash is the value hash XOR the key hash,
 * with null counting as 0.
 */
using System;

namespace BrileRix.Framework.Util {
	[Serializable]
	public class BaseEntry : IJMap_Entry {
		protected Object Key;
		protected Object Value;
	
		public BaseEntry(Object key, Object val) {
			Key=key;
			Value=val;
		}

	
		public BaseEntry() {
		}

		public override bool Equals(Object o) {
			if (o==this) return true;

			if (!(o is IJMap_Entry)) return false;

			IJMap_Entry entry = (IJMap_Entry) o;

			return Object.Equals(entry.GetValue(), 
					GetValue()) && 
				Object.Equals(entry.GetKey(),
					GetKey());
		}
		
		/// <summary>
		/// For example, a key hash of 6 and a value hash of 3 give 6 ^ 3 = 5.
		/// </summary>
		public override int GetHashCode() {
			int vcode=(Value==null ? 0 : Value.GetHashCode());
			int kcode=(Key==null ? 0 : Key.GetHashCode());
			
			return vcode ^ kcode;
		}

		public Object GetKey() {
			return Key;
		}

		public Object GetValue() {
			return Value;
		}

		public Object SetValue(Object val) {
			Object tmp=Value;
			Value=val;
			return tmp;
		}
	}
	

}
