/*
 * A skeleton collection that builds every query and bulk operation from the two abstract members,
 * Iterator and Size. Add and Clear throw NotSupportedException unless a subclass overrides them.
 * Remove and RetainAll depend on the iterator's Remove, and RemoveAll depends on Remove. Contains
 * and Remove treat two nulls as equal.
 */
using System;
using System.Text;

using BrileRix.Framework.Lang;

namespace BrileRix.Framework.Util {
	[Serializable]
	public abstract class BaseCollection : IJCollection {
		protected BaseCollection() {
		}

		public abstract IJIterator Iterator();

		public abstract int Size();

		public virtual bool Add(Object o) {
			throw new NotSupportedException("Add not supported");
		}

		/// <summary>
		/// Every element of c is offered to Add, even after earlier calls returned false; the
		/// result is true if at least one Add reported a change.
		/// </summary>
		public virtual bool AddAll(IJCollection c) {
			bool changed=false;
			IJIterator it = c.Iterator();
			while(it.HasNext()) {
				if (Add(it.Next())) changed=true;
			}

			return changed;
		}

		public virtual void Clear() {
			throw new NotSupportedException("Clear not supported");
		}

		public virtual bool Contains(Object o) {
			IJIterator it=Iterator();
			while(it.HasNext()) {
				Object elm = it.Next();
				if (Object.Equals(o, elm)) return true;
			}
			return false;
		}

		public virtual bool ContainsAll(IJCollection coll) {
			IJIterator it=coll.Iterator();
			while(it.HasNext()) {
				if (!Contains(it.Next())) return false;
			}
			return true;
		}

		public virtual bool IsEmpty() {
			return (Size()==0);
		}

		/// <summary>
		/// Removes only the first matching element, found by walking this collection's iterator and
		/// removing through it.
		/// </summary>
		public virtual bool Remove(Object o) {
			IJIterator it=Iterator();
			while(it.HasNext()) {
				Object elm = it.Next();
				if ((o==null && elm==null) || 
						(o!=null && o.Equals(elm))) {
					it.Remove();
					return true;
				}
			}
			return false;
		}
		
		public virtual bool RemoveAll(IJCollection c) {
			bool changed = false;

			IJIterator it = c.Iterator();
			while(it.HasNext()) {
				if (Remove(it.Next())) changed=true;
			}

			return changed;
		}

		/// <summary>
		/// Removes through this collection's own iterator each element that c does not contain; c
		/// itself is only queried.
		/// </summary>
		public virtual bool RetainAll(IJCollection c) {
			bool changed = false;

			IJIterator it = Iterator();

			while(it.HasNext()) {
				Object val=it.Next();
				
				if (!c.Contains(val)) {
					it.Remove();
					changed = true;
				}
			}
			return changed;
		}

		public virtual Object[] ToArray() {
			Object[] arr = new Object[Size()];
			IJIterator it=Iterator();
			int i=0;
			while(it.HasNext()) {
				arr[i++] = it.Next();
			}

			return arr;
		}
		
		/// <summary>
		/// When arr is too short, it is replaced by a new array of the same element type sized
		/// exactly to Size(). When arr is longer, the slot just after the last copied element is
		/// set to null.
		/// </summary>
		public virtual Object[] ToArray(Object[] arr) {
			int size = Size();
			if (arr.Length<size) {
				arr = (Object[]) Array.CreateInstance(arr.GetType().GetElementType(), size);
			}

			IJIterator it=Iterator();
			int i=0;
			while(it.HasNext()) {
				arr[i++] = it.Next();
			}

			if (i<arr.Length) arr[i]=null;
			
			return arr;
		}		
		
		/// <summary>
		/// Renders the elements as [a,b,c] with no spaces, each converted through
		/// StringSupport.ValueOf.
		/// </summary>
		public override String ToString() {
			System.Text.StringBuilder buf= new System.Text.StringBuilder();
			buf.Append('[');

			bool first=true;
			IJIterator it=Iterator();
			while(it.HasNext()) {
				if (!first) {
					buf.Append(',');
				}
				buf.Append(StringSupport.ValueOf(it.Next()));

				first=false;
			}
			buf.Append(']');

			return buf.ToString();
		}
	}
}
