using System;


namespace BrileRix.Framework.Util
{	
	/// <summary>
	/// This class implement a hashtable, which maps keys to values. Any non-null object
	/// can be used as a key or as a value. To successfully store and retrieve objects
	/// from a hashtable, the objects used as keys must implement the Object.GetHashCode
	/// and Object.Equals methods.
	/// </summary>
	public class JHashtable : JDictionary, IJMap, System.ICloneable 
	{
		private JHashMap theMap;

		/// <summary>
		/// Constructs a new, empty hashtable with a default capacity 
		/// and load factor, which is 37 and 0.75.
		/// </summary>
		public JHashtable()
		{
			this.theMap = new JHashMap();
		}
	    
		/// <summary>
		/// Constructs a new hashtable with the same mappings as the given
		/// Map. The hashtable is created with an initial capacity
		/// </summary>
		/// <param name="map">The map from which elements are built</param>
		public JHashtable (IJMap map)
		{
			this.theMap = new JHashMap (map);
		}	
	    
		/// <summary>
		/// Constructs a new, empty hashtable with the specified
		/// initial capacity and default load factor.
		/// </summary>
		/// <param name="capacity">The initial maximum iteams in the set.</param>
		public JHashtable (int capacity)
		{
			this.theMap = new JHashMap (capacity);
		}
	    
		/// <summary>
		/// Constructs a new, empty hashtable with the specified initial
		/// capacity and the specified load factor.
		/// </summary>
		/// <param name="capacity">The maximum capacity of the hashtable.</param>
		/// <param name="loadFactor">The load factor associated with collection
		/// </param>
		public JHashtable (int capacity, float loadFactor)
		{
			this.theMap = new JHashMap (capacity, loadFactor);
		}

		/// <summary>
		/// Provides a getter for the inner map
		/// </summary>      
		protected IJMap GetMap()
		{
			return this.theMap;
		}

		/// <summary>
		/// Clears this hashtable so that it contains no keys.
		/// </summary>
		public virtual void Clear()
		{            
			// Locks on this table, so callers can also lock it to group several calls together.
			lock (this)
			{
				this.theMap.Clear();
			}
		}

		/// <summary>
		/// Creates a shallow copy (i.e.,the key and value references themselves
		/// are not copied)
		/// </summary>
		public virtual Object Clone() 
		{
			lock (this)
			{
				// The copy is built while the lock is held, so it matches one moment of the table.
				return new JHashtable (this.theMap);
			}
		}

		/// <summary>
		/// Tests if the specified object is a key in this hashtable.
		/// </summary>
		///
		/// <param name="key">Key to search for.</param>
		///
		/// <returns>
		/// True if and only if the specified key is in this hashtable,
		/// as determined by the equals method; false otherwise.
		/// </returns>
		/// <seealso cref="object.Equals"/>
		public virtual bool ContainsKey (Object key) 
		{
			lock (this)
			{
				return this.theMap.ContainsKey (key);
			}
		}

		/// <summary>
		/// Returns true. if and only if the given object is in the values
		/// of this dictionary
		/// </summary>
		///
		/// <param name="obj">The object to search for</param>
		public virtual bool ContainsValue (Object obj) 
		{
			lock (this)
			{
				return this.theMap.ContainsValue (obj);
			}
		}

		/// <summary>
		/// Tests if some key maps into the specified value in this hashtable. This
		/// operation is more expensive than the containsKey method.
		/// </summary>
		///
		/// <remarks>
		/// Note that this method is identical in functionality 
		/// to the containsValue method 
		/// (which is part of the Map interface in the collections framework).
		/// </remarks>
		public virtual bool Contains (Object obj) 
		{
			lock (this)
			{
				// Checks values, not keys, in the same way as the Java Hashtable.contains.
				return this.theMap.ContainsValue (obj);
			}
		}
    
		/// <summary>
		/// Returns an enumeration of the values in this hashtable.
		/// Use the Enumeration methods on the returned object to
		/// fetch the elements sequentially.
		/// </summary>
		public override IJEnumerator Elements()
		{
			lock (this)
			{
				// The enumeration is used outside the lock; it fails if the table changes while it
				// is being read.
				return JCollections.Enumeration (this.Values());
			}
		}

		/// <summary>
		/// Returns a Set view of the mappings contained in this Map
		/// </summary>
		public virtual IJSet EntrySet()
		{
			lock (this)
			{
				return this.theMap.EntrySet();
			}
		}

		/// <summary>
		/// Compares the specified Object with this Dictionary for equality,
		/// as per the definition in the Map interface.
		/// </summary>
		///
		/// <seealso cref="JHashtable.EntrySet"/>
		public override bool Equals (Object obj)
		{
			lock (this)
			{
				// Checks identity first, because the inner map does not see this wrapper as equal
				// to itself.
				return (this == obj) || (this.theMap.Equals (obj));
			}
		}

		/// <summary>
		/// Returns the value to which the specified key is mapped in this
		/// Map. If the key is not mapped to any value (including the case
		/// where the key is not present in the Map), null is returned.
		/// </summary>
		///
		/// <param name="key">The key whose associated value is to be returned</param>
		///
		/// <seealso cref="Map.Put"/>
		/// 
		/// <return>
		/// The value to which this map maps the specified key, or null if
		/// the map contains no mapping for this key.
		/// </return>
		public override Object Get (Object key) 
		{
			lock (this)
			{
				return this.theMap.Get (key);
			}
		}

		/// <summary>
		/// Returns the hash code for this Dictionary
		/// </summary>
		public override int GetHashCode() 
		{
			// The hash is taken from the contents, in the same way as Equals compares the map.
			lock (this)
			{
				return this.theMap.GetHashCode();
			}
		}

		/// <summary>
		/// Tests if this dictionary maps no keys to value.
		/// </summary>
		/// <seealso cref="Dictionary.SIZE"/>
		public override bool IsEmpty() 
		{
			lock (this)
			{
				return this.theMap.IsEmpty();
			}
		}

		/// <summary>
		/// Returns an enumeration of the keys in this hashtable.
		/// </summary>
		public override IJEnumerator Keys() 
		{
			lock (this)
			{
				return JCollections.Enumeration (this.KeySet());
			}
		}

		/// <summary>
		/// Returns a Set view of the keys contained in this Map
		/// </summary>
		public virtual IJSet KeySet()
		{
			lock (this)
			{
				return this.theMap.KeySet();
			}
		}

		/// <summary>
		/// Maps the specified key to the specified value in this hashtable.
		/// </summary>
		///
		/// <param name="key">The hashtable key.</param>
		/// <param name="val">The value.</param>
		///
		/// <seealso cref="Object.Equals"/>
		/// <seealso cref="Object.GetHashCode"/>
		/// <seealso cref="Dictionary.Get"/>
		///
		/// <returns>
		/// Previous value of the specified key in this hashtable, 
		/// or null if it did not have one.
		/// </returns>
		public override Object Put (Object key, Object val) 
		{
			lock (this)
			{
				return this.theMap.Put (key, val);
			}
		}
    
		/// <summary>
		/// Copies all of the elements from the given Map to the underlying hashtable.
		/// Any previously existing elements are overwriten.
		/// </summary>
		public virtual void PutAll (IJMap map)
		{
			lock (this)
			{
				this.theMap.PutAll (map);
			}
		}

		/// <summary>
		/// Removes the key (and its corresponding value) from this hashtable.
		/// </summary>
		///
		/// <param name="key">The key that needs to be removed.</param>
		///
		/// <returns>
		/// The value to which the key had been mapped in this hashtable,
		/// or null if the key did not have a mapping.
		/// </returns>
		public override Object Remove (Object key) 
		{
			lock (this)
			{
				return this.theMap.Remove (key);
			}
		}

		/// <summary>
		/// Returns the number of entries (distinct keys) in this hashtable.
		/// </summary>
		public override int Size() 
		{
			lock (this)
			{
				return this.theMap.Size();
			}
		}

		/// <summary>
		/// Returns a rendering of this Map as a String
		/// </summary>
		public override String ToString() 
		{
			lock (this)
			{
				return this.theMap.ToString();
			}
		}

		/// <summary>
		/// Returns a Collection view of the values contained in this Map
		/// </summary>
		public IJCollection Values() 
		{
			lock (this)
			{
				return this.theMap.Values();
			}
		}
	}
}
