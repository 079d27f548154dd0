namespace BrileRix.Framework.Util
{
	using System;
	using System.Collections;

	/// <summary>
	/// Hashtable offers better control over underlying part of a map and meaningful
	/// inheritence as unlike C#, in java, once a data-structure is created then it
	/// is not extended, only used.
	/// </summary>
	[System.Serializable]
	public class JHashMap : BaseMap, System.ICloneable 
	{
		/// <summary>
		/// Used when capacity is 0 and as the default size. At a load factor of 0.75 the first
		/// rehash comes when the 28th entry is added, since (int)(0.75*37) is 27.
		/// </summary>
		private const int INIT_CAPACITY = 37;
		private const float LOAD_FACTOR = 0.75f;
	
		private Entries entrySet;

		/// <summary>
		/// Initializes the hashtable with initialCapacity and loadFactor as
		/// parameters.
		/// </summary>
		///
		/// <param name="capacity">The initial capacity of the hashtable</param>
		/// <param name="loadFactor">
		/// The ratio of elements to buckets that triggers rehashing.
		/// </param>
		public JHashMap (int capacity, float loadFactor) 
		{
			if (capacity < 0) 
			{
				throw new System.ArgumentException ("Invalid capacity: " + 
					capacity);
			}
	      
			// Capacity 0 becomes the default, so the bucket array is never empty and Bucket never
			// divides by zero.
			if (capacity == 0) 
				capacity = INIT_CAPACITY;
			
			if (loadFactor <= 0.0f) 
			{
				throw new System.ArgumentException ("Invalid load factor: " + 
					loadFactor);
			}

			entrySet = new Entries (capacity, loadFactor);
		} 

		/// <summary>
		/// Initializes the hashtable with initialCapacity 37 and loadFactor 0.75.
		/// </summary>
		public JHashMap()
			:this (INIT_CAPACITY, LOAD_FACTOR) 
		{
		}
	        
		/// <summary>
		/// Initializes the hashtable with the given capacity and a loadFactor of .75
		/// </summary>
		/// 
		/// <param name="capacity">The initial capacity of the table</param>
		public JHashMap (int capacity)
			:this (capacity, LOAD_FACTOR)
		{
		}

		/// <summary>
		/// Initializes the hashtable with the given map.
		/// </summary>
		/// <param name="map">The map to initialzie the values from</param>
		public JHashMap (IJMap map)
			:this (map.Size())
		{
			IJIterator iter = map.EntrySet().Iterator();
			while (iter.HasNext())
			{
				IJMap_Entry entry = (IJMap_Entry)iter.Next();
				Put (entry.GetKey(), entry.GetValue());
			}
		}


		//------------------------------------------------------------------------
		// Class Functions
		//
	    
		/// <summary>
		/// Create a wrapper for a hashtable that will produce a syhcnronized
		/// view of the underlying data structure.
		/// </summary>
		/// <returns>A syhcnhronized view of the hashtable</returns>
		public JHashMap Synchronize()
		{
			// The wrapper locks on this map, so code that calls the map directly is not part of
			// the locking.
			return new JHashMapSync (this);
		}
	
		//------------------------------------------------------------------------
		// Map Functions
	    
		/// <summary>
		/// Clears all the data in the underlyinh datastructure.
		/// </summary>
		public override void Clear()
		{
			entrySet.Clear();
		}
	    
		//	extended from object
		public virtual Object Clone() 
		{
			// Copies the mappings; the keys and values themselves are shared, not copied.
			return new JHashMap (this);
		}
	    
		/// <summary>
		/// Determines if a given key has an entry in the underlying map.
		/// </summary>
		/// <param name="key">The key to query for</param>   
		/// <returns>
		/// True if their is an entry for the given key in the data-structure
		/// </returns>
		public override bool ContainsKey (Object key)
		{
			return entrySet.ContainsKey (key);
		}
	    
		/// <summary>
		/// Get a view of all the Entries in the map.
		/// </summary>
		public override IJSet EntrySet()
		{  
			// The live entry set is returned, so changes made through it change the map.
			return entrySet;
		}
	    
		/// <summary>
		/// Returns the value of a key in the map
		/// </summary>
		///
		/// <param name="key">the key to lookup</param>
		public override Object Get (Object key)
		{
			return entrySet.GetValue (key);
		}
	    
		/// <summary>
		/// Insert a given key and value into the underling map.
		/// </summary>
		///
		/// <param name="key">The key to insert</param>
		/// <param name="val">The value to insert</param>
		/// <returns>
		/// The value previously mapped to the key, or null if the key had
		/// no mapping.
		/// </returns>
		public override Object Put (Object key, Object val)
		{
			return entrySet.PutMapping (key, val);
		}
	    
		/// <summary>
		/// Removes a value from a hashtable
		/// </summary>
		///
		/// <param name="key">The key of the key-value pair to remove</param>
		/// <return>
		/// Returns the value attached to the key that identifies the pair removed
		/// </return>
		public override Object Remove (Object key)
		{
			return entrySet.RemoveMapping (key);
		}

		//------------------------------------------------------------------------
		// Wrapper classes
	    
		/// <summary>
		/// Entity class for Entries to be used in the Hashtable.  This in essence
		/// provides a doubly linked list at each bucket.
		/// </summary>
		[Serializable]
		internal class Entries : BaseSet
		{
			// Attributes for Entity
			private ChainMember[] chains;
			private float loadFactor;
			private int size;
			private int modCount;

			/// <summary>
			/// The entry count that forces a rehash: (int)(loadFactor * bucket count).
			/// </summary>
			private int trigger;
	    
			/// <summary>
			/// Contructor for the entity class
			/// </summary>
			internal Entries (int capacity, float loadFactor)
			{
				chains = new ChainMember [capacity];
				this.loadFactor = loadFactor;
				// A small capacity with a small load factor can give 0 here; then the very first
				// Put rehashes.
				this.trigger = (int)(loadFactor * capacity);
			}
	    
			/// <summary>
			/// Operations for the Entity class
			/// </summary>
			public int Bucket (Object key)
			{
				// The null key hashes to 0 and lives in bucket 0.
				int hashVal = (key == null ? 0 : key.GetHashCode());
			
				return Bucket (hashVal);
			}
	    
			public int Bucket (int hashVal)
			{
				return Bucket (hashVal, chains.Length);    
			}
	    
			public int Bucket (Object key, int numBuckets)
			{
				int hashVal = (key == null ? 0 : key.GetHashCode());
				return Bucket (hashVal, numBuckets);
			}
	    
			public int Bucket (int hashVal, int numBuckets)
			{
				// C# % keeps the sign of the dividend, so a hash of -5 with 37 buckets gives -5,
				// which is moved to 32.
				int bucket = hashVal % numBuckets;
			  
				// Since the hash-value can be a negative number, we need to do
				// the conversion
				if (bucket < 0) 
					bucket = bucket + numBuckets;
			  
				return bucket;
			}
			
			//	see IJSet
			public override void Clear()
			{
				Array.Clear (chains, 0, chains.Length);
				size = 0;
				// Bumping modCount makes any open iterator fail on its next call.
				modCount++;
			}
	    
			//	see IJSet
			public override bool Contains (Object obj)
			{
				if (!(obj is IJMap_Entry))
					return false;

				IJMap_Entry mapEntry = (IJMap_Entry)obj;
				ChainMember  member = FindMember (mapEntry.GetKey());
			
			
				// The lookup is by key, so the entry is found only if an entry with the same key
				// and an equal value is stored; a null member compares unequal.
				return mapEntry.Equals (member);
			}
	    
			//	complimentatry method to to java Entry
			internal bool ContainsKey (Object key)
			{
				return FindMember(key) != null;
			}
	    
			//	see IJSet
			public override IJIterator Iterator()
			{
				return new EntriesIterator (this);
			}
	    
			//	see IJSet
			public override bool Remove (Object obj)
			{
				if (!(obj is IJMap_Entry))
					return false;

				IJMap_Entry mapEntry = (IJMap_Entry)obj;
				ChainMember  member = FindMember (mapEntry.GetKey());
			
				// Only removed when both key and value match, so an entry whose value is out of
				// date is left alone.
				if (member == null || !member.Equals (mapEntry))
					return false;

				RemoveMember (member);
				return true;
			}
	    
			//	see IJSet
			public override int Size()
			{
				return size;
			}
	    
			internal int GetModCount()
			{
				return modCount;
			}
	    
			internal Object GetValue (Object key)
			{
				ChainMember member = FindMember (key);
				return (member == null ? null : member.GetValue());
			}
	    
			//	forms analogous to JHashMap methods
	    
			internal Object PutMapping (Object key, Object val)
			{
				Object retVal = null;
				ChainMember member = FindMember (key);
			  
				if (member != null)
				{
					retVal = member.GetValue();
					member.SetValue (val);
				}
				else
				{
					// The check runs before inserting, so the table grows before it goes over the
					// limit. Replacing the value of an existing key never triggers it.
					if (((size+1) > trigger))
					{
						Rehash();
					}

					ChainMember newMember = new ChainMember (key, val);
					// The cached key hash is used, so the key's GetHashCode runs only once, when
					// the member is created.
					int bucket = Bucket (newMember.GetKeyHash());
					ChainMember listhead = GetListhead (bucket);
					listhead.InsertAfter (newMember);
					size++;
					// Only structural changes bump modCount; replacing a value leaves open
					// iterators valid.
					modCount++;
				}
			  
				return retVal;
			}
	    
			//	forms analogous to JHashMap methods
	    
			internal Object RemoveMapping (Object key)
			{
				Object retVal = null;
				ChainMember member = FindMember (key);
			
				if (member != null)
				{
					retVal = member.GetValue();
					RemoveMember (member);
				}
			  
				return retVal;
			}
	    
			//	forms analogous to JHashMap methods
	    
			private void RemoveMember (ChainMember member)
			{
				// The member unlinks itself; a list head left empty stays in its bucket and is
				// skipped later.
				member.Remove();
				size--;
				modCount++;
			}
	    
			//	forms analogous to JHashMap methods
	    
			private ChainMember FindMember (Object key)
			{
				int bucket = Bucket (key);

				ChainMember listhead = chains[bucket];

				// A null slot means no key has hashed to this bucket since it was created or
				// cleared.
				if (listhead == null)
					return null;

				for (ChainMember member = listhead.Next(); 
					member != listhead;
					member = member.Next())
				{
					// Object.Equals handles a null key on either side.
					if (Object.Equals (key, member.GetKey()))
						return member;
				}
			  
				return null;
			}
	    
			//	forms analogous to JHashMap methods
			private void Rehash()
			{
				// Doubling keeps the table growing in steps; for 37 buckets this gives 74, so the
				// trigger becomes 55.
				ChainMember[] newchains = new ChainMember [2 * chains.Length];

				for (int oldBucket = 0; 
					oldBucket < chains.Length;
					oldBucket++)
				{
					ChainMember listhead = chains[oldBucket];

					if (listhead != null)
					{
						ChainMember oldMember = listhead.Next();
						ChainMember nextOldMember;
						for (; oldMember != listhead; oldMember = nextOldMember)
						{
							// The next link has to be saved before InsertAfter changes this
							// member's links.
							nextOldMember = oldMember.Next();

							int newBucket = Bucket (oldMember.GetKeyHash(), 
								newchains.Length);

							if (newchains[newBucket] == null)
								newchains[newBucket] = ChainMember.NewListhead();

							// Members are moved, not copied, so outside references to entries keep
							// pointing at the live objects.
							newchains[newBucket].InsertAfter (oldMember);
						}
					}
				}

				chains = newchains;

				this.trigger = (int)(loadFactor * chains.Length);
				// The rehash changes iteration order, so open iterators are made to fail as well.
				modCount++;
			}
	    
			//	forms analogous to JHashMap methods
			private ChainMember GetListhead (int bucket)
			{
				if (chains[bucket] == null)
					chains[bucket] = ChainMember.NewListhead();
			  
				return chains[bucket];
			}
	    
			//------------------------------------------------------------------------
			// Entity classes associated with Entry class
	    
			/// <summary>
			/// Implements the Standard iterator for Hashtables.
			/// </summary>
			internal class EntriesIterator : IJIterator
			{
				//	attributes specific to the EntriesIterator
		
				Entries master;
				int masterModCount;

				ChainMember nextMember;
				ChainMember currentMember;
				int nextBucket;

				internal EntriesIterator (Entries master)
				{
					this.master = master;
					// The count is taken at creation; any structural change after that makes Next
					// and Remove throw.
					this.masterModCount = master.GetModCount();
					FindFirstMember();
				}

				//	see IJCollection
				public bool HasNext()
				{    
					return (nextMember != null); 
				}

				//	see IJCollection
				public Object Next()
				{
					if (masterModCount != master.GetModCount())
					{
						throw new System.InvalidOperationException 
							("Underlying map was modified");
					}
				  
					if (nextMember == null)
					{
						throw new System.InvalidOperationException 
							("Iterator past end");
					}
				  
					currentMember = nextMember;
					FindNextMember();
				  
					// Returns the live member, so SetValue on it changes the map.
					return currentMember;
				}

				//	see IJCollection
				public void Remove()
				{
					if (masterModCount != master.GetModCount())
					{
						throw new System.InvalidOperationException 
							("Underlying map was modified");
					}
				  
					if (currentMember == null)
					{
						throw new System.InvalidOperationException 
							("The iterator has no current member");
					}
				  
					master.RemoveMember (currentMember);
					currentMember = null;
					// The iterator's own removal is accepted by taking up the new count; other
					// changes still throw.
					masterModCount = master.GetModCount();
				}
				
				//	forms analogous to EntriesIterator methods
				private void FindFirstMember()
				{
					for (int bucket = nextBucket; 
						bucket < master.chains.Length; 
						bucket++)
					{
						ChainMember listhead = master.chains[bucket];

						if (listhead != null)
						{
							ChainMember firstMember = listhead.Next();

							if (firstMember != listhead)
							{
								nextMember = firstMember;
								// nextBucket always points one past the bucket holding nextMember.
								nextBucket = bucket + 1;
								return;
							}
						}
					}
				}
		
				//	forms analogous to EntriesIterator methods
				private void FindNextMember()
				{
					ChainMember tmpNext = nextMember.Next();

					// Reaching a list head means this chain is done, so the search goes on from
					// nextBucket.
					if (tmpNext != null && !(tmpNext.IsHead()))
					{
						nextMember = tmpNext;
						return;
					}

					for (int bucket = nextBucket; 
						bucket < master.chains.Length; 
						bucket++)
					{
						ChainMember listhead = master.chains[bucket];
						if (listhead != null)
						{
							ChainMember firstMember = listhead.Next();

							if (firstMember != listhead)
							{
								nextMember = firstMember;
								nextBucket = bucket + 1;
								return;
							}
						}
					}
			  
					// Null marks the end; HasNext then returns false.
					nextMember = null;
				}
			}
	    
		}

		/// <summary>
		/// The ChainMember class is similated to the MapEntry in java.util.Map.
		/// </summary>
		[Serializable]
		internal class ChainMember : BaseEntry, IJMap_Entry
		{
			// Attributes specific to the Chainmember class
			private ChainMember next;
			private ChainMember previous;
			private int KeyHash;
			/// <summary>
			/// Only list heads set this; it tells the sentinel apart from real entries during
			/// iteration.
			/// </summary>
			private bool isHead;
			
			/// <summary>
			/// Constructor for the Chainmember class
			/// </summary>
			/// <param name="key">key</param>
			/// <param name="val">val</param>
			internal ChainMember (Object key, Object val)
				:base (key, val)
			{
				// Matches Entries.Bucket, where a null key also hashes to 0.
				if (key == null)
				{
					KeyHash = 0;
				}
				else
				{
					KeyHash = key.GetHashCode();
				}
			}

			/// <summary>
			/// Returns a linked list of chain members wher head references eache
			/// other.
			/// </summary>
			internal static ChainMember NewListhead() 
			{
				// Never use the key or value - the next and previous pointers
				// are used

				ChainMember listhead = new ChainMember(); 
				// Pointing at itself makes an empty ring, so an empty chain has the head as its
				// only member.
				listhead.next = listhead.previous = listhead; 
				listhead.isHead = true;

				return listhead;
			}    

			private ChainMember()
			{
			}
			
			/// <summary>
			/// Function to perform operations on the ChainMember class
			/// </summary>
			public int GetKeyHash()
			{
				return KeyHash;
			}
	    
			/// <summary>
			/// Function to perform operations on the ChainMember class
			/// </summary>
			public bool IsHead()
			{
				return isHead;
			}
	    
			/// <summary>
			/// Returns the next entry in the ChainMember.  In essnece
			/// Next is the next pointer in the double linked list.
			/// </summary>
			public ChainMember Next()
			{
				return next;
			}
	    
			/// <summary>
			/// Inserts a member after the given node.
			/// </summary>
			public void InsertAfter (ChainMember node)
			{
				// Only valid on a linked node; the new node is linked in right after this one.
				node.next = next;
				node.previous = this;
				next.previous = node;
				next = node;
			}
	    
			/// <summary>
			/// Removes the member which is the target of the call.
			/// </summary>
			public void Remove()
			{
				// The removed member's own links are left unchanged.
				next.previous = previous;
				previous.next = next;
			}
		}
		
		/// <summary>
		/// Provides a synchronized view of a JHashMap by locking the wrapped map.
		/// </summary>
		internal class JHashMapSync : JHashMap
		{
			private JHashMap map;

			/// <summary>
			/// Constructor for the JHashMapSync class
			/// </summary>
			///
			/// <param name="_map">The map to sync</param>
			public JHashMapSync (JHashMap _map) 
			{
				// The base constructor builds its own empty table, which is never used; every
				// overridden call goes to map instead.
				map = _map;                                               
			}
			
			/// <summary>
			/// Function to perform operations on the JHashMapSync class
			/// </summary>
			public override void Clear()
			{
				lock (map) 
				{                                                 
					map.Clear();
				}
			}
	    
			/// <summary>
			/// Function to perform operations on the JHashMapSync class
			/// </summary>
			public override Object Clone()
			{
				lock (map) 
				{
					// The copy gets a new map of its own and a new lock, so it is independent of
					// this one.
					return new JHashMapSync ((JHashMap)map.Clone());
				}
			}
	    
			/// <summary>
			/// Function to perform operations on the JHashMapSync class
			/// </summary>
			public override bool ContainsKey (Object key)
			{
				lock (map) 
				{
					return map.ContainsKey (key);
				}
			}
	                                                                       
			/// <summary>
			/// Function to perform operations on the JHashMapSync class
			/// </summary>
			public override IJSet EntrySet()
			{
				lock (map) 
				{
					// The set is returned outside the lock, so iterating it is not synchronized.
					return map.EntrySet();
				}
			}
	    
			/// <summary>
			/// Function to perform operations on the JHashMapSync class
			/// </summary>
			public override Object Get (Object key)
			{
				lock (map) 
				{
					return map.Get (key);
				}
			}
	    
			/// <summary>
			/// Function to perform operations on the JHashMapSync class
			/// </summary>
			public override Object Put (Object key, Object val)
			{
				lock (map) 
				{
					return map.Put (key, val);
				}
			}
	    
			/// <summary>
			/// Function to perform operations on the JHashMapSync class
			/// </summary>
			public override Object Remove (Object key)
			{
				lock (map) 
				{
					return map.Remove (key);
				}
			}
	        
			/// <summary>
			/// Abides by the contract set up in hashtable's Hashcode method.
			/// </summary>
			public override int GetHashCode()
			{
				lock (map) 
				{
					return map.GetHashCode();
				}
			}          

			/// <summary>
			/// Function to perform operations on the JHashMapSync class
			/// </summary>
			public override bool ContainsValue (Object val)
			{
				lock (map) 
				{
					return map.ContainsValue (val);
				}
			}
	    
			/// <summary>
			/// Function to perform operations on the JHashMapSync class
			/// </summary>
			public override bool IsEmpty()
			{
				lock (map) 
				{
					return map.IsEmpty();
				}
			}
    
			/// <summary>
			/// Function to perform operations on the JHashMapSync class
			/// </summary>
			public override bool Equals (Object o)
			{
				lock (map) 
				{
					return map.Equals (o);
				}
			}
	    
			/// <summary>
			/// Function to perform operations on the JHashMapSync class
			/// </summary>
			public override IJSet KeySet()
			{
				lock (map) 
				{
					return map.KeySet();
				}
			}
	    
			/// <summary>
			/// Function to perform operations on the JHashMapSync class
			/// </summary>
			public override String ToString()
			{
				lock (map) 
				{
					return map.ToString();
				}
			}
	    
			/// <summary>
			/// Function to perform operations on the JHashMapSync class
			/// </summary>
			public override void PutAll (IJMap m)
			{
				lock (map) 
				{
					map.PutAll (m);
				}
			}
	    
			/// <summary>
			/// Function to perform operations on the JHashMapSync class
			/// </summary>
			public override int Size()
			{
				lock (map) 
				{
					return map.Size();
				}
			}
		}
	}
}
