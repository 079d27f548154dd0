using System;

namespace BrileRix.Framework.Util {
	/// <summary>
	/// Walks the elements of a collection once. Remove drops the element that the last Next
	/// returned from the collection underneath.
	/// </summary>
	public interface IJIterator {
		bool HasNext();

		Object Next();

		void Remove();
	}
}
