using System;
using BrileRix.Framework.Lang;   // for enumeration

namespace BrileRix.Framework.Util
{
	/// <summary>
	/// Represents an object-based array containing a variable number of
	/// objects. Applications can increase the capacity of an Vector instance as
	/// needed.
	/// </summary>
	public class JVector : BaseList, ICloneable
	{

		private JArrayList alist;
   
		/// <summary>
		/// Constructs a new Vector using the default capacity.
		/// </summary>
		public JVector() 
		{
			alist = new JArrayList();
		}

		/// <summary>
		/// Constructs a new Vector using capacity as the initial capacity.
		/// </summary>
		/// <param name="capacity">initial capacity of new Vector</param>
		public JVector(int capacity) 
		{
			alist = new JArrayList(capacity);
		}
  
		/// <summary>
		/// Constructs a new Vector using capacity as the initial capacity. The
		/// increment is accepted for compatibility but not used.
		/// </summary>
		/// <param name="capacity">capacity of the Vector</param>
		/// <param name="increment">growth rate</param>
		public JVector(int capacity, int increment) 
		{
			alist = new JArrayList(capacity);
		}

		/// <summary>
		/// Constructs a new Vector instance containing the elements of
		/// collection.
		/// </summary>
		/// <param name="c">collection to place in new Vector</param>
		public JVector(IJCollection c) 
		{
			alist = new JArrayList(c);
		}

		/// <summary>
		/// Adds object to this Vector
		/// </summary>
		/// <param name="obj">Object to be added</param>
		/// <returns>Always true</returns>
		public override bool Add(Object obj) 
		{ lock (this)
		  {
		    return alist.Add(obj);
		}}


		/// <summary>
		/// Adds object to position index
		/// </summary>
		/// <param name="index">Index of insertion</param>
		/// <param name="obj">Object to be inserted</param>
		public override void Add(int index, Object obj) 
		{ lock (this)
		  {
		    alist.Add(index, obj);
		}}


		/// <summary>
		/// Adds all of the elements in the specified collection to this Vector 
		/// </summary>
		/// <param name="c">Collection containing elements to be added to this Vector</param>
		/// <returns>True if there were elements added</returns>
		public override bool AddAll(IJCollection c) 
		{ lock (this)
		  {
		    return alist.AddAll(c);
		}}


		/// <summary>
		/// Adds all of the elements in the specified Collection at the 
		/// specified index.
		/// </summary>
		/// <param name="index">index of insertion</param>
		/// <param name="c">collection containing elements to be added</param>
		/// <returns>true if there were elements added</returns>
		public override bool AddAll(int index, IJCollection c) 
		{ lock (this)
		  {
		    return alist.AddAll(index, c);
		}}


		/// <summary>
		/// Adds object to the end of this Vector.
		/// </summary>
		/// <param name="obj">The object to add to the vector</param>
		public virtual void AddElement(Object obj) 
		{
			Add(obj);
		}

		/// <summary>
		/// Returns the capactiy of this Vector.
		/// </summary>
		/// <returns>capacity of the Vector</returns>
		public virtual int Capacity() 
		{ 
		    // Not taken under the lock.
		    return alist.getCapacity(); 
		}

		/// <summary>
		/// Clears this Vector so that it contains 0 elements.
		/// </summary>
		public override void Clear() 
		{ lock (this)
		  { 
		    alist.Clear();
		}}

		/// <summary>
		/// Returns a new Vector with the same elements, size, and capacity as
		/// this Vector.
		/// </summary>
		public virtual Object Clone() 
		{ 
		    // Size() locks separately, and the list made here is replaced below by a copy of this
		    // vector's list.
		    JVector newVect = new JVector(Size());
		    lock (this)
		      { 
		        newVect.alist = (JArrayList) alist.Clone();
		        return newVect;
		}}


		/// <summary>
		/// Searches this Vector for the specified Object.
		/// </summary>
		/// <param name="elm">Object to look for</param>
		/// <returns>True if object is in vector</returns>
		public override bool Contains(Object elm) 
		{ lock (this)
		  {
		    return alist.Contains(elm);
		}}


		/// <summary>
		/// Searches this Vector for the all of the specified Collection.
		/// </summary>
		/// <param name="c">Collection to look for</param>
		/// <returns>True if all the elements in the collection are in the vector</returns>
		public override bool ContainsAll(IJCollection c) 
		{ lock (this)
		  { 
		    return alist.ContainsAll(c);
		}}


		/// <summary>
		/// Copies the contents of this Vector into the provided array.
		/// </summary>
		/// <param name="arr">array to store objects from this vector</param>
		public virtual void CopyInto(Object[] arr) 
		{ lock (this)
		  {
		    // Fails with IndexOutOfRangeException when the array is shorter than the vector.
		    if (alist.Size() > arr.Length)
		        throw new IndexOutOfRangeException("array too small");
			ToArray(arr);
		}}


		/// <summary>
		/// Returns the object at the specified index. Also accessible by Get().
		/// </summary>
		/// <param name="index">Index of object to return</param>
		/// <returns>The object at index</returns>
		public virtual Object ElementAt(int index) 
		{ 
		    return Get(index);
		}


		/// <summary>
		/// Returns an Enumeration of this Vector. The returned Enumeration is not synchronized.
		/// </summary>
		/// <returns>An enumeration of the objects contained in this vector</returns>
		public virtual IJEnumerator Elements() 
		{ 
		    // The enumerator locks per call only. Elements added or removed between calls shift
		    // what it returns next.
		    return new Enumerator(this);
		}

		/// <summary>
		/// Ensures that this Vector has capacity at least to equal 
		/// the supplied argument.
		/// </summary>
		/// <param name="capacity">the capacity to ensure that this Vector has</param>
		public virtual void EnsureCapacity(int capacity) 
		{ lock (this) 
		  {
		    alist.EnsureCapacity(capacity);
		}}


		/// <summary>
		/// Returns the object at the specified index.
		/// </summary>
		/// <param name="index">Index of the object to be returned</param>
		/// <returns>The object at index</returns>
		public override Object Get(int index) 
		{ lock (this)
		  {
		    return alist.Get(index);
		}} // end Get


		/// <summary>
		/// Compares the elements of this Vector with the given object.
		/// </summary>
		/// <param name="o">The object to compare with</param>
		/// <returns>True if the object is equal to this Vector's list</returns>
		public override bool Equals(Object o) 
		{ lock (this)
		  { 
			return alist.Equals(o); 
		}}


		/// <summary>
		/// Computes and returns the hashcode for this List. Same procedure as used
		/// at the API for java.util.List
		/// </summary>
		/// <returns>The hashcode value.</returns>
		public override int GetHashCode() 
		{ lock (this)
		  {
			return alist.GetHashCode();
		}} // end GetHashCode


		/// <summary>
		/// Returns the integer index of the element in this vector that
		/// matches elm.
		/// </summary>
		/// <param name="elm">Object to find</param>
		/// <returns>The integer index</returns>
		public override int IndexOf(Object elm) 
		{ lock (this)
		  {
		    return alist.IndexOf(elm);
		}}


		/// <summary>
		/// Returns the integer index of the element in this vector that
		/// matches elm, searching forward from index.
		/// </summary>
		/// <param name="elm">Object to find</param>
		/// <param name="index">search starting position</param>
		/// <returns>index of the object, or -1 if not found</returns>
		public virtual int IndexOf(Object elm, int index) 
		{ 
		    // A negative start throws, but a start at or past the end returns -1.
		    if (index < 0)
                throw new IndexOutOfRangeException("invalid index "+index);
            int i,relInd;

            lock (this)
              { i = alist.Size();
                if (index >= i)
                    return -1;
                // Searches a view from index on and shifts the hit back. For example, size 5,
                // start 2, element at 3: the view finds it at 1, and 1 + 2 = 3.
                relInd = alist.SubList(index, i).IndexOf(elm);
                return relInd < 0 ? relInd : relInd + index;
		}}


		/// <summary>
		/// Inserts an object at the specified index.
		/// </summary>
		/// <param name="obj">The object to be inserted in the Vector</param>
		/// <param name="index">Index of insertion</param>
		public virtual void InsertElementAt(Object obj, int index) 
		{
			Add(index, obj);
		}

		
		/// <summary>
		/// Answers if this List has no elements, a size of zero.
		/// </summary>
		/// <returns>True if this Vector has no elements</returns>
		public override bool IsEmpty() 
		{ lock (this)
		  { 
		    return alist.IsEmpty();
		}}


		/// <summary>
		/// Returns an Iterator on the elements of this Vector.
		/// </summary>
		/// <returns>An Iterator on the elements of this Vector.</returns>
		public override IJIterator Iterator() 
		{ lock (this)
		  { 
		    // Only creating the iterator is locked. Iterating it is not guarded by this vector's
		    // lock.
		    return alist.Iterator();
		}}  // end Iterator


		/// <summary>
		/// Returns the last element of the vector.
		/// </summary>
		/// <returns>The last element in this vector</returns>
		public virtual Object LastElement() 
		{ 
		    int sizeOfElms;
            lock (this)
              {
                sizeOfElms = alist.Size();
                // An empty vector throws InvalidOperationException instead of returning null.
                if (sizeOfElms == 0)
                    throw new InvalidOperationException();
                return alist.Get(sizeOfElms - 1);
            }
		}


		/// <summary>
		/// Searches in this Vector for the index of the object.
		/// </summary>
		/// <param name="elm">The Object to search for</param>
		/// <returns>The last index of the Object</returns>
		public override int LastIndexOf(Object elm) 
		{ lock (this)
		  {
            return alist.LastIndexOf(elm);
		}}


		/// <summary>
		/// Searches this vector for the index of the object, searching
		/// backwards from the specified index.
		/// </summary>
		/// <param name="elm">Object to search for</param>
		/// <param name="index">search starting position</param>
		/// <returns>Last index of the object, or -1 if index is negative</returns>
		public virtual int LastIndexOf(Object elm, int index) 
		{ 
		    // A negative start returns -1, while a start at or past the end throws.
		    if (index < 0) 
                return -1;
            int size;
            lock (this)
              { size = alist.Size();
                if (index >= size)
                    throw new IndexOutOfRangeException("invalid index "+ index);
                // The view covers indices 0 through index inclusive. For example, index 3 gives
                // SubList(0, 4).
                return alist.SubList(0, index + 1).LastIndexOf(elm);
		}}


		/// <summary>
		/// Returns a ListIterator on the elements of the List 
		/// </summary>
		public override IJListIterator ListIterator() 
		{ lock (this)
		  { 
			// The iterator is handed out after the lock is released, so traversal is
			// unsynchronised.
			return(alist.ListIterator());
		}}


		/// <summary>
		/// Returns a ListIterator on the elements of the List, starting
		/// at the specified index.
		/// </summary>
		/// <param name="index">Start index of iterator</param>
		public override IJListIterator ListIterator(int index) 
		{ lock (this)
		  { 
		    return(alist.ListIterator(index));
		}}


		/// <summary>
		/// Removes the Object at the specified position.
		/// </summary>
		/// <param name="index">The index of the Object to remove</param>
		/// <returns>The Object removed</returns>
		public override Object Remove(int index) 
		{ lock (this)
		  { 
		    return alist.Remove(index);
		}}


		/// <summary>
		/// Removes the first occurance of the Object from the vector.
		/// </summary>
		/// <param name="o">The Object to remove</param>
		public override bool Remove(Object o) 
		{ lock (this)
		  { 
		    return alist.Remove(o);
		}}


		/// <summary>
		/// Removes each element in the specific Collection from this Vector.
		/// </summary>
		/// <param name="c">The Collection containing elements to remove</param>
		public override bool RemoveAll(IJCollection c) 
		{ lock (this)
		  { 
		    return alist.RemoveAll(c);
		}}


		/// <summary>
		/// Sets the size of this Vector to be zero.
		/// </summary>
		public virtual void RemoveAllElements() 
        {
		    Clear();
		}


		/// <summary>
		/// Removes the first occurence of o in this vector.
		/// </summary>
		/// <param name="o">The object to remove from the vector</param>
		/// <returns>True if object was removed from Vector, false if not in Vector</returns>
		public virtual bool RemoveElement(Object o) 
		{ 
            return Remove(o);
		}


		/// <summary>
		/// Removes the object at the given index in the array.
		/// </summary>
		/// <param name="i">The index of the object to remove</param>
		public virtual void RemoveElementAt(int i) 
        {
		    Remove(i);
		}


		/// <summary>
		/// Removes the complement of the supplied argument from this Vector.
		/// </summary>
		/// <param name="c">The Collection to be retained in this Vector</param>
		/// <returns>true if this Vector was changed, false otherwise</returns>
		public override bool RetainAll(IJCollection c) 
		{ lock (this)
		  { 
		    return alist.RetainAll(c);
		}}


		/// <summary>
		/// Replaces the element at the specified position in this Vector 
		/// with the supplied object.
		/// </summary>
		/// <param name="index">The index at which to put the specified object</param>
		/// <param name="val">The object to add</param>
		/// <returns>The previous object that was at index</returns>
		public override Object Set(int index, Object val) 
		{ lock (this)
		  { 
		    return alist.Set(index, val);
		}}


		/// <summary>
		/// Sets element in the Vector. 
		/// </summary>
		/// <param name="val">the object</param>
		/// <param name="index">the index to set the new object at</param>
		/// <returns>the old element at index</returns>
		public virtual Object SetElementAt(Object val, int index) 
        {
		    return Set(index, val);
		}


		/// <summary>
		/// Sets the size of this Vector to the desired size. If the desired
		/// size is smaller, elements are truncated, if larger, then the array
		/// is padded with null values. 
		/// </summary>
		/// <param name="size">The desired size of the vector</param>
		public virtual void SetSize(int size) 
		{
           // Negative sizes throw IndexOutOfRangeException.
           if (size < 0)
              throw new IndexOutOfRangeException("invalid size "+size);
          int listSize;
          IJList subl;
          int diff;
          
          lock (this)
          { listSize = alist.Size();
            // Shrinks by clearing a view of the tail. For example, size 5 to 2 removes indices 2
            // to 4.
            if (listSize > size)
              { subl = alist.SubList(size, listSize);
                subl.Clear();
               }
            else
              { diff = size - listSize;
                for (; diff > 0; diff--)
                   alist.Add(null);
                }
        }}


		/// <summary>
		/// Returns the number of elements in this Vector.
		/// </summary>
		/// <returns>The number of elements in the Vector</returns>
		public override int Size() 
		{ lock (this)
		  { 
		    return alist.Size();
        }}


		/// <summary>
		/// Returns a view of the part of this Vector between the given indices.
		/// </summary>
		/// <param name="fromIndex">The lower bound index inclusive</param>
		/// <param name="toIndex">The upper bound index exclusive </param>
		/// <returns>The List holding the requested part of the vector</returns>
		public override IJList SubList(int fromIndex, int toIndex) 
		{ lock (this)
		  { 
			// The returned view is used later without this vector's lock.
			return(alist.SubList(fromIndex, toIndex));
		}}

		
		/// <summary>
		/// Returns the Vector as an array
		/// </summary>
		/// <param name="arr">Array to store objects in</param>
		/// <returns>The object array filled with the Vector's objects</returns>
		public override Object[] ToArray(Object[] arr)	
		{ lock (this)
		  { 
		    return alist.ToArray(arr);
		}}


		/// <summary>
		/// Returns the Vector as an array
		/// </summary>
		/// <returns>The object array filled with the Vector's objects</returns>
		public override Object[] ToArray() 
		{ lock (this)
		  { 
		    return alist.ToArray();
		}}


		/// <summary>
		/// Returns this vector as a string
		/// </summary>
		/// <returns>Returns this vector as a string</returns>
		public override string ToString() 
		{ lock (this)
		  { 
		    return alist.ToString();
		}}  // end ToString


		/// <summary>
		/// Alter the capacity of this vector so that capacity==size.
		/// </summary>
		public virtual void TrimToSize() 
		{ lock (this)
		  {
		    alist.TrimToSize();
		}}

	} // end Vector class

	/// <summary>
	/// This internal class allows a Vector to be enumerated like the Java vector
	/// implementation so it can be passed around by user.
	/// </summary>
	internal class Enumerator : IJEnumerator 
	{
		private JVector vector;
		private int index;

		/// <summary>
		/// Set the vector to a specific vector to enumerate.
		/// </summary>
		/// <param name="v">Vector to enumerate</param>
		internal Enumerator(JVector v) 
		{
			vector = v;
			index = 0;
		}

		/// <summary>
		/// Returns if this enumeration has more elements.
		/// </summary>
		/// <returns>True if theve are more elements in the enumeration</returns>
		public bool HasMoreElements() 
		{ 
			// Reads the current size on every call, so elements added during enumeration are
			// included.
			return index < vector.Size();
		}  // end HasMoreElements


		/// <summary>
		/// Returns the next object in this enumeration.
		/// </summary>
		/// <returns>Object in the vector</returns>
		public object NextElement() 
		{
			try 
			{
				// The index advances only after a successful Get, so a failed call can be retried.
				Object o = vector.Get(index);
				index++;
				return o;
			}
			catch(IndexOutOfRangeException ioobe) 
			{
				// Keeps only the message of the original exception.
				throw new InvalidOperationException(ioobe.Message);
			}
		}  // end NextElement

	}  // end inner class

}
