using System;
using System.Collections;

namespace BrileRix.Framework.Util {
	/// <summary>
	/// A set that keeps its elements in order, by the Comparator or, when that is null, by the
	/// elements' own order.
	/// </summary>
	public interface IJSortedSet : IJSet {
		IComparer Comparator();

		Object First();

		Object Last();

		IJSortedSet HeadSet(Object toKey);

		IJSortedSet SubSet(Object fromKey, Object toKey);

		IJSortedSet TailSet(Object fromKey);
	}
}
