/*
 * An index-based list on top of BaseCollection. A subclass supplies Get and Size, and optionally
 * Add(int, Object), Remove(int) and Set, and inherits iterators, list iterators, search, equality,
 * hashing and sublist views built from them. modCount is the shared change counter: iterators and
 * sublists remember the value they saw and throw InvalidOperationException once the list has been
 * changed by anything other than themselves. Iterators always work through the list's Get, Remove
 * and Set, so the same code serves any storage.
 */
using System;

using BrileRix.Framework.Lang;

namespace BrileRix.Framework.Util {
	[Serializable]
	public abstract class BaseList : BaseCollection, IJList {
		/// <summary>
		/// Subclasses increment this on each structural change, as JArrayList does on add and
		/// remove; iterators and SubListImpl compare their snapshots against it.
		/// </summary>
		protected internal int modCount;
		
		public BaseList() {
		}

		public abstract Object Get(int index);

		public virtual void Add(int index, Object obj) {
			throw new NotSupportedException("Add not suported");
		}
		
		/// <summary>
		/// Appends by inserting at index Size(). It always returns true, because an unsupported
		/// insert throws instead of returning.
		/// </summary>
		public override bool Add(Object obj) {
			Add(Size(), obj);
			return true;
		}

		/// <summary>
		/// Inserts c's elements in order at consecutive positions starting at index. The result
		/// depends only on c.Size(), not on what was actually inserted.
		/// </summary>
		public virtual bool AddAll(int index, IJCollection c) {
			int curr = index;

			IJIterator it = c.Iterator();
			while(it.HasNext()) Add(curr++, it.Next());
			
			return (c.Size()>0) ;
		}

		/// <summary>
		/// Clears through RemoveRange, which by default removes one element at a time through a
		/// list iterator.
		/// </summary>
		public override void Clear() {
			RemoveRange(0, Size());
		}

		/// <summary>
		/// Two lists are equal only if they yield equal elements (null matching null) in the same
		/// order and both iterators run out at the same time.
		/// </summary>
		public override bool Equals(Object o) {
			if (o==this) return true;

			if (!(o is IJList)) return false;

			IJList l = (IJList) o;
			
			IJIterator e1=Iterator();
			IJIterator e2=l.Iterator();

			while(e1.HasNext()) {
				if (!e2.HasNext()) return false;
				if (!Object.Equals(e1.Next(),e2.Next())) return false;
			}
			return (!(e2.HasNext()));
		}

		/// <summary>
		/// A polynomial hash that starts at 1: an empty list gives 1, and a list holding one
		/// element with hash 5 gives 31*1+5 = 36.
		/// </summary>
		public override int GetHashCode() {
			int hash=1;
			IJIterator it = Iterator();
			while(it.HasNext()) {
				Object elm=it.Next();
				hash = 31*hash + 
					(elm == null ? 0 : elm.GetHashCode());
			}
			return hash;
		}
		

		public virtual int IndexOf(Object o) {
			IJIterator it = Iterator();
			int index=0;
			while(it.HasNext()) {
				if (Object.Equals(o,it.Next())) {
					return index;
				}
				index++;
			}
			return -1;
		}

		public override IJIterator Iterator() {
			return new Iter(this);
		}
		
		/// <summary>
		/// Walks backward from a list iterator placed at the end, so the first match found is the
		/// highest index; returns -1 when o is absent.
		/// </summary>
		public virtual int LastIndexOf(Object o) {
			int size = Size();
			IJListIterator lit = ListIterator(size);
			int index=size-1;
			while(lit.HasPrevious()) {
				if (Object.Equals(o, lit.Previous())) {
					return index;
				}
				index--;
			}
			return -1;
		}

		public virtual IJListIterator ListIterator(int index) {
			return new ListIter(this, index);
		}
		
		public virtual IJListIterator ListIterator() {
			return ListIterator(0);
		}

		public virtual Object Remove(int index) {
			throw new NotSupportedException("Remove not suported");
		}
		/// <summary>
		/// Removes the range [start, end). On each pass, Next followed by Remove takes the element
		/// now at start, because each removal shifts the rest of the list left.
		/// </summary>
		protected virtual void RemoveRange(int start, int end) {

			if (start<0 || end>Size() || end<start) 
				throw new IndexOutOfRangeException("Invalid indices "+start+", "+end);
			
			IJListIterator jit = ListIterator(start);

			int toRemove=end-start;
			for(int i=0; i<toRemove; i++) {
				jit.Next();
				jit.Remove();
			}
		}
		
		public virtual Object Set(int index, Object o) {
			throw new NotSupportedException("Set not supported");
		}

		/// <summary>
		/// Returns a live view over [start, end) of this list; writes made through the view change
		/// this list.
		/// </summary>
		public virtual IJList SubList(int start, int end) {
			if (start<0 || end>Size() || end<start) {
				throw new IndexOutOfRangeException("Invalid indices "+start+", "+end);
			}
			return new SubListImpl(this, start, end);
		}

		/// <summary>
		/// allowEnd lets i equal Size(), which is a valid insertion point but not a valid element
		/// index.
		/// </summary>
		protected void checkIndex(int i, bool allowEnd) {
			int size = Size();
			if (i<0 || i>size || (i==size && !allowEnd)) 
				throw new IndexOutOfRangeException("invalid index "+i);
		}
		
		/// <summary>
		/// Holds the list and the modCount snapshot that both iterator classes share.
		/// </summary>
		internal class IterBase {
			protected BaseList list;
			protected int modCount;
			
			internal IterBase(BaseList list) {
				this.list=list;
				updateModCount();
			}
			protected void checkModCount() {
				if (modCount!=list.modCount) {
					throw new InvalidOperationException("Underlying collection was modified");
				}
			}

			protected void updateModCount() {
				modCount = list.modCount;
			}
		}		

		/// <summary>
		/// current is the index last returned by Next, or -1 when there is nothing to remove; next
		/// is the index the next call to Next will return.
		/// </summary>
		internal class Iter: IterBase, IJIterator {
			protected int current;
			protected int next;
	
			internal Iter(BaseList list): base(list) {
				current=-1;
				next=0;
			}
			
			public virtual bool HasNext() {
				checkModCount();
				return (next < list.Size());
			}

			public virtual Object Next() {
				checkModCount();

				if (next>=list.Size()) {
					current=-1;
					throw new InvalidOperationException("Iterator past end");
				}

				current=next++;
				return list.Get(current);
			}

			/// <summary>
			/// After index current is removed, the following element slides into that slot, so next
			/// is set back to current. The snapshot is refreshed so that this iterator's own
			/// removal does not trip checkModCount. A second Remove without another Next throws,
			/// because current is -1.
			/// </summary>
			public virtual void Remove() {
				checkModCount();

				checkCurrent();

				list.Remove(current);
				updateModCount();
				
				next=current;
				
				current=-1;
			}

			protected void checkCurrent() {
				if (current<0) {
					throw new InvalidOperationException("Iterator has no current object");
				}
			}
		}

		/// <summary>
		/// Adds backward movement to Iter. After each move, Add and Remove, previous equals next-1.
		/// </summary>
		internal class ListIter: Iter, IJListIterator {
			private int previous;

			internal ListIter(BaseList list, int start): base(list) {
				if (start<0 || start>list.Size())
					throw new IndexOutOfRangeException("invalid index "+start);
				next = start;
				previous = start-1;
			}

			/// <summary>
			/// Inserts before the element Next would return, so a later Next is unaffected and
			/// Previous returns the new element. Remove or Set right after Add throws, because
			/// current is cleared.
			/// </summary>
			public virtual void Add(Object o) {
				checkModCount();

				list.Add(next, o);
				updateModCount();

				current=-1;
				next++;
				previous++;
			}

			public override bool HasNext() {
				return base.HasNext();
			}
		
			public virtual bool HasPrevious() {
				return (previous>=0);
			}

			public override Object Next() {
				Object obj=base.Next();
				previous=next-1;

				return obj;
			}

			public virtual int NextIndex() {
				return next;
			}

			public virtual Object Previous() {
				checkModCount();
				
				if (previous<0) {
					current=-1;
					throw new System.InvalidOperationException("Iterator before beginning");
				}
					
				current = previous--;
				next=current;

				return list.Get(current);
			}

			public virtual int PreviousIndex() {
				return previous;
			}

			/// <summary>
			/// pnc records whether the last move was Next (previous == current) or Previous. Either
			/// way, next ends at the removed index. After Next returned index 2, this gives next=2
			/// and previous=1. After Previous returned 2, it gives next = previous+1 = 2.
			/// </summary>
			public override void Remove() {
				bool pnc = previous==current;

				base.Remove();

				if (pnc) {
					next = previous--;
				} else {
					next = previous+1;
				}
			}
			
			/// <summary>
			/// Replaces the element last returned by Next or Previous. The snapshot is not
			/// refreshed here, so this relies on the list's Set leaving modCount unchanged.
			/// </summary>
			public virtual void Set(Object o) {
				checkModCount();
				
				checkCurrent();
	
				list.Set(current, o);	
			}
		}
	
		/// <summary>
		/// A view over master indices offset to offset+size-1. Every access checks the view's own
		/// snapshot of master.modCount. Every change made through the view updates size and the
		/// snapshot, so the view stays usable after its own edits but throws after edits made to
		/// master directly.
		/// </summary>
		internal class SubListImpl: BaseList {
			private int offset;
			private int size;
			private BaseList master;
			protected int masterModCount;
		
			internal SubListImpl(BaseList master, int start, int end) {
				offset=start;
				size=end-start;
				this.master = master;
				masterModCount=master.modCount;
			}

			public override void  Add(int index, Object o) {
				checkIndex(index, true);
				checkModCount();
				
				master.Add(index+offset, o);
				updateModCount();
				size++;
			}

			public override bool AddAll(IJCollection c) {
				return AddAll(Size(), c);
			}

			/// <summary>
			/// The size change is measured on master rather than taken from c, so it matches what
			/// master actually inserted.
			/// </summary>
			public override bool  AddAll(int index, IJCollection c) {
				checkIndex(index, true);
				checkModCount();
				
				int sizeBefore=master.Size();
				
				bool changed=master.AddAll(index+offset, c);
				
				size+=(master.Size()-sizeBefore);
				
				updateModCount();

				return changed;
			}

			public override Object Get(int index) {
				checkIndex(index, false);
				checkModCount();

				return master.Get(index + offset);
			}		

			public override Object Remove(int index) {
				checkIndex(index, false);
				checkModCount();
				
				Object obj=master.Remove(index + offset);
				
				size--;
				updateModCount();

				return obj;
			}		

			/// <summary>
			/// Bounds are checked against the view and then shifted by offset: with offset 3,
			/// removing [1, 4) removes master indices 4 to 6.
			/// </summary>
			protected override void RemoveRange(int start, int end) {
				if (start<0 || end>Size() || end<start) 
					throw new IndexOutOfRangeException("Invalid indices "+start+", "+end);

				checkModCount();
				master.RemoveRange(start+offset, end+offset);
				
				size -= (end-start);
				updateModCount();
			}

			public override Object Set(int index, Object o) {
				checkIndex(index, false);
				checkModCount();
				
				return master.Set(index + offset, o);
			}

			public override int Size() {
				return size;
			}

			protected void updateModCount() {
				masterModCount = master.modCount;
			}

			protected void checkModCount() {
				if (masterModCount!=master.modCount) {
					throw new InvalidOperationException("Underlying collection was modified");
				}
			}
		}
	}
}
