/*
 * Sorted set kept as the key set of a JTreeMap, so ordering and lookups come from that map's
 * red-black tree. Each element is stored as both key and value. The map is also cached as
 * IJSortedMap for First, Last and the comparer, and range views wrap this set in SubSetImpl.
 */
using System;
using BrileRix.Framework.Util;
using System.Collections;

namespace BrileRix.Framework.Util
{
	/// <summary>
	/// A sorted Set implementation based on a Tree, since the internal implementation
	/// of JTreeMap uses an RBTree.
	/// </summary>
	public class JTreeSet : BaseMap.KeySetImpl, IJSortedSet
	{
		private IJSortedMap sortedMap;

		public JTreeSet() : base(new JTreeMap())
		{
			sortedMap = (IJSortedMap) map;
		}


		public JTreeSet(IComparer comp) : base(new JTreeMap(comp))
		{
			sortedMap = (IJSortedMap) map;
		}

        
		/// <summary>
		/// Copies any collection under the default key order, while the JTreeSet copy below keeps
		/// its source's comparer.
		/// </summary>
		public JTreeSet(IJCollection c) : base(new JTreeMap())
		{
			sortedMap = (IJSortedMap) map;
			IJIterator i = c.Iterator();
			while (i.HasNext())
				Add(i.Next());
		}

		
		public JTreeSet(JTreeSet c) : base(new JTreeMap(c.Comparator()))
		{
			sortedMap = (IJSortedMap) map;
			IJIterator i = c.Iterator();
			while (i.HasNext())
				Add(i.Next());
		}


		public override bool Add(Object o)
		{
			// Put returns the earlier value, which is the element itself, so an element already
			// present gives false.
			return map.Put(o, o) == null;
		}


		public virtual IComparer Comparator()
		{
			return sortedMap.Comparator();
		}


		public virtual Object First()
		{ 
			return sortedMap.FirstKey();
		}

		public virtual IJSortedSet HeadSet(Object toKey)
		{ 
			return new SubSetImpl(this, null, toKey, false, true);
		}


		public virtual Object Last()
		{ 
			return sortedMap.LastKey();
		}

		public virtual IJSortedSet SubSet(Object fromKey, Object toKey)
		{ 
			return new SubSetImpl(this, fromKey, toKey, true, true);
		}

		
		public virtual IJSortedSet TailSet(Object fromKey)
		{ 
			return new SubSetImpl(this, fromKey, null, true, false);
		}
	}
}
