/*
 * An array-backed list: the elements live in array[0..size-1], and slots past size are nulled on
 * removal. checkSpace and expand handle growth, at least doubling the capacity, and moveElements
 * shifts runs of elements for insertion and removal. Add, AddAll and removals increment modCount
 * so that BaseList iterators notice them; Set does not.
 */
using System;

namespace BrileRix.Framework.Util {
	[Serializable]
	public class JArrayList : BaseList, ICloneable {
		private const int INITIAL_CAPACITY=16;
		
		protected int size;
		protected Object [] array;

		public JArrayList(int alloc) {
			array = new Object[alloc];
			size=0;
		}

		public JArrayList():this(INITIAL_CAPACITY) {
		}
		
		public JArrayList(IJCollection c):this(Math.Max(INITIAL_CAPACITY, c.Size())) {
			size=copyCollection(c, 0);
		}

		public override void Add(int index, Object obj) {
			checkIndex(index,true);
			checkSpace(1);

			// Shifts the tail right by one to open slot index: with size 3 and index 1, elements
			// 1..2 move to 2..3.
			moveElements(index, index+1, size-index);
			
			array[index]=obj;
			size++;
			modCount++;
		}

		public override bool AddAll(int index, IJCollection c) {
			checkIndex(index, true);

			int required=c.Size();

			// An empty c changes nothing and leaves modCount alone.
			if (required<=0) return false;

			checkSpace(required);

			// c.Size() decides the width of the gap, and copyCollection then fills it from c's
			// iterator.
			moveElements(index, index+required, size-index);

			copyCollection(c, index);
			
			size+=required;

			modCount++;
			
			return true;
		}

		/// <summary>
		/// A shallow copy: the new list gets an array of exactly size slots holding the same
		/// element references, and its modCount starts fresh.
		/// </summary>
		public virtual Object Clone() {
			JArrayList a = new JArrayList(size);
			Array.Copy(array, a.array, size);
			
			a.size=size;
			
			return a;
		}

		public virtual void EnsureCapacity(int capacity) {
			expand(capacity);
		}

		public override Object Get(int index) {
			checkIndex(index, false);
			return array[index];
		}
		
		public override Object Remove(int index) {
			checkIndex(index, false);
			Object val = array[index];
			
			moveElements(index+1, index, size-index-1);

			array[--size]=null;

			modCount++;
			
			return val;
		}
		
		/// <summary>
		/// Example with size 10 and RemoveRange(2, 5): elements 5..9 move to 2..6, size becomes 7,
		/// and slots 7..9 are cleared.
		/// </summary>
		protected override void RemoveRange(int start, int end) {
			if (start<0 || end>size || end<start) 
				throw new IndexOutOfRangeException("Invalid indices "+start+", "+end);

			moveElements(end, start, size-end);
			
			size-= (end-start);
			
			System.Array.Clear(array, size, end-start);
			
			modCount++;
		}

		public override Object Set(int index, Object val) {
			checkIndex(index, false);
			
			Object res = array[index];
			array[index]=val;

			return res;
		}


		public override int Size() {
			return size;
		}


		public virtual void TrimToSize() {
			if (size < array.Length) {
				Object [] newarr = new Object[size];
				Array.Copy(array, 0, newarr, 0, size);
				array = newarr;
			}
		}

		internal int getCapacity() {
			return array.Length;
		}

		private void checkSpace(int toAdd) {
			int required = size+toAdd;
			if (required>array.Length) 
				expand(required);
		}

		/// <summary>
		/// The new capacity is the larger of required and twice the current capacity. With 16 full
		/// slots, adding one element gives 32, and adding 40 gives 56.
		/// </summary>
		private void expand(int required) {
			int newCapacity = Math.Max(required, array.Length*2);
			Object[] newarr = new Object[newCapacity];
			Array.Copy(array, newarr, size);
			array = newarr;
		}

		private int copyCollection(IJCollection c, int start) {
			IJIterator it=c.Iterator();
			int index=start;
			while(it.HasNext()) {
				array[index++] = it.Next();
			}
			
			return (index-start);
		}

		/// <summary>
		/// When moving right, it copies from the end backward, so overlapping source slots are read
		/// before they are overwritten; when moving left, it copies forward for the same reason.
		/// </summary>
		private void moveElements(int from, int to, int number) {
			if (number<=0) return;

			int end = from+number-1;

			int offset=to-from;
			if (from<to) {
				for(int i=end; i>=from; i--) {
					array[i+offset]=array[i];
				}
			} else if (to<from) {
				for(int i=from; i<=end; i++) {
					array[i+offset]=array[i];
				}
			}
		}
	}
}
