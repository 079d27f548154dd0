using System;

namespace BrileRix.Framework.Util {
	/// <summary>
	/// A group of elements. BaseCollection holds the walking implementation of everything but
	/// Iterator and Size.
	/// </summary>
	public interface IJCollection {
		bool Add(Object o);

		bool AddAll(IJCollection c);

		void Clear();

		bool Contains(Object o);

		bool ContainsAll(IJCollection c);

		bool IsEmpty();

		IJIterator Iterator();

		bool Remove(Object o);

		bool RemoveAll(IJCollection c);

		bool RetainAll(IJCollection c);

		int Size();

		Object[] ToArray();

		Object[] ToArray(Object[] arr);
	}
}
