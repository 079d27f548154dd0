using System;

namespace BrileRix.Framework.Util {
	/// <summary>
	/// An iterator over a list that can walk both ways and change the list at the cursor.
	/// </summary>
	public interface IJListIterator : IJIterator {
		void Add(Object o);

		bool HasPrevious();

		int NextIndex();

		Object Previous();

		int PreviousIndex();

		void Set(Object o);
	}
}
