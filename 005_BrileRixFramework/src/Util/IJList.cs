using System;

namespace BrileRix.Framework.Util {
	/// <summary>
	/// An ordered collection reached by index.
	/// </summary>
	public interface IJList : IJCollection {
		Object Get(int index);

		void Add(int index, Object obj);

		bool AddAll(int index, IJCollection c);

		int IndexOf(Object o);

		int LastIndexOf(Object o);

		IJListIterator ListIterator();

		IJListIterator ListIterator(int index);

		Object Remove(int index);

		Object Set(int index, Object o);

		/// <summary>
		/// A view of the elements from start (included) to end (excluded); changes go through to
		/// this list.
		/// </summary>
		IJList SubList(int start, int end);
	}
}
