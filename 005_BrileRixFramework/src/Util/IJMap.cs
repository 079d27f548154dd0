using System;

namespace BrileRix.Framework.Util {
	/// <summary>
	/// Maps keys to values, each key at most once. KeySet, Values and EntrySet are views of the
	/// map.
	/// </summary>
	public interface IJMap {
		void Clear();

		bool ContainsKey(Object key);

		bool ContainsValue(Object val);

		IJSet EntrySet();

		Object Get(Object key);

		bool IsEmpty();

		IJSet KeySet();

		Object Put(Object key, Object val);

		void PutAll(IJMap m);

		Object Remove(Object key);

		int Size();

		IJCollection Values();
	}
}
