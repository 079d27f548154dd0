/*
 * A map built on the abstract EntrySet. Lookups, containment, removal, size, equality, hashing and
 * printing all walk the entry set linearly, so each one costs time in proportion to the number of
 * entries. Put throws NotSupportedException unless a subclass overrides it, and PutAll goes
 * through Put. KeySet and Values return cached views, created on first use, that read and remove
 * through the entry set's iterator, so changes made through a view reach the map and the other way
 * round.
 */
using System;
using System.Text;

using BrileRix.Framework.Lang;

namespace BrileRix.Framework.Util {
	[Serializable]
	public abstract class BaseMap : IJMap {
		/// <summary>
		/// Created on first call to KeySet; the view holds the map, not a copy of the keys.
		/// </summary>
		private IJSet   keySet;
		private IJCollection values;

		public BaseMap() {
		}

		public abstract IJSet EntrySet();
			
		public virtual void Clear() {
			EntrySet().Clear();
		}

		public virtual bool ContainsKey(Object key) {
			IJIterator it = EntrySet().Iterator();
			while(it.HasNext()) {
				IJMap_Entry entry = (IJMap_Entry) it.Next();
				if (Object.Equals(entry.GetKey(),key)) return true;
			}
			return false;
		}

		public virtual bool ContainsValue(Object val) {
			IJIterator it = EntrySet().Iterator();
			while(it.HasNext()) {
				IJMap_Entry entry = (IJMap_Entry) it.Next();
				if (Object.Equals(entry.GetValue(),val)) return true;
			}
			return false;
		}
		
		/// <summary>
		/// The sizes must match, and for every key in this map the other map's Get must return a
		/// value equal to this map's Get.
		/// </summary>
		public override bool Equals(Object o) {
			if (o==this) return true;

			if (!(o is IJMap)) return false;

			IJMap map = (IJMap) o;

			if (map.Size()!=Size()) return false;

			IJIterator it = KeySet().Iterator();
			while(it.HasNext()) {
				Object key=it.Next();

				if (!Object.Equals(map.Get(key),Get(key))) return false;
			}
			return true;
		}

		/// <summary>
		/// The sum of the entry hashes. With BaseEntry each one is key hash XOR value hash, so
		/// entries hashing (6,3) and (1,1) give 5 + 0 = 5.
		/// </summary>
		public override int GetHashCode() {
			int hash=0;
			IJIterator it = EntrySet().Iterator();
			while(it.HasNext()) {
				hash+=it.Next().GetHashCode();
			}

			return hash;
		}

		/// <summary>
		/// Returns null both for a missing key and for a key mapped to null; ContainsKey tells the
		/// two apart.
		/// </summary>
		public virtual Object Get(Object key) {
			IJIterator it = EntrySet().Iterator();
			while(it.HasNext()) {
				IJMap_Entry entry = (IJMap_Entry) it.Next();
				if (Object.Equals(entry.GetKey(),key)) return entry.GetValue();
			}

			return null;
		}

		public virtual bool IsEmpty() {
			return Size()==0;
		}

		public virtual IJSet KeySet() {
			if (keySet == null) 
				keySet = new KeySetImpl(this);
			return keySet;
		}

		public virtual Object Put(Object key, Object val) {
			throw new NotSupportedException("Put not supprted");
		}

		public virtual void PutAll(IJMap m) {
			IJIterator it = m.EntrySet().Iterator();
			while(it.HasNext()) {
				IJMap_Entry entry = (IJMap_Entry) it.Next();
				Put(entry.GetKey(), entry.GetValue());
			}
		}

		/// <summary>
		/// Removes only the first entry with an equal key, through the entry iterator, and returns
		/// its value, or null when no key matched.
		/// </summary>
		public virtual Object Remove(Object key) {
			Object rem = null;
			
			IJIterator it=EntrySet().Iterator();
			while(it.HasNext()) {
				IJMap_Entry entry = (IJMap_Entry) it.Next();
				if (Object.Equals(entry.GetKey(), key)) {
					rem = entry.GetValue();
					it.Remove();
					break;
				}
			}

			return rem;
		}

		public virtual int Size() {
			return EntrySet().Size();
		}

		/// <summary>
		/// Prints {k=v,k=v}. Keys and values go through StringBuilder.Append(Object), so a null key
		/// or value prints as nothing.
		/// </summary>
		public override String ToString() {
			StringBuilder buf=new StringBuilder();
			
			buf.Append('{');
			IJIterator it=EntrySet().Iterator();
			bool first=true;
			while(it.HasNext()) {
				IJMap_Entry entry = (IJMap_Entry) it.Next();	
				if (!first) buf.Append(',');
				
				buf.Append(entry.GetKey());
				buf.Append('=');
				buf.Append(entry.GetValue());

				first=false;
			}
			buf.Append('}');
			
			return buf.ToString();
		}

		public IJCollection Values() {
			if (values==null) values = new ValuesImpl(this);
			return values;
		}


		/// <summary>
		/// A live key view: membership, size and clearing go to the map, and its iterator turns
		/// each entry into its key and removes through the entry iterator.
		/// </summary>
		public class KeySetImpl : BaseSet {
			protected BaseMap map;

			internal KeySetImpl(BaseMap map) {
				this.map=map;
			}

			public override void Clear() {
				map.Clear();
			}

			public override bool Contains(Object o) {
				return map.ContainsKey(o);
			}
			
			public override IJIterator Iterator() {
				return new KeySetIterator(map.EntrySet());
			}

			/// <summary>
			/// Removal goes through map.Remove, and the result reports whether the value it
			/// returned was non-null.
			/// </summary>
			public override bool Remove(Object o) {
				return map.Remove(o)!=null;
			}

			public override int Size() {
				return map.Size();
			}

			internal class KeySetIterator: IJIterator {
				private IJIterator entries;
	
				internal KeySetIterator(IJSet entrySet) {
					entries = entrySet.Iterator();
				}

				public bool HasNext() {
					return entries.HasNext();
				}

				public Object Next() {
					return ((IJMap_Entry)entries.Next()).GetKey();
				}

				public void Remove() {
					entries.Remove();
				}
			}
		}

		/// <summary>
		/// A live value view; values may repeat, since several keys can share a value.
		/// </summary>
		internal class ValuesImpl : BaseCollection {
			private BaseMap map;

			internal ValuesImpl(BaseMap map) {
				this.map=map;
			}
			
			public override void Clear() {
				map.Clear();
			}

			public override bool Contains(Object o) {
				return map.ContainsValue(o);
			}
			
			public override IJIterator Iterator() {
				return new ValuesIterator(map.EntrySet());
			}

			/// <summary>
			/// Unlike BaseCollection.Remove, this walks all entries and removes every one whose
			/// value equals o; it returns true if any were removed.
			/// </summary>
			public override bool Remove(Object o) {
				IJIterator it = Iterator();
				bool rem = false;
				while(it.HasNext()) {
					if (Object.Equals(o, it.Next())) {
						it.Remove();
						rem=true;
					}
				}
				return rem;
			}

			public override int Size() {
				return map.Size();
			}

			internal class ValuesIterator: IJIterator {
				private IJIterator entries;
	
				internal ValuesIterator(IJSet entrySet) {
					entries = entrySet.Iterator();
				}

				public bool HasNext() {
					return entries.HasNext();
				}

				public Object Next() {
					return ((IJMap_Entry)entries.Next()).GetValue();
				}

				public void Remove() {
					entries.Remove();
				}
			}
		}
	}
}
