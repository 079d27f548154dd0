/*
 * Turns data-holder objects into SQL writes and turns query paths into joined SQL reads over a
 * store channel. For writes, a command object is generated per object and each of its statements
 * runs on one channel unit, which is then committed or rolled back. For reads, BuildQuery takes a
 * cached tree of nodes for the root type, marks the nodes the query touches, fills in the gaps
 * until the marked nodes are connected, and emits one join per marked parent and child pair.
 * ProcessClass then rebuilds objects row by row and loads references and indexed collections with
 * further selects. While StartTransaction is in effect, every operation shares its unit instead of
 * checking out its own.
 */
using System;
using System.Text;

using BrileRix.DataStore.Broker;
using BrileRix.DataStore.Broker.Query;
using BrileRix.DataStore.Broker.DBMS;
using BrileRix.DataStore.Data;
using BrileRix.DataStore.Store;
using static BrileRix.DataStore.Store.DBMS.SchemaManager;
using BrileRix.DataStore.Util;
using BrileRix.Framework;
using BrileRix.Logging;
using BrileRix.Framework.Util;
using BrileRix.Util;
using BrileRix.Framework.Lang;

namespace BrileRix.DataStore.Broker.DBMS
{
	using Support = BrileRix.Framework.Support;
	using QueryResult = BrileRix.DataStore.Broker.Query.QueryResult;
	/// <summary>
	/// One instance serves both writes (PersistenceEngine) and queries (QueryEngine) on one store
	/// channel, holding at most one open transaction unit.
	/// </summary>
	public class SQLEngine: PersistenceEngine, QueryEngine
	{
		 /// <summary>
		 /// A node stands for one type reachable from a root type through reference or indexed
		 /// properties; per-query marks select which nodes become joined tables.
		 /// </summary>
		 internal class QueryDataNode
		{
			/// <summary>
			/// Outer engine whose ShortTableSuffix counter supplies each node's table alias.
			/// </summary>
			private SQLEngine _AP_this;

			internal SQLEngine.QueryDataNode _parent;

			/// <summary>
			/// Created on the first AddChild; null means the node has no children.
			/// </summary>
			internal IJList _children;

			/// <summary>
			/// Name of the parent's property that leads here; for a root node, the root type name.
			/// </summary>
			internal string _propertyName;

			internal DataHolderClass _dhc;

			/// <summary>
			/// Per-query flag, cleared by Reset at the start of every BuildQuery because trees are
			/// cached and reused.
			/// </summary>
			internal bool _marked;

			/// <summary>
			/// Unique within one tree: the first node built after the counter is reset gets "m",
			/// later ones "s1", "s2" and so on.
			/// </summary>
			internal string _tableNameAlias;

			internal  QueryDataNode(SQLEngine _AP_this, SQLEngine.QueryDataNode parent, DataHolderClass dhc, string propName)
			{
				this._AP_this = _AP_this;
				_parent = parent;
				_dhc = dhc;
				_propertyName = propName;
				// BuildQuery resets the counter just before building a tree, and the root is
				// constructed first, so every root gets "m".
				if (this._AP_this.ShortTableSuffix == 0)
				{
					_tableNameAlias = "m";
				}
				else
				{
					_tableNameAlias = "s" + this._AP_this.ShortTableSuffix;
				}
				this._AP_this.ShortTableSuffix++;
			}

			internal virtual void  AddChild(SQLEngine.QueryDataNode on)
			{
				if (_children == null)
				{
					_children = new JArrayList();
				}
				_children.Add(on);
			}

			/// <summary>
			/// Linear search returning the first child with that property name, or null when there
			/// is none.
			/// </summary>
			internal virtual SQLEngine.QueryDataNode GetChildByPropertyName(string name)
			{
				SQLEngine.QueryDataNode child;
				if (_children != null)
				{
					for (int i = 0; i < _children.Size(); i++)
					{
						child = (SQLEngine.QueryDataNode) _children.Get(i);
						if (child.GetPropertyName().Equals(name))
						{
							return child;
						}
					}
				}
				return null;
			}

			private string GetPropertyName()
			{
				return _propertyName;
			}

			internal virtual void  Mark()
			{
				_marked = true;
			}

			internal virtual bool IsMarked()
			{
				return _marked;
			}

			/// <summary>
			/// Clears marks on the whole subtree so a reused tree starts each query unmarked.
			/// </summary>
			internal virtual void  Reset()
			{
				_marked = false;
				if (_children != null)
				{
					for (int i = 0; i < _children.Size(); i++)
					{
						((SQLEngine.QueryDataNode) _children.Get(i)).Reset();
					}
				}
			}

			/// <summary>
			/// Counts marked nodes whose parent is absent or unmarked, so each counted node heads
			/// one connected group. Example: root marked, child unmarked, grandchild marked gives
			/// 2.
			/// </summary>
			public virtual int MarkedRoots()
			{
				int count = 0;
				int i;
				SQLEngine.QueryDataNode qdn;

				if (_marked && ((_parent == null) || !_parent.IsMarked()))
				{
					count = 1;
				}
				if (_children != null)
				{
					for (i = 0; i < _children.Size(); i++)
					{
						qdn = (SQLEngine.QueryDataNode) _children.Get(i);
						count += qdn.MarkedRoots();
					}
				}
				return count;
			}

			/// <summary>
			/// One pass that fills a gap of unmarked nodes between a marked ancestor and a marked
			/// descendant; BuildQuery repeats it until MarkedRoots returns 1.
			/// </summary>
			public virtual void  ConsolidateRoots()
			{
				FindMissingMarked(_marked, false);
			}

			/// <summary>
			/// fMarked means a marked node lies above; fNotMarked means an unmarked node lies below
			/// it. Reaching a marked node with both set returns true, and each unmarked node on the
			/// way back up marks itself and passes true on. Example: marked root, unmarked A and B,
			/// marked C: C returns true, so B and then A are marked.
			/// </summary>
			private bool FindMissingMarked(bool fMarked, bool fNotMarked)
			{
				int i;
				SQLEngine.QueryDataNode qdn;

				if (fMarked && fNotMarked && _marked)
				{
					return true;
				}
				if (_children != null)
				{
					if (_marked)
					{
						fMarked = true;
					}
					if (fMarked && (!_marked))
					{
						fNotMarked = true;
					}
					for (i = 0; i < _children.Size(); i++)
					{
						qdn = (SQLEngine.QueryDataNode) _children.Get(i);
						if (qdn.FindMissingMarked(fMarked, fNotMarked))
						{
							if (!_marked)
							{
								_marked = true;
								return true;
							}
						}
					}
				}
				return false;
			}

			public virtual SQLEngine.QueryDataNode GetParent()
			{
				return _parent;
			}

			public virtual DataHolderClass GetDataHolderClass()
			{
				return _dhc;
			}

			public virtual SQLEngine.QueryDataNode GetTopMarkedNode()
			{
				if (_marked)
				{
					return this;
				}
				if (_children != null)
				{
					for (int i = 0; i < _children.Size(); i++)
					{
						return ((SQLEngine.QueryDataNode) _children.Get(i)).GetTopMarkedNode();
					}
				}
				return null;
			}

			/// <summary>
			/// Adds a join for every edge whose parent and child are both marked, but recurses
			/// through unmarked nodes too. This is why the marks must form one connected group
			/// first.
			/// </summary>
			public virtual void  SetQueryJoins(SQLQuery query)
			{
				SQLEngine.QueryDataNode child;
				if (_children != null)
				{
					for (int i = 0; i < _children.Size(); i++)
					{
						child = (SQLEngine.QueryDataNode) _children.Get(i);
						if (_marked && child.IsMarked())
						{
							query.AddJoin(_tableNameAlias, _dhc, child.GetPropertyName(), child.GetTableNameAlias());
						}
						child.SetQueryJoins(query);
					}
				}
			}

			public virtual string GetTableNameAlias()
			{
				return _tableNameAlias;
			}
		}

		private const string EMPTY_STRING = "";
		private DBMSBroker _broker;
		private StoreChannelConfig _config;
		private StoreChannel _storeChannel;
		/// <summary>
		/// Non-null only between StartTransaction and StopTransaction; GetChannelUnit hands it out,
		/// and ReleaseChannelUnit leaves it open.
		/// </summary>
		private StoreChannelUnit _currentUnit;
		private static readonly string CLASS_NAME = "com.brilerix.datastore.broker.dbms" + ".SQLEngine";
		private  static readonly BrileRix.Util.Text.TextManager TxtMgr = BrileRix.DataStore.Package.Errors;
       private static BrileRix.Logging.Logger Logger = BrileRix.Logging.Logger.GetLogger(CLASS_NAME);
		/// <summary>
		/// Node trees keyed by root type name, built once and reused. The map itself is locked
		/// while a tree is looked up or built, and each tree is locked while it is marked.
		/// </summary>
		private JHashMap _queryTreeHash;
		/// <summary>
		/// Alias counter that every QueryDataNode constructor reads and increments; it is only
		/// reset and used for building under the _queryTreeHash lock.
		/// </summary>
		private int ShortTableSuffix;

		public SQLEngine(DBMSBroker broker, StoreChannel storeChannel)
		{
			// Must run first, since it creates the tree cache and the alias counter.
			_AP_Init();
			
			_broker = broker;
			_config = broker.GetStoreChannelConfig();
			_storeChannel = storeChannel;
			_currentUnit = null;
		}

		/// <summary>
		/// Builds an update command; Generate fills in its statements, but nothing is executed
		/// here.
		/// </summary>
		public virtual StoreCommand Update(BrileRix.DataStore.Data.DataHolder _object)
		{
			StoreCommand commandFactory = new SQLCommand(_broker, BrileRix.DataStore.Store.StoreCommandType.STORE_COMMAND_UPDATE);
			commandFactory.Generate(_object);
            
			return commandFactory;
		}

		/// <summary>
		/// Writes produce the same command as updates.
		/// </summary>
		public virtual StoreCommand Write(BrileRix.DataStore.Data.DataHolder _object)
		{
			return Update(_object);
		}

		public virtual StoreCommand Delete(BrileRix.DataStore.Data.DataHolder _object)
		{
			StoreCommand commandFactory = new SQLCommand(_broker, BrileRix.DataStore.Store.StoreCommandType.STORE_COMMAND_DELETE);
			commandFactory.Generate(_object);
			return commandFactory;
		}

		/// <summary>
		/// Runs each statement from ListCommands in order on one write unit. Any failure marks the
		/// command Failed and rolls back. Success reports Succeeded and commits, although inside a
		/// transaction both steps are left to StopTransaction.
		/// </summary>
		public virtual void  UpdateObject(DataHolder dh, bool remove)
		{
			StoreCommand command = !remove? Update(dh): Delete(dh);

			if (_broker.HasEnableTrace())
			{
				_broker.AddTrace(command.ToString());
			}

			if (Logger.IsLoggable(BrileRix.Logging.Level.FINER))
			{
				Logger.Finer(command.ToString());
			}

			StoreChannelUnit unit = GetChannelUnit(true);
			IJList cmds = command.ListCommands();

			try
			{
				for (int i = 0; i < cmds.Size(); i++)
				{
					if (Logger.IsLoggable(BrileRix.Logging.Level.FINEST))
					{
						Logger.Finer("SQL execution: " + Support.ToString(cmds.Get(i).ToString()));
					}

					unit.ExecuteCommand(cmds.Get(i).ToString());
				}
			}
			catch (DataStoreException de)
			{
				// Store exceptions propagate unchanged after the rollback, while other exceptions
				// are wrapped with the object's class name.
				ReleaseChannelUnit(unit, false);
				command.Failed();
				throw ;
			}
			catch (Exception e)
			{
				ReleaseChannelUnit(unit, false);
				command.Failed();

				// A thread abort is rethrown as is rather than wrapped.
				if (e is System.Threading.ThreadAbortException)
				{
					throw ;
				}

				string name = dh.GetDataHolderClass().GetName();
				string msg = TxtMgr.GetText("store-object-failed-err", name, e.Message);
				TraceHelper.Error(Logger, msg);
				throw new DomainBrokerException(msg);
			} 
			
			// Succeeded is reported before the commit in ReleaseChannelUnit.
			command.Succeeded();
			ReleaseChannelUnit(unit, true);
		}

		/// <summary>
		/// Expects ShortTableSuffix to be 0 so that the root, built first, gets alias "m".
		/// </summary>
		private SQLEngine.QueryDataNode BuildQueryNodeTree(string name, DataHolderFactory dhf)
		{
			DataHolderClass dhc = dhf.GetObjectDefinition(name);
			SQLEngine.QueryDataNode root = new SQLEngine.QueryDataNode(this, null, dhc, name);
			GatherQueryNodes(root, dhf);
			return root;
		}

		/// <summary>
		/// Recurses through every reference and indexed property, so the tree covers all types
		/// reachable from the root; a type is not expanded again below itself.
		/// </summary>
		private void  GatherQueryNodes(SQLEngine.QueryDataNode qdn, DataHolderFactory dhf)
		{
			DataHolderClass dhc = qdn._dhc;
			IJList props = dhc.GetProperties();
			for (int j = 0; j < props.Size(); j++)
			{
				DataHolderProperty prop = (DataHolderProperty) props.Get(j);
				if (prop.IsIndexed() || prop.IsReference())
				{
					DataHolderClass subClass = dhf.GetObjectDefinition(prop.GetTypeName());
					SQLEngine.QueryDataNode child = new SQLEngine.QueryDataNode(this, qdn, subClass, prop.GetName());
					qdn.AddChild(child);
					// A type already present among the ancestors gets its node but is not expanded
					// again, so cycles between types end the recursion.
					bool seen = false;
					for (SQLEngine.QueryDataNode a = qdn; a != null; a = a.GetParent())
					{
						if (a._dhc.GetName().Equals(subClass.GetName()))
						{
							seen = true;
						}
					}
					if (!seen)
					{
						GatherQueryNodes(child, dhf);
					}
				}
			}
		}

		/// <summary>
		/// The rootPath starts with the root type name, and its remaining property names lead to
		/// the main type whose rows are returned. Criterion properties come first, then any
		/// order-by properties, and each one's property path is walked through the tree to a table
		/// alias and column. Joins come from the marked nodes once they are connected.
		/// </summary>
		public virtual SimpleQuery BuildQuery(IJList rootPath, Criterion criterion, IJList orderByProperties, DataHolderFactory factory)
		{
			SQLQuery sqlQuery = null;
			IJList orderBy = null;

			if (Logger.IsLoggable(BrileRix.Logging.Level.FINER))
			{
				string[] arr=new string[]{"Building query for '", Support.ToString(BrileRix.DataStore.Util.Common.ListToString(rootPath)), "' with SQL constraint '", Support.ToString(criterion != null?criterion.ToSQL():"null"), "'"};
				Logger.Finer(String.Concat(arr));
			}

			// The root type name is also the cache key for the node tree.
			string name = (string) rootPath.Get(0);
			IJList props = DataProperty.GetDataProperties(criterion);
			DataProperty.SetConverter(criterion, _broker.GetTypeConverter());
			// Indexes from propSize on are order-by entries. Example: 2 criterion properties and 1
			// order-by give indexes 0 and 1 for the criterion and 2 for the order-by.
			int propSize = props.Size();
			
			if (orderByProperties != null)
			{
				props.AddAll(orderByProperties);
				orderBy = new JArrayList();
			}
			SQLEngine.QueryDataNode qdn = null;

			lock (_queryTreeHash)
			{
				qdn = (SQLEngine.QueryDataNode)_queryTreeHash.Get(name);
				if (qdn == null)
				{
					// The counter is reset inside the map lock so the new tree's aliases start at
					// "m".
					ShortTableSuffix = 0;
					qdn = BuildQueryNodeTree(name, factory);
					_queryTreeHash.Put(name, qdn);
				}
			}

			// Marks are mutable state on a shared cached tree, so marking and emitting joins hold
			// the tree's lock.
			lock (qdn)
			{
				qdn.Reset();

				SQLEngine.QueryDataNode qdncurr=qdn;
				SQLEngine.QueryDataNode qdntop=qdn;

				if (!qdn._dhc.GetName().Equals(name))
				{
					string msg = TxtMgr.GetText("object-name-not-matching-query-nodes-err", qdn._dhc.GetName(), name);
					TraceHelper.Error(Logger, msg);
					throw new DomainBrokerException(msg);
				}
				// Each later rootPath name must be a child of the previous node, otherwise an
				// invalid-query-path error is thrown.
				for (int i = 1; i < rootPath.Size(); i++)
				{
					string pname = (string) rootPath.Get(i);
					SQLEngine.QueryDataNode child = qdncurr.GetChildByPropertyName(pname);
					if (child != null)
					{
						qdncurr = child;
					}
					else
					{
						string msg = TxtMgr.GetText("invalid-query-path-err", BrileRix.DataStore.Util.Common.ListToString(rootPath), pname);
						TraceHelper.Error(Logger, msg);
						throw new DomainBrokerException(msg);
					}
				}
				// The main type's node is always part of the query.
				qdncurr.Mark();
				for (int j = 0; j < props.Size(); j++)
				{
					bool isOrderBySearch = j >= propSize;

					DataProperty prop = (DataProperty) props.Get(j);
					IJList propNames = prop.GetNames();
					string pname = (string) propNames.Get(0);
			
					SQLEngine.QueryDataNode qdnprop;
					int k = 0;
					// A path beginning with the root type name is resolved from the tree top,
					// skipping that name; any other path is resolved from the main node. Example:
					// ["A","b"] with root A starts at A with k=1.
					if (pname.Equals(name))
					{
						qdnprop = qdntop;
						k = 1;
					}
					else
					{
						qdnprop = qdncurr;
						k = 0;
					}
					qdnprop.Mark();
				
					string spname = null;
					// A name that matches a child moves the walk onto it; criterion paths mark
					// every step, order-by paths only their starting node. Only the last name may
					// fail to match, since it names a plain property of the node reached. Example:
					// ["b","c"] moves to child b, then looks up property c on b's class.
					for (; k < propNames.Size(); k++)
					{
						spname = (string) propNames.Get(k);
			
						SQLEngine.QueryDataNode child = qdnprop.GetChildByPropertyName(spname);
						if (child != null)
						{
							qdnprop = child;
							if (!isOrderBySearch)
							{
								qdnprop.Mark();
							}
						}
						else if (k != propNames.Size() - 1)
						{
							string msg = TxtMgr.GetText("invalid-constraint-path-err", BrileRix.DataStore.Util.Common.ListToString(propNames), spname);
							TraceHelper.Error(Logger, msg);
							throw new DomainBrokerException(msg);
						}
					}
					// spname is still null only when the path is the root type name alone, so that
					// name becomes the property.
					if (spname == null)
					{
						spname = (string) propNames.Get(0);
					}

					DataHolderProperty dhp = qdnprop.GetDataHolderClass().GetProperty(spname);
					if (dhp == null)
					{
						string msg = TxtMgr.GetText("property-name-not-found-err", BrileRix.DataStore.Util.Common.ListToString(rootPath), BrileRix.DataStore.Util.Common.ListToString(propNames), qdnprop.GetDataHolderClass().GetName(), spname);
						TraceHelper.Error(Logger, msg);
						throw new DomainBrokerException(msg);
					}
					Column column = (Column) dhp.GetSchemaMapping(_config);
					if (!isOrderBySearch)
					{
						// The criterion renders this property as alias plus column name,
						// converting to the column's type.
						prop.SetSQLInfo(qdnprop.GetTableNameAlias(), column.GetName(), column.GetTypeClass());
					}
					else
					{
						// Ascending when the entry is an OrderByAsc, descending otherwise.
						orderBy.Add(new SQLQuery.OrderByClause(qdnprop.GetDataHolderClass().GetName(), qdnprop.GetTableNameAlias(), column.GetName(), prop is OrderByAsc));
					}
				}
				// Joins only link a marked parent to a marked child, so gaps are filled until one
				// connected group remains.
				while (qdntop.MarkedRoots() != 1)
				{
					qdntop.ConsolidateRoots();
				}

				// The main table is the rootPath's final node, and joins come from the whole tree.
				sqlQuery = new SQLQuery(qdncurr.GetDataHolderClass().GetName(), _broker, this, factory);
				
				qdn.SetQueryJoins(sqlQuery);
				sqlQuery.SetQueryCriterion(criterion);
				sqlQuery.SetMainTable(qdncurr.GetTableNameAlias(), qdncurr.GetDataHolderClass());

				if (orderBy != null)
				{
					sqlQuery.SetOrderByClause(orderBy);
				}
			}

			if (Logger.IsLoggable(BrileRix.Logging.Level.FINER))
			{
				Logger.Finer("Built query " + Support.ToString(sqlQuery.ToString()));
			}

			return sqlQuery;
		}

		/// <summary>
		/// Expects the SQL to return the count in the first column of its first row; no row at all
		/// throws InvalidOperationException.
		/// </summary>
		public virtual int Count(string query)
		{
			int count = 0;
			StoreChannelUnit unit = GetChannelUnit(false);

			if (Logger.IsLoggable(BrileRix.Logging.Level.FINER))
			{
				Logger.Finer(query);
			}

			try
			{
				QueryResult result = unit.ExecuteQuery(query);
				if (result.Next())
				{
					count = result.GetInt(1);
				}
				else
				{
					string msg = TxtMgr.GetText("count-no-result-err", query);
					throw new InvalidOperationException(msg);
				}

				result.Release();
			}
			finally
			{
				// Read-only use, so the unit is rolled back unless it belongs to an open
				// transaction.
				ReleaseChannelUnit(unit, false);
			}
			return count;
		}

		/// <summary>
		/// Passes skip and count to ProcessClass unchanged, on one unit that is released even if
		/// reading fails.
		/// </summary>
		internal virtual IJList Read(SQLQuery query, DataHolderFactory factory, int skip, int count)
		{
			StoreChannelUnit unit = GetChannelUnit(false);
			IJList output;
			try
			{
				output = ProcessClass(query.ToSQL(), query.GetMainTypeName(), query, factory, unit, null, skip, count);
			}
			finally
			{
				ReleaseChannelUnit(unit, false);
			}
			return output;
		}

		/// <summary>
		/// With select null, builds "select * from &lt;table&gt; where &lt;constraint&gt;" plus
		/// this type's order-by. A first pass over the rows fills scalar properties and records
		/// bare reference keys, and the result is released before a second pass. That second pass
		/// issues nested selects on the same unit to replace each reference with its full object
		/// and to load each indexed collection.
		/// </summary>
		private IJList ProcessClass(string select, string name, SQLQuery sqlQuery, DataHolderFactory factory, StoreChannelUnit unit, string constraint, int skip, int count)
		{
			Table table;
			DataHolderClass dhc = factory.GetObjectDefinition(name);
			IJList props = dhc.GetProperties();

			if (select == null)
			{
				table = (Table) dhc.GetSchemaMapping(_config);
				StringBuilder query = new StringBuilder("select * from ");
				query.Append(table.GetName()).Append(" ");
				if (constraint != null)
				{
					query.Append("where ").Append(constraint);
				}
				sqlQuery.AddOrderBy(name, query, false);

				select = query.ToString();
			}

			if (Logger.IsLoggable(BrileRix.Logging.Level.FINER))
			{
				Logger.Finer(select);
			}

			QueryResult result = null;
			result = unit.ExecuteQuery(select);

			IJList output = new JArrayList();

			// The first skip rows are dropped, then up to count rows are read. A negative count
			// never reaches 0, so -1 reads everything. Example: skip=2, count=3 reads rows 3 to 5.
			while (result.Next() && count != 0)
			{
				if (skip > 0)
				{
					skip--;
				}
				else 
				{
					if (count > 0)
					{
						count--;
					}

					DataHolder dh1 = dhc.NewInstance();
				
					for (int j = 0; j < props.Size(); j++)
					{
						DataHolderProperty prop = (DataHolderProperty) props.Get(j);
						Column column = (Column)prop.GetSchemaMapping(_config);

						if (prop.IsReference())
						{
							DataHolderClass ddhc = factory.GetObjectDefinition(prop.GetTypeName());
							// Placeholder instance holding only the referenced object's key,
							// resolved in the second pass.
							DataHolder dh2 = ddhc.NewInstance();
							string key = GetKeyProperty(dh2, _config);
							// A zero or null key leaves the reference unset, so the second pass
							// skips it.
							if (SetValue(column, result, dh2, key))
							{
								dh1.Set(prop.GetName(), dh2);
							}
						}
						else if (!prop.IsIndexed())
						{
							SetValue(column, result, dh1, prop.GetName());
						}
					}

					// Objects are marked persisted before any nested loading.
					dh1.Persisted();
					output.Add(dh1);
				}
			}

			result.Release();

			for (int i = 0; i < output.Size(); i++)
			{
				DataHolder dh1 = (DataHolder) output.Get(i);
				for (int k = 0; k < props.Size(); k++)
				{
					DataHolderProperty prop = (DataHolderProperty) props.Get(k);
					if (prop.IsReference())
					{
						DataHolder dh2 = (DataHolder) dh1.Get(prop.GetName());
						if (dh2 == null)
						{
							continue;
						}
						DataHolderClass ddhc = factory.GetObjectDefinition(prop.GetTypeName());
						table = (Table) ddhc.GetSchemaMapping(_config);
						Column column = table.GetKeyColumn();
						string key = column.GetHolderReference().GetName();

						object val = dh2.Get(key);
						// The key is converted from the property's type to the key column's type
						// before it is rendered as a literal.
						val = _broker.GetTypeConverter().Convert(prop.GetTypeClass(), column.GetTypeClass(), val);

						constraint = (new StringBuilder(Support.ToString(column.GetName())).Append("=").Append(ToSQLLiteral(val))).ToString();
						IJList refs = ProcessClass(null, prop.GetTypeName(), sqlQuery, factory, unit, constraint, 0, -1);
						// Exactly one referenced row is required; zero or several throw, reporting
						// the count found.
						if (refs.Size() == 1)
						{
							dh1.Set(prop.GetName(), refs.Get(0));
						}
						else
						{
							string msg = TxtMgr.GetText("more-than-one-object-ref-err", name, prop.GetName(), new JInteger(refs.Size()));
							TraceHelper.Error(Logger, msg);
							throw new DomainBrokerException(msg);
						}
					
					}
					else if (prop.IsIndexed())
					{
						// Indexed children are the rows of the element table whose key-ref column
						// equals this object's key.
						string key = GetKeyProperty(dh1, _config);
						object val = dh1.Get(key);
						DataHolderClass ddhc = factory.GetObjectDefinition(prop.GetTypeName());
						table = (Table) ddhc.GetSchemaMapping(_config);
						DataHolderProperty kprop = dh1.GetDataHolderClass().GetProperty(key);

						Column column = table.GetKeyRefColumn();
						val = _broker.GetTypeConverter().Convert(kprop.GetTypeClass(), column.GetTypeClass(), val);

						constraint = Support.ToString(column.GetName()) + "=" + Support.ToString(ToSQLLiteral(val));
						IJList subs = ProcessClass(null, prop.GetTypeName(), sqlQuery, factory, unit, constraint, 0, -1);
						for (int n = 0; n < subs.Size(); n++)
						{
							dh1.Add(prop.GetName(), subs.Get(n));
						}
					}
				}
			}
			return output;
		}

		/// <summary>
		/// Strings are quoted with embedded quotes doubled, so it's becomes 'it''s'; other values
		/// are written with ToString and no quotes.
		/// </summary>
		private static string ToSQLLiteral(object val)
		{
			string s = val as string;
			if (s != null)
			{
				return "'" + s.Replace("'", "''") + "'";
			}
			return val.ToString();
		}

		/// <summary>
		/// Stores one column value under propName and reports whether it counts as present:
		/// non-zero for int and long, non-null for string and date. Example: an int column holding
		/// 0 is stored, but the method returns false. Column types other than these four throw.
		/// </summary>
		private bool SetValue(Column col, QueryResult result, DataHolder dh, string propName)
		{
			if (col.GetTypeClass() == typeof(JInteger))
			{
				int val = result.GetInt(col.GetName());
				dh.Set(propName, val);
				return val != 0;
			}
			else if (col.GetTypeClass() == typeof(String))
			{
				string val = result.GetString(col.GetName());
				if (val == null)
				{
					// A null string becomes "" (and so counts as present) unless the column is a
					// key or key-ref or the preserve-null-strings option is set.
					if (!col.IsKeyRef() && !col.IsKey() && !_broker.HasOption(Broker_Constants.OPTION_PRESERVE_SQL_NULL_STRINGS))
					{
						val = "";
					}
				}
				dh.Set(propName, val);
				return val != null;
			}
			else if (col.GetTypeClass() == typeof(JLong))
			{
				long val = result.GetLong(col.GetName());

				// A long column whose holder property is a date is stored as a JDate built from
				// that long.
				if (col.GetHolderReference().GetTypeClass() == typeof(JDate))
				{
					dh.Set(propName, new JDate(val));
				}
				else
				{
					dh.Set(propName, val);
				}
				return val != 0;
			}
			else if (col.GetTypeClass() == typeof(JDate))
			{
				JDate val = result.GetTimestamp(col.GetName());

				if (col.GetHolderReference().GetTypeClass() == typeof(JDate))
				{
					dh.Set(propName, val);
				}
				else if (col.GetHolderReference().GetTypeClass() == typeof(JLong))
				{
					// A null timestamp leaves a long property unset.
					if (val != null)
					{
						dh.Set(propName, val.GetTime());
					}
				}
				else if (col.GetHolderReference().GetTypeClass() == typeof(String))
				{
					TypeConverter tc = _broker.GetTypeConverter();
					dh.Set(propName, tc.ConvertToString(val));
				}
				return val != null;
			}

			string msg = TxtMgr.GetText("non-supported-SQL-type-err", col.GetTypeClass().FullName);
			TraceHelper.Error(Logger, msg);
			throw new DomainBrokerException(msg);
		}

		/// <summary>
		/// Returns the name of the holder property mapped to the table's key column, or null when
		/// the table has no key column.
		/// </summary>
		public static string GetKeyProperty(DataHolder dh, StoreChannelConfig config)
		{
			Table table = (Table) dh.GetDataHolderClass().GetSchemaMapping(config);
			Column column = table.GetKeyColumn();
			return column != null?((column.GetHolderReference())).GetName(): null;
		}

		public static object GetKeyValue(DataHolder dh, StoreChannelConfig config)
		{
			string keyPropName = GetKeyProperty(dh, config);
			return keyPropName != null?dh.Get(keyPropName): null;
		}

		/// <summary>
		/// While a transaction is open, its unit is returned whatever writeAccess asks for.
		/// </summary>
		internal virtual StoreChannelUnit GetChannelUnit(bool writeAccess)
		{
			if (_currentUnit != null)
			{
				return _currentUnit;
			}
			else
			{
				return _storeChannel.CheckOut(writeAccess);
			}
		}

		/// <summary>
		/// Units other than the transaction unit are committed or rolled back and then released
		/// here; the transaction unit is left to StopTransaction.
		/// </summary>
		internal virtual void  ReleaseChannelUnit(StoreChannelUnit unit, bool commit)
		{
			if (unit == _currentUnit)
			{
				return ;
			}
			if (commit)
			{
				unit.Commit(null);
			}
			else
			{
				unit.Rollback(null);
			}
			unit.Release();
		}

		public virtual bool HasTransaction()
		{
			return (_currentUnit != null);
		}

		/// <summary>
		/// Calling it again while a transaction is open has no effect; otherwise a write unit is
		/// checked out and kept.
		/// </summary>
		public virtual void  StartTransaction()
		{
			if (_currentUnit == null)
			{
				_currentUnit = GetChannelUnit(true);
			}
		}

		/// <summary>
		/// Calling this with no transaction open throws instead of doing nothing.
		/// </summary>
		public virtual void  StopTransaction(bool commit)
		{
			if (_currentUnit == null)
			{
				string msg = TxtMgr.GetText("no-transaction-in-progress-err");
				TraceHelper.Error(Logger, msg);
				throw new DomainBrokerException(msg);
			}
			if (commit)
			{
				_currentUnit.Commit(null);
			}
			else
			{
				_currentUnit.Rollback(null);
			}
			_currentUnit.Release();
			_currentUnit = null;
		}

		/// <summary>
		/// Any open transaction is rolled back before the channel is closed, and the channel is
		/// cleared so a second Close skips it.
		/// </summary>
		public virtual void  Close()
		{
			if (HasTransaction())
			{
				StopTransaction(false);
			}
			if (_storeChannel != null)
			{
				_storeChannel.Close();
				_storeChannel = null;
			}
		}

		/// <summary>
		/// Selects max of the OID key column in each table that has one and returns the largest, or
		/// 0 when no table has a row. Example: maxima 17 and 42 give 42. Only int and long OID
		/// columns are accepted.
		/// </summary>
		public virtual long GetMaximumOID(DatabaseSchema schema)
		{

			long maxoid = 0;
			StoreChannelUnit unit = GetChannelUnit(false);
            
			for (int j = 0; j < schema.Size(); j++)
			{
				Table table = (Table) schema.Get(j);
				Column column = table.GetKeyOIDColumn();
				if (column == null)
				{
					continue;
				}
				if (! (column.GetTypeClass() == typeof(JInteger) || column.GetTypeClass() == typeof(JLong)))
				{
					string msg = TxtMgr.GetText("oid-type-not-supported-err", table.GetName(), column.GetName(), column.GetTypeClass().FullName);
					TraceHelper.Error(Logger, msg);
					throw new DomainBrokerException(msg);
				}
			
				StringBuilder sql = (new StringBuilder("select max(")).Append(column.GetName()).Append(") from ").Append(table.GetName());

				string query = sql.ToString();
				if (Logger.IsLoggable(BrileRix.Logging.Level.FINER))
				{
					Logger.Finer(query);
				}
				QueryResult result = unit.ExecuteQuery(query);
				long oid = 0;
				if (result.Next())
				{
					if (column.GetTypeClass() == typeof(JInteger))
					{
						int val = result.GetInt(1);
						oid = val;
					}
					else if (column.GetTypeClass() == typeof(JLong))
					{
						oid = result.GetLong(1);
					}
				}
				result.Release();
				if (oid > maxoid)
				{
					maxoid = oid;
				}
			}
			ReleaseChannelUnit(unit, false);
			return maxoid;
		}

		private void _AP_Init()
		{
			_queryTreeHash = new JHashMap();
			ShortTableSuffix = 0;
		}
	}
}
