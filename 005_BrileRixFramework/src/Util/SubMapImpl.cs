using System;
using System.Collections;

namespace BrileRix.Framework.Util
{
	/// <summary>
	/// Summary description for SubMapImpl.
	/// </summary>
	internal class SubMapImpl: BaseMap, IJSortedMap	// sub map does not assume sorted order, not Java
	{	
		/// <summary>
		/// A live view over master for keys from fromKey (inclusive) to toKey (exclusive). Either
		/// bound may be absent. Nothing is stored here: every read and write goes through to
		/// master.
		/// </summary>
		private Object fromKey;
		private Object toKey;
		private bool hasFrom, hasTo;
		private IJSortedMap master;
		private IComparer comparer;

		/*
		/// <summary>
		/// Create an instance of the receiver with the argument as its from-key and 
		/// to-key.
		/// </summary>
		/// <param name="master">The parent map.</param>
		/// <param name="fromKey">The lower bound of the sub-range.</param>
		/// <param name="toKey">The upper bound of the sub-range.</param>
		/// <param name="hasFrom">true if the sub map has a lower bound.</param>
		/// <param name="hasTo">true if the sub map has an upper bound.</param>
		*/
		/*package*/ internal SubMapImpl (	IJSortedMap master,
							Object fromKey, Object toKey,
							bool hasFrom, bool hasTo) 
		{
			this.master = master;
			this.fromKey = fromKey;
			this.toKey = toKey;
			this.hasTo = hasTo;
			this.hasFrom = hasFrom;
			// The comparator is taken from master once, at construction. When it is null, keys are
			// compared through IComparable.
			this.comparer = master.Comparator();
		}
		
		/*
		// <summary>
		// Clear the contents of the receiver.
		// </summary>
		*/
		public override void Clear () 
		{
			// Removing through the view's own iterator deletes only in-range entries. Master
			// entries outside the range stay.
			IJIterator it = EntrySet().Iterator();
			while (it.HasNext()) 
			{
				it.Next();
				it.Remove();
			}
		}
		
		/*
		// <summary>
		// Answer the comparator to user for sorting keys in the receiver (if any).
		// The comparator used is the comparator of the master map.
		// </summary>
		// <returns>The comparator this map uses for sorting keys.</returns>
		*/
		public IComparer Comparator()
		{
			return comparer;
		}
		
		/*
		// <summary>
		// Answer whether the receiver contains the given key.
		// </summary>
		// <param name="key">The key object to look for.</param>
		// <return>true if the key was found, false otherwise.</return>
		*/
		public override bool ContainsKey (Object obj) 
		{
			// The range check comes first, so a key outside the range reports false even when
			// master holds it.
			return checkKey (obj) && master.ContainsKey (obj);
		}
		
		/*
		// <summary>
		// Returns a set containing the mappings in the receiver. Each entry in
		// the set is an IMap_Entry.
		// </summary>
		// <returns>A Set of the mappings.</returns>
		*/
		public override IJSet EntrySet () 
		{
			// The bounds are wrapped as entries with null values because EntryComparer compares
			// keys only.
			IJMap_Entry start = hasFrom ? new BaseEntry (fromKey, null) : null;
			IJMap_Entry end = hasTo ? new BaseEntry (toKey, null) : null;
			// master's EntrySet must be an IJSortedSet, or this cast throws InvalidCastException.
			return new SubSetImpl (
					(IJSortedSet) master.EntrySet (),
					new EntryComparer (comparer),
					start,
					end,
					hasFrom,
					hasTo);
		}
		
		/*
		// <summary>
		// Answer the first key in the sorted set of keys in the receiver.
		// </summary>
		// <returns>The first key in the sorted set of keys.</returns>
		// <exception cref="InvalidOperationException">If the receiver contains no
		// mappings.</exception>
		*/
		public virtual Object FirstKey () 
		{
			// This throws when no key lies in range, even if master holds keys outside the range.
			IJIterator it = KeySet().Iterator();
			if (!it.HasNext())
				throw new InvalidOperationException ("map is empty");
			return it.Next();
		}
		
		/*
		// <summary>
		// Answer the value mapped from the argument, or null if the key is
		// out of range or not found.
		// </summary>
		// <param name="key">The key to map.</param>
		// <return>The value mapped from the key.</return>
		*/
		public override Object Get (Object key) 
		{
			if (!checkKey (key))
				return null;
			return master.Get (key);
		}
		
		/*
		// <summary>
		// Answer a sorted map of the given range from the receiver, where the keys in the
		// new range start at the receiver's key <em>immediately greater than or equal to</em>
		// the first key argument. The new map includes keys from that range up to and
		// including the key <em>immediately before</em> the second argument.
		// </summary>
		// <param name="toKey">The highest key in the range (exclusive).</param>
		// <return>The sorted map of the specified range.</return>
		// <exception cref="ArgumentException">If the &quot;to&quot; endpoint is not in range.</exception>
		*/
		public virtual IJSortedMap HeadMap (Object toKey) 
		{
			if (!checkKey (fromKey))
				throw new ArgumentException ("To key is out of range");
			// The new view's master is this view, so every access passes this view's range check
			// as well as its own.
			return new SubMapImpl (this, null, toKey, false, true);
		}
		
		/*
		// <summary>
		// Answer the last key in the sorted set of keys in the receiver.
		// </summary>
		// <returns>The last key in the sorted set.</returns>
		// <exception cref="InvalidOperationException">If the receiver contains no
		// mappings.</exception>
		*/
		public virtual Object LastKey () 
		{
			// The whole in-range key set is walked to reach the last key, so this costs time
			// proportional to the range size.
			IJIterator it = KeySet().Iterator();
			if (!it.HasNext())
				throw new InvalidOperationException("map is empty");
			Object res = null;
			while (it.HasNext())
				res = it.Next();
			return res;
		}
		
		/*
		// <summary>
		// Associate the given value with the given key. Keys out of range
		// are ignored.
		// </summary>
		// <param name="key">The key.</param>
		// <param name="value">The value.</param>
		// <return>The old value for the key, or null.</return>
		*/
		public override Object Put (Object key, Object value) 
		{
			// An out-of-range Put stores nothing and returns null, so a null result does not prove
			// the key was new.
			if (!checkKey (key))
				return null;
			return master.Put (key, value);
		}
		
		/*
		// <summary>
		// Remove the mapping with the given key from the receiver.
		// </summary>
		// <param name="key">The key to remove.</param>
		// <return>The value mapped to the key or null.</return>
		*/
		public override Object Remove (Object key) 
		{
			if (!checkKey (key))
				return null;
			return master.Remove (key);
		}
		
		/*
		// <summary>
		// Answer a sorted map of the given range from the receiver, where the instances
		// returned both fall between fromKey (inclusive) and toKey (exclusive).
		// </summary>
		// <param name="fromKey">The lower bound of the sub-range.</param>
		// <param name="toKey">The upper bound of the sub-range.</param>
		// <return>sortedMap The sorted map of the specified range.</return>
		// <exception cref="ArgumentException">If either the &quot;from&quot; or
		// &quot;to&quot; values are out of range.</exception>
		*/
		public virtual IJSortedMap SubMap (Object fromKey, Object toKey) 
		{
			// Both ends must lie inside this view. With bounds 10 and 20, SubMap(12, 20) throws
			// because 20 is excluded.
			if (!checkKey (fromKey))
				throw new ArgumentException ("From key is out of range");
			if (!checkKey (toKey))
				throw new ArgumentException ("To key is out of range");
			return new SubMapImpl (this, fromKey, toKey, true, true);
		}
		
		/*
		// <summary>
		// Answer a sorted map of the given range from the receiver, where the keys in the
		// new range start at the supplied argument <em>immediately greater than or equal
		// to</em> the receiver's key. The new map includes keys from that range up to and
		// including the last key in the receiver.
		// </summary>
		// <param name="fromKey">The lower bound of the sub-range (inclusive).</param>
		// <return>IJSortedMap The sorted map of the specified range.</return>
		// <exception cref="ArgumentException">If fromKey is not in range.</exception>
		*/
		public virtual IJSortedMap TailMap (Object fromKey) 
		{
			if (!checkKey (fromKey))
				throw new ArgumentException ("From key is out of range");
			return new SubMapImpl (this, fromKey, null, true, false);
		}
		
		/*
		// <summary>
		// Check whether the key is in range. Return true if the key is in
		// range; return false if it's out of range. We allow keys which are
		// outside the range to still exist in the backing map.
		// </summary>
		// <param name="key">The key.</param>
		// <return>true if key is OK, false otherwise.</return>
		*/
		private bool checkKey (Object key)
		{
			// The bound is always the left argument. With bounds 10 and 20: 10 and 19 pass, while
			// 9 and 20 fail.
			if (hasFrom && Utils.Compare(comparer, fromKey, key) > 0)
				return false;
			if (hasTo && Utils.Compare(comparer, toKey, key) <= 0)
				return false;
			return true;
		}
	}
	
	/*
	// <summary>
	// Comparator for sub map entries.
	// </summary>
	*/
	internal class EntryComparer : IComparer 
	{
		/// <summary>
		/// Orders map entries by key so that entry sets can be bounded using key bounds.
		/// </summary>
		IComparer masterComparer;
		
		/*
		// <summary> Package-scope constructor to make creation cheaper.
		// The masterComparer may be null, as long as it is never given
		// to clients (the user's comparators may choke on null).
		// </summary>
		*/
		internal EntryComparer (IComparer masterComparer) 
		{
			this.masterComparer = masterComparer;
		}
		
		/*
		// <summary>
		// Compare the keys of two map entries.
		// </summary>
		// <param name="key1">The left value.</param>
		// <param name="key2">The right value.</param>
		// <return>The comparison result of the entries' keys.</return>
		*/
		public virtual int Compare (Object key1, Object key2) 
		{
			// Both arguments must be IJMap_Entry instances, or the casts throw
			// InvalidCastException.
			return Utils.Compare(masterComparer, ((IJMap_Entry) key1).GetKey(), ((IJMap_Entry) key2).GetKey());
		}
	}
	
	/*
	/// <summary>
	/// This class delegates all calls to its master sorted set, and does bound
	/// checking according to the from and two positions within the master
	/// set that it represents.
	/// </summary>
	*/
	internal class SubSetImpl : BaseSet, IJSortedSet 
	{
		/// <summary>
		/// A live view over a sorted master set with an inclusive lower bound and an exclusive
		/// upper bound. Membership and changes go through to master.
		/// </summary>
		private Object fromElm;
		private Object toElm;
		private bool hasFrom, hasTo;
		private IJSortedSet master;
		private IComparer comparer;
		
		/*
		/// <summary>
		/// Construct a SubSetImpl containing the argument.
		/// </summary>
		/// <param name="master">the master set.</param>
		/// <param name="fromElm">the start elm in the master set</param>
		/// <param name="toElm">the end elm in the master set</param>
		/// <param name="hasFrom">true if the set has a lowerbound.</param>
		/// <param name="hasTo">true if the set has an upperbound.</param>
		*/
		internal SubSetImpl (	IJSortedSet master,
								Object fromElm, Object toElm,
								bool hasFrom, bool hasTo) 
		{
			this.master = master;
			this.fromElm = fromElm;
			this.toElm = toElm;
			this.hasTo = hasTo;
			this.hasFrom = hasFrom;
			this.comparer = master.Comparator();
		}		
		
		/*
		/// <summary>
		/// Construct a SubSetImpl containing the argument.
		/// </summary>
		/// <param name="master">the master set.</param>
		/// <param name="fromElm">the start elm in the master set</param>
		/// <param name="toElm">the end elm in the master set</param>
		/// <param name="hasFrom">true if the set has a lowerbound.</param>
		/// <param name="hasTo">true if the set has an upperbound.</param>
		/// <param name="comparer">the comparer</param>
		*/
		/*default*/internal SubSetImpl(	IJSortedSet			master,
								IComparer			comparer,
								Object				fromElm,
								Object				toElm,
								bool				hasFrom,
								bool				hasTo) 
		{
			this.master = master;
			this.fromElm = fromElm;
			this.toElm = toElm;
			this.hasTo = hasTo;
			this.hasFrom = hasFrom;
			// This constructor takes the comparer from the caller instead of from master.
			// SubMapImpl needs this to compare entries by key.
			this.comparer = comparer;
		}
		
		
		/*
		/// <summary>
		/// Add the argumented object to the receiver if it is not already present.
		/// </summary>
		/// <param name="obj">the object to add.</param>
		/// <returns></returns>
		*/
		public override bool Add (Object obj) 
		{
			// An out-of-range Add throws, whereas an out-of-range Remove just returns false.
			if (!checkElm (obj))
				throw new ArgumentException ("Element is out of range");
			return master.Add (obj);
		}
	
		/*
		// <summary>
		// Remove all elements from the receiver.
		// </summary>
		*/
		public override void Clear () 
		{
			// Only elements the range iterator yields are removed. Master elements outside the
			// range are kept.
			IJIterator it = Iterator();
			while (it.HasNext()) 
			{
				it.Next();
				it.Remove();
			}
		}
		
		/*
		// <summary>
		// Answer the comparator. Ths may be the comparator of the master set.
		// </summary>
		// <returns>The comparator for this set. May be null.</returns>
		*/
		public IComparer Comparator()
		{
			return comparer;
		}
		
		/*
		// <summary>
		// Answer whether the receiver should contain the argument.
		// </summary>
		// <param name="obj">the potential element.</param>
		// <return>true if the argument is found in the receiver.</return>
		*/
		public override bool Contains (Object obj) 
		{
			// The range check runs first, so master is never consulted for an out-of-range
			// element.
			return checkElm (obj) && master.Contains (obj);
		}
		
		/*
		// <summary>
		// Answer the first item in the receiver.
		// </summary>
		// <returns>The first object in the set (sorted).</returns>
		// <exception cref="InvalidOperationException">if the set is empty.</exception>
		*/
		public virtual Object First () 
		{
			IJIterator it = Iterator ();
			if (!it.HasNext())
				throw new InvalidOperationException ("set is empty");
			return it.Next();
		}
		
		/*
		// <summary>
		// Answer a sorted set of the given range from the receiver, where the elements in the
		// new range start at the receivers element <em>immediately greater than or equal to</em>
		// the first elm argument. The new set includes elements from that range up to and
		// including the first element <em>immediately before</em> the second argument.
		// </summary>
		// <param name="toElm">the highest element in the range (exclusive).</param>
		// <return>A sorted set of the specified range.</return>
		// <exception cref="ArgumentException">If the &quot;to&quot; endpoint is not in range.</exception>
		*/
		public virtual IJSortedSet HeadSet (Object toElm) 
		{
			if (!checkElm (fromElm))
				throw new ArgumentException ("To element is out of range");
			
			return new SubSetImpl (
								this,
								null,
								toElm,
								false,
								true);
		}
		
		/*
		// <summary>
		// Answer an Iterator on the elements of the receiver. The elements
		// are iterated in order.
		// </summary>
		// <returns>An Iterator on the receiver's elements.</returns>
		*/
		public override IJIterator Iterator () 
		{
			// The iterator finds its first element as soon as it is created, not on the first
			// HasNext.
			return new SubSetImplIterator(this);
		}
		
		/*
		// <summary>
		// Answer the last item in the receiver.
		// </summary>
		// <returns>The last object in the set (sorted).</return>
		// <exception cref="InvalidOperationException">if the set is empty.</exception>
		*/
		public virtual Object Last () 
		{
			IJIterator it = Iterator ();
			if (!it.HasNext())
				throw new InvalidOperationException ("set is empty");
			
			Object retVal = null;
			while (it.HasNext())
				retVal = it.Next();
			return retVal;
		}
	
		/*
		// <summary>
		// Remove the element from the receiver if present.
		// </summary>
		// <param name="elm">the element to remove.</param>
		// <return>true if the specified element was found.</return>
		*/
		public override bool Remove (Object elm) 
		{
			if (!checkElm (elm))
				return false;
			return master.Remove (elm);
		}
		
		/*
		// <summary>
		// Answer the number of elements in the receiver.
		// </summary>
		// <returns>The number of elements.</returns>
		*/
		public override int Size () 
		{
			// Counts by walking the range, so the cost grows with the number of elements in range.
			IJIterator it = Iterator();
			int res = 0;
			while (it.HasNext()) {
				it.Next();
				++res;
			}
			return res;
		}
		
		/*
		// <summary>
		// Answer a sorted set of the given range from the receiver, where the instances
		// returned both fall between fromElm (inclusive) and toElm (exclusive).
		// </summary>
		// <param name="fromElm">The lower bound of the sub-range (inclusive).</param>
		// <param name="toElm">The upper bound of the sub-range (exclusive).</param>
		// <return>The sorted set of the specified range.</return>
		// <exception cref="ArgumentException">If either the &quot;from&quot; or 
		// &quot;to&quot; values
		// do not fall in the range of the SubSet.</exception>
		*/
		public virtual IJSortedSet SubSet (Object fromElm, Object toElm) 
		{
			if (!checkElm (fromElm))
				throw new ArgumentException ("From elm is out of range");
			if (!checkElm (toElm))
				throw new ArgumentException ("To elm is out of range");
			
			return new SubSetImpl (
								this,
								fromElm,
								toElm,
								true,
								true);
		}
		
		/*
		// <summary>
		// Answer a sorted set of the give range from the receiver, where the elements in the
		// new range start at the supplied argument <em>immediately greater than or equal
		// to</em> the receiver's element. The new set includes elements from that range up to and
		// including the last element in the receiver.
		// </summary>
		// <param name="fromElm">The lower bound of the sub-range (inclusive).</param>
		// <return>The sorted set of the specified range.</return>
		// <exception cref="ArgumentException">if fromElm is not within the range of the receiver.</exception>
		*/
		public virtual IJSortedSet TailSet (Object fromElm) 
		{
			if (!checkElm (fromElm))
				throw new ArgumentException ("From elm is out of range");
			return new SubSetImpl ((IJSortedSet) this, fromElm, null, true, false);
		}
		
		
		/*
		// <summary>
		// Answer whether the argument is inside the receiver's range.
		// </summary>
		// <param name="key">The element to check.</param>
		// <return>Whether the element is within the receiver's range.</return>
		*/
		private bool checkElm (Object elm) 
		{
			// The comparison order and bound rules are the same as SubMapImpl.checkKey.
			if(hasFrom && Utils.Compare(comparer, fromElm, elm) > 0)
				return false;
			if(hasTo && Utils.Compare(comparer, toElm, elm) <= 0)
				return false;
			return true;
		}
	
		/// <summary>
		/// Relies on master iterating in ascending comparer order. Elements below fromElm are
		/// skipped, and the first element at or above toElm ends iteration.
		/// </summary>
		internal class SubSetImplIterator : IJIterator 
		{
			private SubSetImpl subset;
			private IJIterator masterIter;
			private Object nextObject;
			private Object currentObject;
			// True when Next has returned currentObject but masterIter has not yet moved past it.
			private bool advancePending;
	 
			internal SubSetImplIterator(SubSetImpl set)
			{
				// Get the master set
				subset=set;

				// Set the next element to null
				nextObject=null;

				// Loop thru elements in the master set
				masterIter=set.master.Iterator();
				while(masterIter.HasNext())
				{
					nextObject=masterIter.Next();
					
					// This object is lower than our start point, look for the next one
					if (subset.hasFrom &&
						Utils.Compare(subset.comparer,subset.fromElm,nextObject) > 0)
					{
						nextObject=null;
						continue;
					}

					// See if this object overshoots the toElm mark
					if(subset.hasTo &&
						Utils.Compare(subset.comparer,subset.toElm,nextObject) <= 0)
						// Overshot, this subset has no next object
						nextObject=null;
					// The loop stops at the first element at or above fromElm, or sets null when
					// that element is already past toElm.
					break;
				}
			}

			public bool HasNext()
			{
				if (advancePending)
				{
					advancePending = false;
					// The lower bound is not rechecked here because master order is ascending.
					if (masterIter.HasNext())
					{
						nextObject=masterIter.Next();
						if(subset.hasTo && Utils.Compare(subset.comparer,subset.toElm,nextObject)<=0)
						{
							// Overshot, no next object
							nextObject=null;
						}
					}
					else
						nextObject=null;
				}
				// null is the end marker, so a null element in master ends iteration early.
				return ! (nextObject==null);
			}

			public object Next()
			{
				if (!HasNext())
				{
					throw new InvalidOperationException("Iterator past end");
				}
				
				currentObject = nextObject;
				advancePending = true;
		
				return currentObject;
			}

			public void Remove()
			{
				// Remove needs a preceding Next, and calling it twice in a row throws.
				if (currentObject == null)
					throw new InvalidOperationException("The iterator has no current member");
				if (advancePending)
					masterIter.Remove();
				else
				{
					// masterIter has already moved past currentObject; reposition it after removal.
					subset.master.Remove(currentObject);
					masterIter=subset.master.Iterator();
					if (nextObject != null)
						while (masterIter.HasNext() && masterIter.Next() != nextObject) ;
				}
				// Blank the current object (so we don't allow a second remove of the same item.
				currentObject=null;
			}
		}
	}
	
	/*
	// <summary>
	// Utilities class to house some commonly-used static methods
	// </summary>
	*/
	/*default*/internal class Utils 
	{
		/*
		// <summary>
		// Perform a compare using the provided comparer. If the comparer
		// is null, we'll perform a standard CompareTo.
		// </summary>
		*/
		public static int Compare(IComparer comparer, Object key1, Object key2) 
		{
			// With no comparer, key1 must implement IComparable, or the cast throws
			// InvalidCastException.
			if( comparer == null )
				return ((IComparable) key1).CompareTo(key2);
			else
				return comparer.Compare(key1, key2);
		}
			

	    /*
		// <summary>
		// Wrapping Enumerator around Iterator, to modernize the Properties object
		// </summary>
		*/
		internal class EnumerateIterator : IJEnumerator
		{
			/// <summary>
			/// Adapts an IJIterator to the IJEnumerator interface by passing every call straight
			/// through.
			/// </summary>
			private IJIterator iter;
			internal EnumerateIterator( IJIterator iter )
			{
				this.iter = iter;
			}
			public /*synchronized*/ virtual bool HasMoreElements()
			{
				return iter.HasNext();
			}

			public /*synchronized*/ virtual System.Object NextElement()
			{
				return iter.Next();
			}
		}

		/*
		// <summary>
		// Wraps an IEnumerator with an IJEnumerator 
		// </summary>
		*/
		/*package*/ internal class EnumeratorWrapper : IJEnumerator
		{
			private IEnumerator _theEnumerator;
			private bool _hasMore;

			/*
			// <summary>
			// Constructor.
			// </summary>
			// <param name="en">Enumerator to wrap.</param>
			*/
			internal EnumeratorWrapper(IEnumerator en)
			{
				_theEnumerator = en;
				// The wrapper primes the enumerator once so HasMoreElements can answer without
				// advancing. NextElement then reads Current before moving on.
				_hasMore = _theEnumerator.MoveNext();
			}

			/*
			// <summary>
			// Returns true if there is a next element, else otherwise.
			// </summary>
			// <returns>Boolean.</returns>
			*/
			public virtual bool HasMoreElements()
			{
				return _hasMore;
			}
		

			/*
			// <summary>
			// Gets the next element, if there is none throws an Exception.
			// </summary>
			// <returns>Element.</returns>
			*/
			public virtual Object NextElement()
			{
				Object retVal = _theEnumerator.Current;
				_hasMore = _theEnumerator.MoveNext();
				return retVal;
			}
		}

		/*
		// <summary>
		// Enumerates a string array as an IJEnumerator 
		// </summary>
		*/
		/*package*/ internal class StringArrayEnumerator : IJEnumerator
		{
			private string[] m_arr;
			private int m_index;

			/*
			// <summary>
			// Constructor.
			// </summary>
			// <param name="arr">Array to enumerate.</param>
			*/
			internal StringArrayEnumerator(string[] arr)
			{
				m_arr = arr;
				m_index = 0;
			}

			/*
			// <summary>
			// Returns true if there is a next element, else otherwise.
			// </summary>
			// <returns>Boolean.</returns>
			*/
			public virtual bool HasMoreElements()
			{
				// A null array behaves as an empty one.
				if ((m_arr != null) && (m_index < m_arr.Length))
				{
					return true;
				}
				return false;
			}
		

			/*
			// <summary>
			// Gets the next element, if there is none throws an Exception.
			// </summary>
			// <returns>Element.</returns>
			*/
			public virtual Object NextElement()
			{
				if ((m_arr == null) || (m_index >= m_arr.Length))
				{
					// Calling NextElement past the end throws instead of returning null.
					throw new InvalidOperationException();
				}
				// The post-increment returns the current element and then advances to the next.
				return m_arr[m_index++];
			}
		}
	}
}
