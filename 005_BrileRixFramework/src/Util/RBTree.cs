/*
 * Keeps map entries in a red-black tree ordered by key, comparing through Utils.Compare with the
 * comparer given at construction, and exposes the same tree as a sorted set of those entries. A
 * map supplies a delegate that builds an entry for a new key. findNode walks the tree and, when
 * asked, links in a red node and rebalances with fixupAfterInsert, while DoRemove and the iterator
 * unlink through performDelete and fixupAfterDelete. The smallest node is cached in minimum and
 * kept current by insertion and by both removal paths, and modCount lets an open iterator notice
 * inserts and DoRemove calls made around it.
 */
using System;
using System.Collections;

namespace BrileRix.Framework.Util
{
	/// <summary>
	/// A red-black tree of map entries that also serves as a sorted set of
	/// those entries. Entries are created on demand through a creator delegate.
	/// </summary>
	//###########################################################################
	//##################### Class : RBTree ######################################
	//###########################################################################


	internal class RBTree : BaseSet, IJSortedSet
	{
		private InternalNode root;
		/// <summary>
		/// Cached leftmost node, so First and FirstNode need no walk; it is null when the tree is
		/// empty.
		/// </summary>
		private InternalNode minimum;
		/// <summary>
		/// Raised in findNode for each created node and lowered in performDelete, so both removal
		/// paths count.
		/// </summary>
		private int size = 0;
		/// <summary>
		/// Raised on each insert and each DoRemove; iterators compare their copy against it.
		/// </summary>
		private int modCount = 0;
		/// <summary>
		/// Builds the entry object for a key the first time findNode creates a node for it.
		/// </summary>
		private CreateEntry creator;
		private IComparer comparer;

		internal delegate NodeEntry CreateEntry(object key);

		internal RBTree(CreateEntry creator,IComparer comparer)
		{
			this.creator = creator;
			this.comparer = comparer;
		}

		public override void Clear()
		{
			root = null;
			minimum = null;
			size = 0;
		}

		public IComparer Comparator()
		{
			return comparer;
		}

		public override bool Contains(Object obj)
		{
			// Only map entries can match: the node is found by key and the given entry's Equals
			// must then accept the stored entry, which is null when no node has that key.
			if (! (obj is IJMap_Entry)) return false;
			IJMap_Entry entrySlot = (IJMap_Entry)obj;

			NodeEntry found = FindEntry(entrySlot.GetKey(), false);
			return entrySlot.Equals(found);
		}

		public override IJIterator Iterator()
		{
			return new RBTreeIterator(this);
		}

		public override bool Remove(Object key)
		{
			// Takes an entry rather than a bare key; the cast to IJMap_Entry throws
			// InvalidCastException for any other object.
			return DoRemove(((IJMap_Entry)key).GetKey()) != null;
		}

		public override int Size()
		{
			return size;
		}

		internal int GetModCount()
		{
			return modCount;
		}

		public Object First()
		{
			if (root == null)
				throw new InvalidOperationException("map is empty");
			// Reads the cached minimum, while Last below walks right from the root.
			return minimum.GetEntry().GetKey();
		}

		internal NodeEntry FirstNode()
		{
			return minimum == null ? null : minimum.GetEntry();
		}

		public IJSortedSet HeadSet(Object toKey)
		{
			return new SubSetImpl(this, null, toKey, false, true);
		}

		public Object Last()
		{
			if (root == null)
				throw new InvalidOperationException("map is empty");
			return root.Maximum().GetEntry().GetKey();
		}

		public IJSortedSet SubSet(Object fromKey, Object toKey)
		{
			return new SubSetImpl(this, fromKey, toKey, true, true);
		}

		public IJSortedSet TailSet(Object fromKey)
		{
			return new SubSetImpl(this, fromKey, null, true, false);
		}

		/// <summary>
		/// With create true a missing key gets a fresh entry from the creator, so the result is not
		/// null; with create false a missing key gives null.
		/// </summary>
		internal NodeEntry FindEntry(Object key, bool create)
		{
			InternalNode n = findNode(key, create);
			return n == null ? null : n.GetEntry();
		}

		private InternalNode findNode(Object key, bool create)
		{
			InternalNode found = null;
			bool modified = false;
			NodeEntry entry;

			if (root == null)
			{
				if (create)
				{
					entry = creator(key);
					found = new InternalNode(this, null, entry, true);
					modified = true;
				}
				// Without create, found is still null here, so the empty tree stays empty.
				root = found;
			}
			else
			{
				InternalNode parent= null;
				InternalNode node = root;
				int compResult = 0;

				while (node != null)
				{
					// Compare sets the stored key against the sought key, so a positive result
					// means the sought key is smaller and the walk goes left; e.g. stored 10,
					// sought 4 gives a positive result and moves to the left child.
					compResult = node.Compare(key);
					if (compResult == 0)
					{
						found = node;
						break;
					}
					parent = node;
					node = compResult > 0 ? node.Left : node.Right;

				}
				// compResult still holds the last comparison, made against parent, and it picks
				// the side on which the new node hangs.
				if (compResult != 0 && create)
				{
					entry = creator(key);
					// New nodes start red so that black heights stay equal; fixupAfterInsert then
					// repairs any red parent.
					found = new InternalNode(this, parent, entry, false);
					if (compResult > 0)
						parent.Left = found;
					else
						parent.Right = found;
					modified = true;
				}
			}

			// Rebalancing runs before the minimum check; rotations move nodes but not their
			// entries, so found still holds the new key.
			if (modified)
			{
				fixupAfterInsert(found);
				// An old minimum comparing greater than the new key means the new node is now
				// smallest; e.g. minimum 5 and new key 2.
				if (minimum == null || minimum.Compare(key) > 0)
					minimum = found;
				size++;
				modCount++;
			}

			return found;
		}
		/// <summary>
		/// While the parent is red, a red uncle is painted black along with the parent and the
		/// grandparent turns red, moving the check two levels up; a black or absent uncle is
		/// settled with one or two rotations that end the loop.
		/// </summary>
		private void fixupAfterInsert(InternalNode node)
		{
			node.Black = false;
			InternalNode x = node;
			// A red parent is never the root, because the root is painted black, so the
			// grandparent read below exists.
			while (x != root
				&& ! x.Parent.Black)
			{
				RBNode y;
				if (x.Parent.IsLeftChild())
				{
					y = x.Parent.Parent.Right;
					if (! RBNode.IsBlack(y))
					{
						y.Black = true;
						x.Parent.Black = true;
						x.Parent.Parent.Black = false;
						x = x.Parent.Parent;
					}
					else
					{
						// An inner grandchild is first rotated to the outer side so that the
						// single rotation at the grandparent finishes the repair.
						if (x.IsRightChild())
						{
							x = x.Parent;
							x.LeftRotate();
						}
						x.Parent.Black = true;
						x.Parent.Parent.Black = false;
						x.Parent.Parent.RightRotate();
					}
				}
				else
				{
					y = x.Parent.Parent.Left;
					if (! RBNode.IsBlack(y))
					{
						y.Black = true;
						x.Parent.Black = true;
						x.Parent.Parent.Black = false;
						x = x.Parent.Parent;
					}
					else
					{
						if (x.IsLeftChild())
						{
							x = x.Parent;
							x.RightRotate();
						}
						x.Parent.Black = true;
						x.Parent.Parent.Black = false;
						x.Parent.Parent.LeftRotate();
					}
				}
			}
			// Also covers the first node, which enters as the root.
			root.Black = true;
		}


		internal NodeEntry DoRemove(Object key)
		{
			InternalNode n = findNode(key, false);
			if (n == null)
				return null;
			// The minimum has no left child, so performDelete unlinks that node itself, and its
			// successor, found before the unlinking, becomes the new minimum.
			bool isMinimum = n == minimum;
			InternalNode successor = isMinimum ? n.Successor() : null;
			// Read before deleting, because a node with two children is given its successor's
			// entry by performDelete.
			NodeEntry result = n.GetEntry();
			performDelete(n);
			if (isMinimum)
				minimum = successor;
			modCount++;
			return result;
		}

		private void performDelete(InternalNode node)
		{
			InternalNode toDelete;
			// A node with two children keeps its place and takes its in-order successor's entry;
			// the successor has no left child, so at most one child is ever spliced up.
			if (node.Left == null || node.Right == null)
				toDelete = node;
			else
			{
				toDelete = node.Successor();
			}

			RBNode child = toDelete.Left;
			if (child == null)
				child = toDelete.Right;

			if (child != null)
				child.Parent = toDelete.Parent;

			if (toDelete.Parent == null)
			{
				root = (InternalNode)child;
				if (root != null)
					root.Black = true;
			}
			else if(toDelete.IsLeftChild())
			{
				toDelete.Parent.Left = (InternalNode)child;
				if (child == null)
				{
					// With no child left, a black SentinelNode that knows its parent and side
					// fills the empty place so fixupAfterDelete can still reach a parent and
					// sibling.
					child = new SentinelNode(this,toDelete.Parent,true);
				}
			}
			else
			{
				toDelete.Parent.Right = (InternalNode)child;
				if (child == null)
				{
					child = new SentinelNode(this,toDelete.Parent,false);
				}
			}

			if (toDelete != node)
			{
				node.CopyFrom(toDelete);
			}
			// Unlinking a red node leaves every black height as it was, so only a black removal
			// needs repair, and an emptied tree needs none.
			if (toDelete.Black &&  root != null)
			{
				fixupAfterDelete(child);
			}

			size--;

		}
		/// <summary>
		/// Carries an extra black upward: a red sibling is first rotated so the sibling becomes
		/// black, a sibling with two black children turns red and moves the problem to the parent,
		/// and otherwise one or two rotations at the parent finish and node jumps to the root to
		/// end the loop.
		/// </summary>
		private void fixupAfterDelete(RBNode node)
		{
			// A SentinelNode always reports black, so the loop runs for it whenever it is not the
			// root.
			while (node != root && node.Black)
			{
				InternalNode sibling;
				if (node.IsLeftChild())
				{
					sibling = node.Parent.Right;
					if (! sibling.Black)
					{
						sibling.Black = true;
						node.Parent.Black = false;
						node.Parent.LeftRotate();
						sibling = node.Parent.Right;
					}
					if (RBNode.IsBlack(sibling.Left) &&
						RBNode.IsBlack(sibling.Right))
					{
						sibling.Black = false;
						node = node.Parent;
					}
					else
					{
						if (RBNode.IsBlack(sibling.Right))
						{
							sibling.Left.Black = true;
							sibling.Black = false;
							sibling.RightRotate();
							sibling = node.Parent.Right;
						}
						sibling.Black = node.Parent.Black;
						node.Parent.Black = true;
						sibling.Right.Black = true;
						node.Parent.LeftRotate();
						node = root;
					}
				}
				else // right child
				{
					sibling = node.Parent.Left;
					if (! sibling.Black)
					{
						sibling.Black = true;
						node.Parent.Black = false;
						node.Parent.RightRotate();
						sibling = node.Parent.Left;
					}
					if (RBNode.IsBlack(sibling.Left)
					&& RBNode.IsBlack(sibling.Right))
					{
						sibling.Black = false;
						node = node.Parent;
					}
					else
					{
						if (RBNode.IsBlack(sibling.Left))
						{
							sibling.Right.Black = true;
							sibling.Black = false;
							sibling.LeftRotate();
							sibling = node.Parent.Left;
						}
						sibling.Black = node.Parent.Black;
						node.Parent.Black = true;
						sibling.Left.Black = true;
						node.Parent.RightRotate();
						node = root;
					}
				}
			}
			// On a SentinelNode this sets black, which its setter accepts and ignores.
			node.Black = true;
		}


		//#########################################################################
		//##################### Class : RBTree.RBNode #############################
		//#########################################################################

		internal abstract class RBNode
		{
			internal abstract bool Black
			{
				get;
				set;
			}

			/// <summary>
			/// Each node keeps its tree so that a rotation at the top can replace tree.root.
			/// </summary>
			protected RBTree tree;
			protected InternalNode parent;

			internal abstract bool IsLeftChild();

			internal abstract bool IsRightChild();

			internal RBNode(RBTree tree,InternalNode parent)
			{
				this.tree = tree;
				this.parent = parent;
			}

			internal static bool IsBlack(RBNode node)
			{
				// Null children count as black, as the leaves of a red-black tree do.
				return node == null || node.Black;
			}

			internal InternalNode Parent
			{
				get
				{
					return parent;
				}
				set
				{
					parent = value;
				}
			}

		}
		//#########################################################################
		//##################### Class : RBTree.InternalNode #######################
		//#########################################################################

		internal class InternalNode : RBNode
		{
			private NodeEntry entry;
			private bool isBlack = true;

			private InternalNode left = null;
			private InternalNode right = null;

			internal InternalNode(RBTree tree,InternalNode parent,NodeEntry entry,bool isBlack)
				: base(tree, parent)
			{
				this.entry = entry;
				this.isBlack = isBlack;
			}

			internal NodeEntry GetEntry()
			{
				return entry;
			}

			internal override bool Black
			{
				get
				{
					return isBlack;
				}
				set
				{
					isBlack = value;
				}
			}

			internal InternalNode Left
			{
				get
				{
					return left;
				}
				set
				{
					left = value;
				}
			}

			internal InternalNode Right
			{
				get
				{
					return right;
				}
				set
				{
					right = value;
				}
			}
			internal override bool IsLeftChild()
			{
				return parent != null && this == parent.Left;
			}

			internal override bool IsRightChild()
			{
				return parent != null && this == parent.Right;
			}

			internal void CopyFrom(InternalNode other)
			{
				// Only the entry moves; colour and links stay with this node, which keeps the tree
				// shape intact when performDelete lifts a successor's entry.
				entry = other.entry;
			}

			internal InternalNode Minimum()
			{
				InternalNode x = this;
				while (x.left != null)
					x = x.left;
				return x;
			}

			internal InternalNode Maximum()
			{
				InternalNode x = this;
				while (x.right != null)
					x = x.right;
				return x;
			}

			internal InternalNode Successor()
			{
				if (right != null)
					return right.Minimum();
				// Without a right subtree, climbs while on a right branch; the parent of the first
				// node reached as a left child is next, and null means this was the largest.
				InternalNode y = this;
				while (y != null && y.IsRightChild())
					y = y.Parent;
				return y == null ? null : y.Parent;
			}

			internal InternalNode Predecessor()
			{
				if (left != null)
					return left.Maximum();
				InternalNode y = this;
				while (y != null && y.IsLeftChild())
					y = y.Parent;
				return y == null ? null : y.Parent;
			}

			internal void LeftRotate()
			{
				// The right child must not be null; it takes this node's place and this node
				// becomes its left child.
				InternalNode tmp = right;
				right = tmp.left;
				if (right != null)
					right.Parent = this;
				tmp.parent = parent;
				// IsLeftChild is checked while parent still refers to the old parent, so parent
				// may only be reset afterwards.
				if (parent == null)
				{
					tree.root = tmp;
				} 
				else if (IsLeftChild())
				{
					parent.Left = tmp;
				}
				else
				{
					parent.Right = tmp;
				}
				tmp.left = this;
				parent = tmp;
			}

			internal void RightRotate()
			{
				InternalNode tmp = left;
				left = tmp.right;
				if (left != null)
					left.Parent = this;
				tmp.parent = parent;
				if (parent == null)
				{
					tree.root = tmp;
				} 
				else if (IsLeftChild())
				{
					parent.Left = tmp;
				}
				else
				{
					parent.Right = tmp;
				}
				tmp.right = this;
				parent = tmp;
			}

			internal int Compare(NodeEntry other)
			{
				// Sign follows the stored key against the other key, so positive means the stored
				// key is larger.
				return Utils.Compare(tree.comparer, this.entry.GetKey(), other.GetKey());
			}

			internal int Compare(Object key)
			{
				return Utils.Compare(tree.comparer, this.entry.GetKey(), key);
			}

		}

		//#####################################################################
		//######################## SentinelNode ###############################
		//#####################################################################

		internal class SentinelNode : RBNode
		{
			private bool isLeftChild;
			/// <summary>
			/// Lives only during one removal; no node links to it, it just reports its parent and
			/// side to fixupAfterDelete.
			/// </summary>
			internal SentinelNode(RBTree tree,InternalNode parent,bool isLeft)
				: base(tree, parent)
			{
				isLeftChild = isLeft;
			}

			internal override bool Black
			{
				get
				{
					return true;
				}
				set
				{
					// Painting it black is accepted and ignored; painting it red throws.
					if (! value) illegal("Setting SentinalNode to red");
				}
			}
        
			internal override bool IsLeftChild()
			{
				return isLeftChild;
			}

			internal override bool IsRightChild()
			{
				return ! isLeftChild;
			}
			private void illegal(String name)
			{
				throw new InvalidOperationException("illegal method "+name+" called on Sentinel node");
			}
		}
		//#####################################################################
		//######################## RBTreeIterator #############################
		//#####################################################################

		internal class RBTreeIterator : IJIterator
		{
			private RBTree master;
			private int masterModCount;
			private InternalNode nextMember;
			private InternalNode currentMember;

			internal RBTreeIterator(RBTree master)
			{
				this.master = master;
				masterModCount = master.GetModCount();
				// Starts at the leftmost node, walked from the root rather than read from the
				// cached minimum.
				nextMember = (master.root == null) ? null : master.root.Minimum();
			}


			public bool HasNext()
			{
				return nextMember != null;
			}

			public Object Next()
			{
				// Any insert or DoRemove made after this iterator was built makes Next and Remove
				// throw.
				if (masterModCount != master.GetModCount())
				{
					throw new InvalidOperationException("Underlying map was modified");
				}
				if (nextMember == null)
				{
					throw new InvalidOperationException("Iterator past end");
				}
				currentMember = nextMember;
				nextMember = nextMember.Successor();
				return currentMember.GetEntry();
			}

			public void Remove()
			{
				if (masterModCount != master.GetModCount())
				{
					throw new InvalidOperationException("Underlying map was modified");
				}
				if (currentMember == null)
				{
					throw new InvalidOperationException("The iterator has no current member");
				}
				bool wasMinimum = currentMember == master.minimum;
				// With two children, performDelete moves the successor's entry into this node and
				// unlinks the successor, so the next entry now sits in currentMember and must be
				// visited again.
				if (currentMember.Left != null && currentMember.Right != null)
					nextMember = currentMember;
				master.performDelete(currentMember);
				// The minimum has no left child and is unlinked itself, so the next member holds
				// the smallest remaining entry.
				if (wasMinimum)
					master.minimum = nextMember;
				currentMember = null;
				// performDelete does not raise modCount; the count is read again so that this
				// iterator stays in step.
				masterModCount = master.GetModCount();
			}
		}

		//#####################################################################
		//######################## NodeEntry ##################################
		//#####################################################################

		internal interface NodeEntry
		{
			/// <summary>
			/// All the tree needs from an entry is its key; JTreeMap's NodeValue also carries the
			/// value.
			/// </summary>
			Object GetKey();
		}

	}
}
