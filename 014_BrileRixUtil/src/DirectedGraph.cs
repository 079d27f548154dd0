namespace BrileRix.Util
{
	using System;
	using BrileRix.Framework.Util;

	/// <summary>
	/// providess support for directed graphs.  With a directed graph, there can be 
	/// cycles, but an attempt to retrieve values in topological order in such a case 
	/// will result in exceptions.  The <code>GetKeySet</code> method
	/// enables a program to introspect about the keys in the graph, and using the value returned
	/// by <code>GetKeySet</code>, the <code>GetChildren</code> method, allows 
	/// you to recurse through the graph.
	/// </summary>
	[Serializable] public class DirectedGraph
	{
		/// <summary>
		/// Exceptions that stem from deal with directed graphs
		/// </summary>
		[Serializable] public class DynamicGraphException:System.Exception
		{
			private void  InitBlock(DirectedGraph enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			private DirectedGraph enclosingInstance;

			public DynamicGraphException(DirectedGraph enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
		}
		/// <summary>
		/// When an attempt is made to add a node to a graph for which a node exist with the 
		/// same key, then and exception is generated.  This exception
		/// returns the existing and duplicate values, because when using String, keys are
		/// meant to be unique,  but the strings used as values may different reguardless.
		/// </summary>
		[Serializable] public class DuplicateKeyException:DynamicGraphException
		{
			private void  InitBlock(DirectedGraph enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			private DirectedGraph enclosingInstance;

			internal object key = null;
			internal object existingValue = null;
			internal object duplicateValue = null;

			internal DuplicateKeyException(DirectedGraph enclosingInstance, object key, object value, object dupValue):base(enclosingInstance)
			{
				InitBlock(enclosingInstance);
				this.key = key;
				this.existingValue = value;
				this.duplicateValue = dupValue;
			}

			/// 
			/// <returns> the key that was found to be already present </returns>
			public virtual object GetKey()
			{
				return key;
			}

			/// 
			/// <returns> the already present value. </returns>
			public virtual object GetExistingValue()
			{
				return existingValue;
			}

			/// 
			/// <returns> the value of the duplicate key. </returns>
			public virtual object GetDuplicateValue()
			{
				return duplicateValue;
			}
		}
		/// <summary>
		/// An exception thrown when the graph is requested to handle an unknown key.
		/// </summary>
		[Serializable] public class UnknownKeyException:DynamicGraphException
		{
			private void  InitBlock(DirectedGraph enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			private DirectedGraph enclosingInstance;

			internal object key = null;

			internal UnknownKeyException(DirectedGraph enclosingInstance, object key):base(enclosingInstance)
			{
				InitBlock(enclosingInstance);
				this.key = key;
			}

			/// <summary>Get the firstKey that was found to be unknown </summary>
			public virtual object GetKey()
			{
				return key;
			}
		}
		/// <summary>
		/// An exception thrown when a graph is found to have a loop while the graph
		/// is being recursed.
		/// </summary>
		[Serializable] public class LoopException:DynamicGraphException
		{
			private void  InitBlock(DirectedGraph enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
				// The loop list holds nodes, not keys; GetLoopKeys and GetLoopValues map them out
				// in the order they were added, starting from the node first found revisited.
				this.loop = new JArrayList();
			}

			private DirectedGraph enclosingInstance;

			internal JArrayList loop;
			internal bool add = true;

			internal LoopException(DirectedGraph enclosingInstance, Node node):base(enclosingInstance)
			{
				InitBlock(enclosingInstance);
				loop.Add(node);
			}

			/// <summary>
			/// Called by each ancestor while the exception unwinds; once the node that started the
			/// loop is reached again, later ancestors are outside the cycle and are no longer
			/// recorded.
			/// </summary>
			internal virtual void  AddNode(Node node)
			{
				if (add)
				{
					if (loop.Contains(node))
					{ 
						add = false; 
					}
					else
					{
						loop.Add(node);
					}
				}
			}

			/// 
			/// <returns> list of keys that complete the loop. </returns>
			public virtual IJList GetLoopKeys()
			{
				JArrayList list = new JArrayList();
				for (int i = 0; i < loop.Size(); i++)
				{
					list.Add(((Node) loop.Get(i)).GetKey());
				}
				return list;
			}

			/// 
			/// <returns> list of values that complete the loop. </returns>
			public virtual IJList GetLoopValues()
			{
				JArrayList list = new JArrayList();
				for (int i = 0; i < loop.Size(); i++)
				{
					list.Add(((Node) loop.Get(i)).GetValue());
				}
				return list;
			}
		}
		/// <summary>
		/// A node can be recursed to derive its order in topological order.  Sometimes
		/// it is not possible to definively determine any order from such a node.  For
		/// example, if a node had two children which were siblings to each other, then an
		/// order could not definitely be derived from such a node.  PartialOrderExceptions
		/// are theoretically chainable and iterable.  When a node cannot determine such
		/// an order, it throws such an expcetion.
		/// </summary>
		[Serializable] public class PartialOrderException:DynamicGraphException
		{
			private void  InitBlock(DirectedGraph enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			private DirectedGraph enclosingInstance;

			internal Node node1 = null;
			internal Node node2 = null;

			//these fields are for chaining this puppy
			internal PartialOrderException firstSibling = null;
			internal PartialOrderException lastSibling = null;
			internal PartialOrderException nextSibling = null;

			/// <summary>
			/// Prepends to the chain: the new exception becomes the head and p, if any, follows it
			/// through nextSibling.
			/// </summary>
			internal PartialOrderException(DirectedGraph enclosingInstance, PartialOrderException p, Node node1, Node node2):base(enclosingInstance)
			{
				InitBlock(enclosingInstance);
				this.nextSibling = p;
				if (p != null)
				{
					this.lastSibling = p.lastSibling;
				}

				this.node1 = node1;
				this.node2 = node2;
			}

			/// <summary>
			/// lastSibling is only ever copied from other exceptions and never set to a node
			/// itself, so it stays null on every exception built here and only the else branch
			/// runs.
			/// </summary>
			internal virtual void  Add(PartialOrderException p)
			{
				if (lastSibling != null)
				{
					lastSibling.nextSibling = p;
					lastSibling = p.lastSibling;
				}
				else
				{
					lastSibling = p.lastSibling;
				}
			}

			/// 
			/// <returns> the next partial order exception. </returns>
			public virtual PartialOrderException GetNext()
			{
				return nextSibling;
			}

			///
			/// <returns> the first key involved in this partial order. </returns>
			public virtual object GetFirstKey()
			{
				return node1.GetKey();
			}

			/// 
			/// <returns> the second key involved in this partial order. </returns>
			public virtual object GetSecondKey()
			{
				return node2.GetKey();
			}

			/// 
			/// <returns> the first value involved in this partial order. </returns>
			public virtual object GetFirstValue()
			{
				return node1.GetValue();
			}

			/// <returns> the second value involved in this partial order. </returns>
			public virtual object GetSecondValue()
			{
				return node2.GetValue();
			}
		}
		/// <summary>
		/// Used only to prefix the ArgumentException messages.
		/// </summary>
		private const string CLASS_NAME = "com.brilerix.util.DirectedGraph";

		//all keys to node values
		internal JHashMap keyNodeTable = new JHashMap();
		//total number of nodes recorded
		internal int nodeCount = 0;

		//array that converts unique integers to nodes for recursion
		internal JArrayList nodes = new JArrayList();

		/// <summary>
		/// Simple nodes that hold values assigned to children nodes.
		/// </summary>
		internal class Node
		{
			private void  InitBlock(DirectedGraph enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
				this.children = new JLinkedList();
			}

			private DirectedGraph enclosingInstance;
			//the key identifiyin the node
			internal object key;
			//the value stored in the node
			internal object value;
			//the children of this node
			internal JLinkedList children;

			//every node has a visited flag for various meathods
			internal bool visited = false;
			//every node has an order, for use in ordering it into a graph
			internal int order = -1;

			//the only constructor, force k,v loading
			internal Node(DirectedGraph enclosingInstance, object key, object value)
			{
				InitBlock(enclosingInstance);
				this.key = key;
				this.value = value;
				Reset();
			}

			//access meathod to key
			internal virtual object GetKey()
			{
				return key;
			}

			//access meathod to value
			internal virtual object GetValue()
			{
				return value;
			}

			//get the keys of the children of this node
			internal virtual IJIterator KeyIterator()
			{
				return new NodeKeyIterator(enclosingInstance, children.Iterator());
			}

			//reset this node to unvisited
			internal virtual void  Reset()
			{
				visited = false;
				order = -1;
			}

			//add child to this node
			internal virtual void  AddChild(Node child)
			{
				children.Add(child);
			}

			//determine if child has been added
			internal virtual bool HasChild(Node child)
			{
				return children.Contains(child);
			}

			//remove child noew
			internal virtual void  MaybeRemoveChild(Node child)
			{
				children.Remove(child);
			}

			//method to determine total ordering in graph
			internal virtual void  TotalOrder(object[] valueOrder, Node[] nodeOrder)
			{
				// A node that is visited but still has order -1 is on the current recursion path,
				// so reaching it again means a cycle.
				if (visited)
				{
					// if this node has been visited, and we dont
					// know its order
					if (order < 0)
					{
						//we have a loop!
						throw new LoopException(enclosingInstance, this);
					}
					//otherwise do nothing, this node has been visited
				}
				else
				{

					PartialOrderException partialException = null;
					//portion of an popset thats not fully ordered

					visited = true;
					if (children.Size() == 0)
					{
						//order set in relation to graph
						order = enclosingInstance.nodeCount - 1;
						//leaf nodes will always have the lowest possible order
					}
					else
					{
						// Partial order exceptions from children are collected rather than
						// rethrown at once, so every sibling is still ordered before this node
						// picks its slot.
						int leastOrder = -1;
						//find the least order of our children, use it to pick an order.

						for (int i = 0; i < children.Size(); i++)
						{
							Node child = (Node) children.Get(i);

							// have the child determine its order, inherit it if children do no have the 
							// same order
							try
							{
								child.TotalOrder(valueOrder, nodeOrder);
								// The first child sets the minimum because -1 marks that no child
								// has reported yet.
								if (leastOrder < 0 || (child.order < leastOrder))
								{
									leastOrder = child.order;
								}
							}
							catch (LoopException loop)
							{
								loop.AddNode(this);
								throw;
							}
							catch (PartialOrderException p)
							{
								// The child still took an order before reporting the partial order.
								if (leastOrder < 0 || (child.order < leastOrder))
								{
									leastOrder = child.order;
								}
								if (partialException != null)
								{
									partialException.Add(p);
								}
								else
								{
									partialException = p;
								}
							}
						}
						//iterate though children
						order = leastOrder - 1;
					}

					// determine total order
					if (nodeOrder[order] != null)
					{
						partialException = new PartialOrderException(enclosingInstance, partialException, nodeOrder[order], this);
					}
					else
					{
						//save encountered value
						nodeOrder[order] = this;
						valueOrder[order] = value;
					}

					if (partialException != null)
					{
						throw partialException;
					}
				}
			}

			//invoked as a poor man's tail recusion, order construction in graph
			internal virtual void  DepthFirst(JArrayList values)
			{
				if (!visited)
				{
					visited = true;
					if (children.Size() > 0)
					{
						try
						{
							//depth this one out, setting values
							for (int i = 0; i < children.Size(); i++)
							{
								Node child = (Node) children.Get(i);
								child.DepthFirst(values);
							}
						}
						catch (LoopException loop)
						{
							loop.AddNode(this);
							throw;
						}
					}
					values.Add(this);
					// Any non-negative order marks the node as finished, so a later visit from
					// another parent is not mistaken for a cycle.
					order = 1;
				}
				else
				{
					//we are visited
					if (order < 0)
					{
						throw new LoopException(enclosingInstance, this);
					}
				}
			}
		}

		internal class NodeKeyIterator : IJIterator
		{
			private DirectedGraph enclosingInstance;
			internal IJIterator list;
			internal NodeKeyIterator(DirectedGraph enclosingInstance, IJIterator nodeList)
			{
				this.enclosingInstance = enclosingInstance;
				list = nodeList;
			}

			public  virtual bool HasNext()
			{
				return list.HasNext();
			}

			public virtual object Next()
			{
				Node tmp = (Node) list.Next();
				return tmp.GetKey();
			}

			public virtual void  Remove()
			{
				throw new System.NotSupportedException("remove");
			}
		}

		/// <summary>
		/// Add a node to the graph. A null key or value
		/// will result in an illegal argument exception to be thrown with
		/// information on the error. Also note that
		/// <pre class="code">
		/// addNode("A","B");
		/// addNode("A","C");
		/// </pre>
		/// is not valid because there is already a node "A" whose value is "B" and
		/// therefore cannot be replaced with a node whose value is "C".
		/// </summary>
		/// <param name="key">the key of this node </param>
		/// <param name="value">the value of this node </param>
		/// <exception cref="System.ArgumentException"> key or value is null </exception>
		/// <exception cref="DuplicateKeyException"> if there is already a node with key</exception>
		public virtual void  AddNode(object key, object value)
		{
			// Every mutating and ordering method locks the graph instance, so one thread's
			// traversal flags and arrays are not disturbed by another.
			lock (this)
			{
				if (key == null || value == null)
				{
					string message = "Illegal call to " + CLASS_NAME + ".addNode.";
					if (key == null)
					{
						message += " The key parameter is null.";
					}
					if (value == null)
					{
						message += " The value parameter is null.";
					}

					throw new System.ArgumentException(message);
				}

				// Keys compare by the map's equality, so a second key equal to an existing one is
				// rejected even if it is a different object.
				Node node = (Node) keyNodeTable.Get(key);
				if (node != null)
				{
					throw new DuplicateKeyException(this, key, node.GetValue(), value);
				}
				node = new Node(this, key, value);
				keyNodeTable.Put(key, node);
				nodeCount++;
				nodes.Add(node);
			}
		}

		/// <summary>
		/// Get the value of the node for the specified key
		/// </summary>
		/// <param name="key"> the key of the node </param>
		/// <returns> the value of the node </returns>
		/// <exception cref="System.ArgumentException"> if key is null </exception>
		/// <exception cref="UnknownKeyException"> if not such key has been added to the graph </exception>
		public virtual object GetNodeValue(object key)
		{
			lock (this)
			{
				if (key == null)
				{
					string message = "Illegal call to " + CLASS_NAME + ".getNodeValue.";
					if (key == null)
					{
						message += " The key parameter is null.";
					}
					throw new System.ArgumentException(message);
				}
				Node node = (Node) keyNodeTable.Get(key);
				if (node == null)
				{
					throw new UnknownKeyException(this, key);
				}
				return node.GetValue();
			}
		}

		/// <summary>
		/// Remove a node keyed and valued by the specified parameters.
		/// Remove all the edges in the graph that directly lead to this node.
		/// </summary>
		/// <param name="key"> the key of the node to be removed </param>
		/// <returns> the node value of the removed node </returns>
		/// <exception cref="System.ArgumentException"> key is null </exception>
		/// <exception cref="UnknownKeyException"> key is not known </exception>
		public virtual object RemoveNode(object key)
		{
			Node child;
			lock (this)
			{
				if (key == null)
				{
					string message = "Illegal call to " + CLASS_NAME + ".removeNode.";
					if (key == null)
					{
						message += " The key parameter is null.";
					}
					throw new System.ArgumentException(message);
				}
				Node node = (Node) keyNodeTable.Get(key);
				if (node == null)
				{
					throw new UnknownKeyException(this, key);
				}
				keyNodeTable.Remove(key);
				// The count is decremented together with the list removal so that indices
				// 0..nodeCount-1 always address live nodes.
				nodeCount--;
				nodes.Remove(node);
				// Edges are stored only on parents, so every remaining node has to be scanned to
				// drop edges into the removed node.
				for (int i = 0, count = nodes.Size(); i < count; i++)
				{
					child = (Node) nodes.Get(i);
					child.MaybeRemoveChild(node);
				}
				return node.GetValue();
			}
		}

		/// <summary>
		/// Clear the graph of any nodes and edges.
		/// </summary>
		public virtual void  Clear()
		{
			lock (this)
			{
				keyNodeTable = new JHashMap();
				nodeCount = 0;
				nodes = new JArrayList();
			}
		}

		/// <summary>
		/// Tells if there is a node in the graph keyed by the specified parameter.
		/// </summary>
		/// <param name="key"> the key of a node in this graph. </param>
		/// <returns> true, when a node keyed by the specified parameter was found in the
		/// graph false otherwise. </returns>
		public virtual bool HasNode(object key)
		{
			lock (this)
			{
				return keyNodeTable.ContainsKey(key);
			}
		}

		/// <summary>
		/// an edge is directed from a parent node to a child node
		/// </summary>
		/// <param name="parentKey"> Key of the parent node for the edge. </param>
		/// <param name="childKey"> Key of the child node for the edge.
		/// </param>
		/// <exception cref="System.ArgumentException">
		/// If <code>parent</code> or <code>child</code> is null 
		/// </exception>
		/// <exception cref="UnknownKeyException"> if the keys to either nodes are not found in the graph</exception>
		public virtual void  AddEdge(object parentKey, object childKey)
		{
			lock (this)
			{
				if (parentKey == null || childKey == null)
				{
					string message = "Illegal call to " + CLASS_NAME + ".addEdge.";
					if (parentKey == null)
					{
						message += " The parentKey parameter is null.";
					}
					if (childKey == null)
					{
						message += " The childKey parameter is null.";
					}

					throw new System.ArgumentException(message);
				}


				Node parent = (Node) keyNodeTable.Get(parentKey);
				Node child = (Node) keyNodeTable.Get(childKey);

				if (parent == null)
				{
					throw new UnknownKeyException(this, parentKey);
				}
				if (child == null)
				{
					throw new UnknownKeyException(this, childKey);
				}
				// Adding the same edge twice stores the child twice; self-edges are also accepted
				// and show up as loops during ordering.
				parent.AddChild(child);
			}
		}

		/// <summary>
		/// Tells if an edge described by the specified namePairs exist in this graph.
		/// 
		/// </summary>
		/// <param name="parentKey"> Key of the parent node of in the edge pair. </param>
		/// <param name="childKey"> Key of the child node of in the edge pair.
		/// </param>
		/// <returns> Returns true, when nodes are found for parentKey and childKey, and
		/// an edge exist between the two nodes, and false otherwise. </returns>
		public virtual bool HasEdge(object parentKey, object childKey)
		{
			lock (this)
			{
				Node parent = (Node) keyNodeTable.Get(parentKey);
				Node child = (Node) keyNodeTable.Get(childKey);
				if (parent == null || child == null)
				{
					return false;
				}
				//otherwise, return if they are related.
				return parent.HasChild(child);
			}
		}


		/// <summary>
		/// Get the keys of the child nodes from the node whose key is specified.
		/// </summary>
		/// <param name="key"> Key from which to get the children. </param>
		/// <returns> The walker over the childIDs.
		/// </returns>
		/// <exception cref="UnknownKeyException"> Tossed if the parent key is not found in this graph.
		/// </exception>
		public virtual IJIterator GetChildren(object key)
		{
			// Unlike the other lookups this is not locked and does not reject a null key; a
			// missing key gives UnknownKeyException.
			Node parent = (Node) keyNodeTable.Get(key);
			if (parent == null)
			{
				throw new UnknownKeyException(this, key);
			}
			return parent.KeyIterator();
		}

		/// <summary>
		/// Get an iterator for all the nodes that are keyed in this graph.
		/// </summary>
		/// <returns> Iterator over the node keys found in this graph.
		/// </returns>
		public virtual IJIterator GetAllNodes()
		{
			return new NodeKeyIterator(this, nodes.Iterator());
		}

		/// <summary>
		/// Get the keys of this graph.
		/// </summary>
		/// <returns> List of keys, this  list will never return null.</returns>
		public virtual IJSet GetKeySet()
		{
			// This returns the map's key set directly rather than a copy.
			return keyNodeTable.KeySet();
		}

		/// <summary>
		/// Get the nodes of this graph.
		/// </summary>
		/// <returns> List of node values, this  list will never return null.</returns>
		public virtual IJList GetValueList()
		{
			JArrayList list = new JArrayList(nodeCount);
			for (int i = 0; i < nodeCount; i++)
			{
				Node child = (Node) nodes.Get(i);
				list.Add(child.GetValue());
			}
			return list;
		}

		/// <summary>
		/// Assumes that the edges in the graph define some temporal ordering between nodes.
		/// Parent - Child relations imply that the child completes before the parent.
		/// 
		/// <p>Repeated calls to <code>getTotalOrder</code> may return different results
		/// in the event additional nodes are added or children are added to a
		/// previously added node.
		/// 
		/// </summary>
		/// <returns> a list of values ordered using total order.
		/// </returns>
		/// <exception cref="LoopException"> if a cycle in the graph is detected while attempting to do
		/// the total ordering. </exception>
		/// <exception cref="PartialOrderException"> thrown in the event a partial ordering on the graph is detected.</exception>
		public virtual IJList GetTotalOrder()
		{
			lock (this)
			{
				// Flags are reset first because visited and order persist on nodes between calls.
				int i = 0;

				//mark all the nodes unvisited
				while (i < nodeCount)
				{
					Node child = (Node) nodes.Get(i);
					child.Reset();
					i++;
				}

				// for each node that ,has not been visited, have it order itself.
				object[] valueOrder = new object[nodeCount];
				Node[] nodeOrder = new Node[nodeCount];
				i = 0;
				while (i < nodeCount)
				{
					Node child = (Node) nodes.Get(i);
					child.TotalOrder(valueOrder, nodeOrder);
					i++;
				}

				return Framework.Util.Arrays.AsList(valueOrder);
			}
		}

		/// <summary>
		/// Equivalent to the result of calling
		/// <code>getReverseTopologicalOrder().reverse()</code>
		/// </summary>
		/// <returns> Returns in a list all the values sorted such that parent nodes
		/// appear before children. </returns>
		/// <exception cref="LoopException"> thrown when a cycle is detected. </exception>
		public virtual IJList GetTopologicalOrder()
		{
			lock (this)
			{
				JArrayList values = GetReverseTopologicalOrderImpl();
				int size = values.Size();
				JArrayList topological = new JArrayList(size);
				int i = size - 1;
				while (i >= 0)
				{
					topological.Add(((Node) values.Get(i)).GetValue());
					i--;
				}
				return topological;
			}
		}

		/// <summary>
		/// exactly the same as meathod,<code>getTopologicalOrder</code> except the keys
		/// of the nodes are returned instead of the values.
		/// </summary>
		/// <returns> list of keys of the nodes ordered by parent-child relations. </returns>
		/// <exception cref="LoopException"> thrown when a cycle is detected</exception>
		public virtual IJList GetTopologicalOrderKeys()
		{
			lock (this)
			{
				JArrayList values = GetReverseTopologicalOrderImpl();
				int size = values.Size();
				JArrayList topological = new JArrayList(size);
				int i = size - 1;
				while (i >= 0)
				{
					topological.Add(((Node) values.Get(i)).GetKey());
					i--;
				}
				return topological;
			}
		}

		/// <summary>
		/// Returns the nodes in this graph using <code>DFS</code>
		/// </summary>
		/// <returns> a list of values sorted in reverse topological order </returns>
		/// <exception cref="LoopException"> thrown when a graph has a loop. </exception>
		public virtual IJList GetReverseTopologicalOrder()
		{
			lock (this)
			{
				JArrayList values = GetReverseTopologicalOrderImpl();

				int size = values.Size();
				for (int i = 0; i < size; i++)
				{
					//for each index in the size, change the index to the nodes value
					values.Set(i, ((Node) values.Get(i)).GetValue());
				}

				//now it is just a list of values
				return values;
			}
		}

		/// <summary>
		/// Callers hold the graph lock; this resets node state and is not locked itself.
		/// </summary>
		private JArrayList GetReverseTopologicalOrderImpl()
		{
			//unsort this graph
			int i = 0;
			while (i < nodeCount)
			{
				Node child = (Node) nodes.Get(i);
				child.Reset();
				i++;
			}

			JArrayList values = new JArrayList();
			i = 0;
			while (i < nodeCount)
			{
				Node child = (Node) nodes.Get(i);
				child.DepthFirst(values);
				i++;
			}

			//a list of nodes, children before parents
			return values;
		}
	}
}
