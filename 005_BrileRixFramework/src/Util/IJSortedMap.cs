using System;
using System.Collections;

namespace BrileRix.Framework.Util {
	/// <summary>
	/// A map that keeps its keys in order, by the Comparator or, when that is null, by the keys'
	/// own order.
	/// </summary>
	public interface IJSortedMap : IJMap {
		IComparer Comparator();

		Object FirstKey();

		Object LastKey();

		IJSortedMap HeadMap(Object toKey);

		IJSortedMap SubMap(Object fromKey, Object toKey);

		IJSortedMap TailMap(Object fromKey);
	}
}
