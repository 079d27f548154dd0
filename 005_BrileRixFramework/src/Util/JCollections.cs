namespace BrileRix.Framework.Util 
{
	using System;
	using System.Collections;

	/// <summary>
	/// Collection utilities for our containers.  There is have 1-1 correspondence
	/// between the c# collections and there elemens methods in java.util.Collections and  
	/// java.util.Arrays.   This class only defines those methods for which there is
	/// no current c# support.
	/// </summary>
	public sealed class JCollections 
	{

		/// <summary>
		/// Private so the class cannot be instantiated; every member is static.
		/// </summary>
		private JCollections() {
		}

		/// <summary>
		/// Returns an Enumeration interface of the given collection.
		/// </summary>
		/// <param name="coll">The collection to get an iterator for</param>
		public static IJEnumerator Enumeration (IJCollection coll) 
		{
			// Wraps the iterator, so the enumeration walks the collection as it stands while it is
			// being read.
			return new Utils.EnumerateIterator (coll.Iterator());
		}

		/// <summary>
		/// Sort the given list into ascending order.
		/// </summary>
		/// <param name="list">The list to sort</param>
		public static void Sort (IJList list)
		{
			// A null comparer is passed through to Utils.Compare, which then has to order the
			// elements on its own.
			Sorter sorter = new Sorter (list, null);
			sorter.sort ();
		}

		/// <summary>
		/// Sort the given list into order specified by the a comparator
		/// </summary>
		/// <param name="list">The list to sort</param>
		/// <param name="comparer">A comporator of how to sort</param>
		public static void Sort (IJList list, IComparer comparer)
		{
			Sorter sorter = new Sorter (list, comparer);
			sorter.sort ();
		}

		/// <summary>
		/// Reverse the order of the elements in the given list.
		/// </summary>
		/// <param name="list">The list to reverse</param>
		public static void Reverse (IJList list)
		{
			// The tail iterator starts past the last element, so each Previous call steps one
			// place toward the middle.
			int maxIndex = list.Size();
			// Only half the elements are swapped; with an odd size the middle one stays put. For 5
			// elements the midpoint is 2, so indices 0 and 4, then 1 and 3, are swapped.
			int midpoint = maxIndex >> 1;
	    
			IJListIterator head = list.ListIterator();
			IJListIterator tail = list.ListIterator (maxIndex);

			// Each pass moves head forward and tail back by one, so they never cross before the
			// loop ends.
			for (int i = 0; i < midpoint; i++)
			{
				Object obj = head.Next();
				// Both Set calls act on the element each iterator last returned, so Next and
				// Previous must come before them.
				head.Set (tail.Previous());
				tail.Set (obj);
			}
		}  
		/// <summary>
		/// Create a unmodifiable view of a collection. 
		/// </summary>
		/// <param name="c">The collection to represent as unmodifiable</param>
		public static IJCollection UnmodifiableCollection (IJCollection c)
		{
			return new UnmodifiableCollectionImpl (c);
		}
	
		//----------------------------------------------------------------------
		// Methods related to Maps
	
		/// <summary>
		/// Return an unmodified view of the given map.	 Any modification
		/// methods on the map will throw a NotSupportedException
		/// </summary>
		/// <param name="map">The map to provide an unmodifiable interface to.</param>
		public static IJMap UnmodifiableMap (IJMap map) 
		{
			return new UnmodifiableMapImpl (map);
		}

		/// <summary>
		/// Return an unmodified view of the set.  Any modification
		/// methods will throw a NotSupportedException.
		/// </summary>
		/// <param name="set0">The set to provide an unmodified interface to.</param>
		public static IJSet UnmodifiableSet (IJSet set0) 
		{
			return new UnmodifiableSetImpl (set0);
		}
	
		/// <summary>
		/// Return a synchronized view of the given map.
		/// </summary>
		/// <param name="map">The map to synchronized</param>
		public static JHashMap Synchronize (JHashMap map)
		{
			// Returns a new locking wrapper; the caller has to use the returned map, because the
			// map passed in is not locked.
			return map.Synchronize();
		}
        
		//----------------------------------------------------------------------

		/// <summary>
		/// Sorter provided tight control over a mergesort of a list.
		/// </summary>
		private class Sorter {
            
			IJList list;
			IComparer comparer;
			Object[] arr;
			Object[] scratch;

			/// <summary>
			/// Sets the sorting parameters to that passed.
			/// </summary>
			/// <param name="list">The list to sort</param>
			/// <param name="comparer">The comparator to use</param>
			internal Sorter (IJList list, System.Collections.IComparer comparer) 
			{
				this.list = list;
				this.comparer = comparer;
			}
	    
			/// <summary>
			/// Implement a standard mergesort on the list.  We copy all the elements
			/// out of the list into an array sort and then write them back to the
			/// list.  This is done because we require 2 needing n accessess to be
			/// performed on eachh element while sorting when only one is required
			/// when the lists have been written back.
			/// </summary>
			internal void sort() 
			{
				// The size is read once; the array length and the write-back both assume the list
				// does not change during the sort.
				int size = list.Size();  
	      
				// Copy all the elements out of the list
				arr = list.ToArray (new Object [size]);
	      
				// Allocate scratch space used for merging
				scratch = new Object [size];
	      
				// Do the mergesort in the auxiliary array
				mergeSort (0, size-1);
	      
				// Copy the result back to the original list
				IJListIterator iter = list.ListIterator();
				// Each element is overwritten in place, so the list keeps its length and its own
				// list type.
				for (int i=0; iter.HasNext(); i++) 
				{
					iter.Next();
					iter.Set (arr[i]);
				}
			}

			/// <summary>
			/// Implement the classic mergesort by splitting the list in two and sorting them,
			/// then merging them together.
			/// </summary>
			/// <param name="start">Start of the list segament to sort</param>
			/// <param name="end">End of the list segment to sort</param>
			private void mergeSort (int start, int end) 
			{
				// Segments of zero or one element are already sorted; this also makes an empty
				// list (end is -1) do nothing.
				if (start < end) 
				{
					// For start 0 and end 4 the middle is 2, giving the halves 0..2 and 3..4.
					int middle = (start + end) / 2;

					mergeSort (start, middle);
					mergeSort (middle+1, end);
					merge (start, middle, end);
				}
			}

			/// <summary>
			/// Performs the merge in the merged sort in the arr array by merging 
			/// start..middle with middle..end using a comparator
			/// </summary>
			/// <param name="start">Start of the first subarray</param>
			/// <param name="middle">End of the first subarray and start of the 
			/// second - inclusive</param>
			/// <param name="end">The end of the second arry.</param>
			private void merge (int start, int middle, int end) 
			{
				// Merge scratch[start..middle] with scratch[middle+1..end] into arr
	      
				int size = end-start+1;
				// Only the range being merged is copied into scratch, so the merge can write arr
				// back over the same positions.
				Array.Copy (arr, start, scratch, start, size);
	      
				int p = start, q = middle+1;
				int j = start;
				while (true) 
				{
					// When the two are equal, the left element is taken first, so equal elements
					// keep their order and the sort is stable.
					int compare = Utils.Compare (comparer, scratch [p], scratch [q]);

					if (compare <= 0)
					{
						arr [j++] = scratch [p++];
						if (p > middle)
						{
							// Once the left run is used up, whatever remains of the right run is
							// already sorted and is copied as it is.
							Array.Copy (scratch, q, arr, j, end-j+1);
							break;
						}
					}
					else
					{
						arr [j++] = scratch [q++];
						if (q > end)
						{
							// Once the right run is used up, the rest of the left run is copied.
							// end-j+1 is exactly the number of left elements left over.
							Array.Copy (scratch, p, arr, j, end-j+1);
							break;
						}
					}
				}
			}
		}  
		//----------------------------------------------------------------------

		/// <summary>
		/// Provides a unmodifiable iterator using lazy evaluation
		/// </summary>
		private class UnmodifiableIteratorImpl : IJIterator {
			/// <summary>
			/// Reads go through to the wrapped iterator; only Remove is blocked.
			/// </summary>
			protected IJIterator iter;

			/// <summary>
			/// Initializes the unmodifiable iterator.
			/// </summary>
			internal UnmodifiableIteratorImpl (IJIterator theIter) 
			{
				iter = theIter;
			}
		    
			/// <summary>
			/// Test if the wrapped iterator has more elements.
			/// </summary>
			public bool HasNext() 
			{
				return iter.HasNext();
			}  

			/// <summary>
			/// Get the next element from the iterator.
			/// </summary>
			/// <remarks>@return The next element</remarks>
			public virtual Object Next() 
			{
				return iter.Next();
			}  

			/// <summary>
			/// Remove functionality is not supported as the collection is unmodifiable.  
			/// </summary>
			/// <exception cref="System.NotSupportedException">Always</exception>
			public void Remove() 
			{
				throw new System.NotSupportedException("Collection is not modifiable");
			}
		}
		//----------------------------------------------------------------------

		/// <summary>
		/// Provides an unmodifiable collection.  Any modfying operation will
		/// raise a NotSupportedException.
		/// </summary>
		private class UnmodifiableCollectionImpl : IJCollection 
		{
			protected IJCollection coll;

			/// <summary>
			/// Initialized the unmodifiable class
			/// </summary>
			internal UnmodifiableCollectionImpl (IJCollection theCollection) 
			{
				coll = theCollection;
			}

			/// <summary>
			/// Add is an unsupported operation as the collection is unmodifiable.
			/// </summary>
			/// <exception cref="System.NotSupportedException">Always</exception>
			public bool Add (Object o)
			{
				throw new System.NotSupportedException("Set is not modifiable");
			}  

			/// <summary>
			/// AddAll is an unsupported operation as the collection is unmodifiable.
			/// </summary>
			/// <exception cref="System.NotSupportedException">Always</exception>
			public bool AddAll (IJCollection c)
			{
				throw new System.NotSupportedException("Set is not modifiable");
			}  

			/// <summary>
			/// Clear is an unsupported operation as the collection is unmodifiable.
			/// </summary>
			/// <exception cref="System.NotSupportedException">Always</exception>
			public void Clear ()
			{
				throw new System.NotSupportedException("Set is not modifiable");
			} 

			/// <summary>
			/// Determines if the underlying collection contains the given object.
			/// </summary>
			public bool Contains (Object o)
			{
				return coll.Contains (o); 
			} 

			/// <summary>
			/// Determines if the underlying collection contains a given collection.
			/// </summary>
			public bool ContainsAll (IJCollection c)
			{
				return coll.ContainsAll (c); 
			}

			/// <summary>
			/// A tests to determine if the given collection is empty.
			/// </summary>
			public bool IsEmpty ()
			{
				return coll.IsEmpty ();
			}

			/// <summary>
			/// Gets an iterator to this collection.
			/// </summary>
			/// <returns>
			/// An iterator to this collection
			/// </returns>
			public virtual IJIterator Iterator ()
			{
				// The iterator is wrapped too, so Remove cannot be called through it.
				return new UnmodifiableIteratorImpl (coll.Iterator());
			}  

			/// <summary>
			/// Remove is an unsupported operation as the collection is unmodifiable.
			/// </summary>
			/// <exception cref="System.NotSupportedException">Always</exception>
			public bool Remove (Object o)
			{
				throw new System.NotSupportedException("Set is not modifiable");
			}  

			/// <summary>
			/// RemoveAll is an unsupported operation as the collection is
			/// unmodifiable.
			/// </summary>
			/// <exception cref="System.NotSupportedException">Always</exception>
			public bool RemoveAll (IJCollection c)
			{
				throw new System.NotSupportedException("Set is not modifiable");
			}  

			/// <summary>
			/// RetainAll is an unsupported operation as the collection is unmodifiable.
			/// </summary>
			/// <exception cref="System.NotSupportedException">Always</exception>
			public bool RetainAll (IJCollection c)
			{
				throw new System.NotSupportedException("Set is not modifiable");
			}  
	
			public int Size()
			{
				return coll.Size();
			}  

			//------------------------------------------------------------------
			// These are defined as virtual as they are not immediatly applicable
			// to the underlying collection class but rather must be resolved
			// at a subclass of UnmodifiableCollectionImpl.  In essence they
			// mimic the behaviour of default functions.
			/// <summary>
			/// A shim defined to call the underlying collection class.
			/// </summary>
			/// <remarks>
			/// This function is also defined as virtual.
			/// </remarks>
			public virtual Object[] ToArray()
			{
				return coll.ToArray();
			}  

			/// <summary>
			/// A shim defined to call the underlying collection class.
			/// </summary>
			/// <remarks>
			/// This function is also defined as virtual.
			/// </remarks>
			public virtual Object[] ToArray (Object[] target)
			{
				return coll.ToArray (target);
			}  
	    
			/// <summary>
			/// Convert our unmonofiable collection to a string by calling the
			/// underlying collection to string method.
			/// </summary>
			public override String ToString()
			{
				return coll.ToString();
			}        
		}
		//----------------------------------------------------------------------
		private class UnmodifiableSetImpl : UnmodifiableCollectionImpl, IJSet 
		{
			/// <summary>
			/// The same object as coll, kept with its set type so subclasses can use set members
			/// such as Iterator.
			/// </summary>
			protected IJSet set0; 

			internal UnmodifiableSetImpl (IJSet theSet) 
				:base (theSet)
			{
				set0 = theSet;
			}
	 
			/// <summary>
			/// Equality and hash code go to the wrapped set, so the view compares equal to its
			/// source.
			/// </summary>
			public override bool Equals (Object o)
			{
				return set0.Equals (o);
			}
	    
			public override int GetHashCode ()
			{
				return set0.GetHashCode();
			}
		}

		/// <summary>
		/// Provides an unmordfiable view for a given map.  All modification methods
		/// will raise NotSupportedException
		/// </summary>
		private class UnmodifiableMapImpl : IJMap 
		{
			private IJMap map;
			/// <summary>
			/// Created on first use and then reused, so repeated calls return the same view object.
			/// </summary>
			private IJSet keySet = null;
			private IJCollection values = null;

			internal UnmodifiableMapImpl (IJMap theMap) 
			{
				map = theMap;
			}
			
			public void Clear() 
			{
				throw new System.NotSupportedException("Map is not modifiable.");
			}
		    
			public bool ContainsKey (Object o) 
			{
				return map.ContainsKey (o);
			}
	    
			public bool ContainsValue (Object o) 
			{
				return map.ContainsValue (o);
			}
	    
			public IJSet EntrySet() 
			{
				// A new wrapper on each call; each entry it hands out is wrapped as well, so
				// SetValue cannot change the map.
				return new UnmodifiableEntrySetImpl (map.EntrySet());
			}
	    
			public override bool Equals (Object o) 
			{
				// Equals goes to the wrapped map, so this view equals its source, but the source's
				// Equals may not treat the wrapper as equal.
				return map.Equals (o);
			}
	    
			public Object Get (Object key) 
			{
				return map.Get (key);
			}
	    
			public override int GetHashCode() 
			{
				return map.GetHashCode();
			}
	    
			
			public bool IsEmpty() 
			{
				return map.IsEmpty();
			}
	    
			public IJSet KeySet() 
			{
				if (keySet == null)
					keySet = new UnmodifiableSetImpl (map.KeySet());
	      
				return keySet;
			}
	    
			public Object Put (Object key, Object value) 
			{
				throw new System.NotSupportedException("Map is not modifiable.");
			}
	    
			public void PutAll (IJMap source) 
			{
				throw new System.NotSupportedException("Map is not modifiable.");
			}

			public Object Remove (Object key) 
			{
				throw new System.NotSupportedException("Map is not modifiable.");
			}
	    
			public int Size() 
			{
				return map.Size();
			}
	    
			public override String ToString() 
			{
				return map.ToString();
			}
	    
			public IJCollection Values() 
			{
				if (values == null)
					values = new UnmodifiableCollectionImpl (map.Values());
	      
				return values;
			}
		}  
		//----------------------------------------------------------------------

		/// <summary>
		/// Provides an unmodifiable set of Map.Entries.
		/// </summary>
		private class UnmodifiableEntrySetImpl : UnmodifiableSetImpl 
		{
			internal UnmodifiableEntrySetImpl (IJSet theSet) 
				:base (theSet)
			{
			}
	
			public override IJIterator Iterator() 
			{
				// Iterates over the raw set, but each entry is wrapped as it is returned.
				return new UnmodifiableEntrySetIteratorImpl (set0.Iterator());
			}
	    
			public override Object[] ToArray() 
			{
				// Every element is wrapped again, so no raw entry ever leaves through the array.
				Object[] array = base.ToArray();
	      
				Object[] array2 = new Object [array.Length];
	      
				for (int i=0; i < array.Length; i++) 
				{
					array2[i] = new UnmodifiableEntryImpl ((IJMap_Entry)array[i]);
				}
	      
				return array2;
			}

			
			public override Object[] ToArray (Object[] inArray)
			{
				// The copy is handed to the base call so the raw entries never touch the caller's
				// array; the caller's array gets only wrapped entries.
				Object[] inArr1 = (object[])inArray.Clone();
				Object[] array  = base.ToArray (inArr1);
	      
				// If the copy was big enough and came back as the result, the wrapped entries go
				// into the caller's array; otherwise the newly allocated array is used.
				Object[] array2 = ( (array == inArr1) ? inArray : array);
	      
				int size = Size();
				for (int i=0; i < size; i++) 
				{
					array2[i] = new UnmodifiableEntryImpl ((IJMap_Entry)array [i]);
				}
	      
				// When the array is longer than the set, the slot right after the last entry is
				// set to null to mark the end, in the same way as the Java toArray.
				if (size < array2.Length)
					array2[size] = null;
	      
				return array2;
			}
		}  
		//----------------------------------------------------------------------

		/// <summary>
		/// An iterator across a unmodifiable set of map entries.
		/// </summary>
		private class UnmodifiableEntrySetIteratorImpl : UnmodifiableIteratorImpl
		{
			internal UnmodifiableEntrySetIteratorImpl (IJIterator iter)
				:base (iter)
			{
			}
	    
			public override Object Next()
			{
				Object next = base.Next();
				// Wrapping every entry stops callers from reaching SetValue on the map's own
				// entry.
				return new UnmodifiableEntryImpl ((IJMap_Entry)next);
			}
		}

		/// <summary>
		/// An unmodifiable backing entry for UnmodifiableSetImpl.
		/// </summary>
		private class UnmodifiableEntryImpl : IJMap_Entry 
		{
			private IJMap_Entry entry;

			internal UnmodifiableEntryImpl (IJMap_Entry theEntry) 
			{
				entry = theEntry;
			}
			public override bool Equals (Object o) 
			{
				return entry.Equals (o);
			}
	    
			public override int GetHashCode() 
			{
				return entry.GetHashCode();
			}
	    
			public Object GetKey() 
			{
				return entry.GetKey();
			}
	    
			public Object GetValue() 
			{
				return entry.GetValue();
			}
	    
			public Object SetValue (Object value) 
			{
				// Changing an entry would change the map underneath, so it is always refused.
				throw new System.NotSupportedException("Entry is not modifiable.");
			}
	    
			public override String ToString() 
			{
				return entry.ToString();
			}
		}
	}
}
