/*
 * A list whose positional Get, Set, Add and Remove each open a list iterator at the index and act
 * through it. The subclass supplies ListIterator(int) and Size. An iterator that runs past the end
 * throws InvalidOperationException, which Get, Set and Remove rethrow as IndexOutOfRangeException.
 */
using System;

namespace BrileRix.Framework.Util {
	[Serializable]
	public abstract class BaseSequentialList : BaseList {
		protected BaseSequentialList() {
		}

		public override void Add(int index, Object o) {
			IJListIterator it = ListIterator(index);
			it.Add(o);
		}

		/// <summary>
		/// Each element of c is added through the same iterator, so the elements land in order
		/// starting at index. Returns true if c had any element.
		/// </summary>
		public override bool AddAll(int index, IJCollection c) {
			IJListIterator it = ListIterator(index);
			IJIterator iit = c.Iterator();

			bool changed=false;
			while(iit.HasNext()) {
				it.Add(iit.Next());
				changed=true;
			}

			return changed;
		}
		
		public override Object Get(int index) {
			IJIterator it = ListIterator(index);
			try {
				return it.Next();
			}
			catch (InvalidOperationException) {
				throw new IndexOutOfRangeException("invalid index "+index);
			}
		}
		
		public override IJIterator Iterator() {
			return ListIterator();
		}

		public abstract override IJListIterator ListIterator(int index);
		
		public override Object Remove(int index) {
			IJListIterator it = ListIterator(index);
			Object val;
			try {
				val = it.Next();
			}
			catch (InvalidOperationException) {
				throw new IndexOutOfRangeException("invalid index "+index);
			}
			it.Remove();

			return val;
		}

		public override Object Set(int index, Object obj) {
			IJListIterator it = ListIterator(index);
			Object val;
			try {
				val = it.Next();
			}
			catch (InvalidOperationException) {
				throw new IndexOutOfRangeException("invalid index "+index);
			}
			it.Set(obj);

			return val;
		}
	}
}
