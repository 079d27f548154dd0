using System;
using System.Collections;

namespace BrileRix.Framework.Util
{
	/// <summary>
	/// The purpose of this map is for it to be cloneable, EntrySet() ability and 
	///   to be commonly distributed the Java way
	/// 
	/// It uses a red-black tree to store items, so that inserting, removing and
	/// searching for entries is a log n operation
	/// </summary>
	public class JTreeMap : BaseMap, IJSortedMap, ICloneable
	{ 
		private RBTree tree;
		private IComparer comparer = null;		

		public JTreeMap() : this(null, null)
		{
		}

		// arbitrary comparison operator
		public JTreeMap(IComparer compare) : this(null, compare)
		{
		}

		/// <summary>
		/// Uses natural ordering. A JTreeMap argument binds to the sorted-map overload instead,
		/// which keeps its comparator.
		/// </summary>
		public JTreeMap(IJMap m) : this(m, null)
		{
		}

		public JTreeMap(IJSortedMap m) : this(m, m.Comparator())
		{
		}


		private JTreeMap(IJMap entries, IComparer comp)
		{ 
			comparer = comp;
			tree = new RBTree(new RBTree.CreateEntry(CreateEntry), comparer);
			if (entries != null)
			{ 
				// Entries are re-inserted one by one, so copying n entries costs O(n log n).
				IJIterator dit = entries.EntrySet().Iterator();
				while (dit.HasNext())
				{ 
					IJMap_Entry entry = (IJMap_Entry) dit.Next();
					Put(entry.GetKey(), entry.GetValue());
				}
			}
		}

		public override void Clear()
		{ 
			tree.Clear();
		}


		// the following is a shallow copy... keys and values are shared.
        public virtual Object Clone()
        { 
            // The copy keeps this map's comparator, and each entry is re-inserted.
            return new JTreeMap((IJSortedMap) this);		 
        }

		public IComparer Comparator()
		{ 
			return comparer;
		}


		public override bool ContainsKey(Object key)
		{ 
			return tree.FindEntry(key, false) != null;
		}


		public override IJSet EntrySet()
		{ 
			// The tree itself, not a copy. Removing through the entry set removes from the map.
			return tree;
		}


        public virtual Object FirstKey()
		{ 
			return tree.First();
		}


		public override Object Get(Object key)
		{ 
			NodeValue nodeV = (NodeValue) tree.FindEntry(key, false);
			return nodeV == null ? null : nodeV.GetValue();
		}

		public virtual IJSortedMap HeadMap(Object toKey)
		{ 
			return new SubMapImpl(this, null, toKey, false, true);
		}


        public virtual Object LastKey()
		{ 
			return tree.Last();
		}


		public override Object Put(Object key, Object value)
		{ 
			// Inserts an entry with a null value when the key is new. The result is therefore null
			// both for a new key and for a key previously mapped to null.
			NodeValue nodeV = (NodeValue) tree.FindEntry(key, true);
			Object result = nodeV.GetValue();
			nodeV.SetValue(value);
			return result;
		}

		public override Object Remove(Object key)
		{ 
			NodeValue nodeV = (NodeValue) tree.DoRemove(key);
			return nodeV == null ? null : nodeV.GetValue();
		}


		public virtual IJSortedMap SubMap(Object fromKey, Object toKey)
		{ 
			return new SubMapImpl(this, fromKey, toKey, true, true);
		}


		public virtual IJSortedMap TailMap(Object fromKey)
		{ 
			return new SubMapImpl(this, fromKey, null, true, false);
		}

		/// <summary>
		/// A new entry's value stays null until Put sets it.
		/// </summary>
		private RBTree.NodeEntry CreateEntry(Object key)
		{ 
			return new NodeValue(key);
		}

		//###################################################
		// NodeValue is used in implementing the map (including cloning map):

		/// <summary>
		/// The entry stored in the red-black tree. Internal, so don't use it, it's only
		/// here so the JTreeMap can be cloned and return an entrySet.
		/// </summary>

		internal class NodeValue : BaseEntry, IJMap_Entry, RBTree.NodeEntry
		{
			internal NodeValue(Object key) : base(key, null)
			{
			}

		}

	}	// end JTreeMap

}
