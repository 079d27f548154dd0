using System;


namespace BrileRix.Framework.Util
{
	/// <summary>
	/// Implements a set of object via a underlying hashtable interface. This provides
	/// a hashtable that via the implement of IJCollection. Currently we have not
	/// provided java2 versions of these hashtables.
	/// </summary>
	[System.Serializable]
	public class JHashSet : BaseMap.KeySetImpl 
	{
		/// <summary>
		/// Constructor for the JHashSet class sets the default size to a hasthable
		/// with initial capacity 37 and load factor 0.75.
		/// </summary>
		public JHashSet()
			:base (new JHashMap()) 
		{
		}
	    
		/// <summary>
		/// Contructor for the JHashSet class.
		/// </summary>
		///
		/// <param name="capacity">How many elements we intially reseve in our underlying 
		/// unstance</param>
		public JHashSet (int capacity) 
			:base (new JHashMap (capacity)) 
		{
		}
	    
		/// <summary>
		/// Initializes the JHashSet with initial capacity as specified and
		/// the specified load factor
		/// </summary>
		///
		/// <param name="capacity">The initial capacity of the HashSet</param>
		/// <param name="loadFactor">The load factor to use</param>
		public JHashSet (int capacity, float loadFactor) 
			:base (new JHashMap (capacity, loadFactor)) 
		{
		}

		/// <summary>
		/// Initializes a JHashSet with the elements from the given collection.
		/// </summary>
		///
		/// <param name="c">The collection to initialize from</param>
		public JHashSet(IJCollection c) 
			:base (new JHashMap (c.Size())) 
		{
			// Starts at the source's size, so a source of 0 elements falls back to the default
			// capacity of 37.
			IJIterator iterator = c.Iterator();
			while (iterator.HasNext())
				Add (iterator.Next());
		}

		/// <summary>
		/// Function to perform operations on the JHashSet class
		/// </summary>
		public override bool Add (Object o)
		{
			// Each element is stored as both key and value, so Put gives null only for a new
			// element.
			return (map.Put (o, o) == null);
		}
	    
		/// <summary>
		/// Function to perform operations on the JHashSet class
		/// </summary>
		public virtual Object Clone()
		{
			return new JHashSet (this);
		}
	}
}
