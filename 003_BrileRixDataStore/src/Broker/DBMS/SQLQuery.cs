/*
 * Builds SQL select and count statements over a main table and its joined tables, then hands them
 * to an SQLEngine to read rows or count them. Callers register the main table and joins first,
 * because Prepare caches the from/where text in _prepare and _countPrepare once and never rebuilds
 * it. The criterion and ordering are added on each Compile. Reads pass this query, the skip offset
 * and a row count to the engine.
 */
namespace BrileRix.DataStore.Broker.DBMS {
    using System;
    using System.Text;
    using BrileRix.Framework.Util;
    using BrileRix.DataStore.Data;
    using static BrileRix.DataStore.Store.DBMS.SchemaManager;
    using BrileRix.DataStore.Broker.Query;
    public class SQLQuery : SimpleQuery {
        public const int SKIP_NONE = 0;
        /// <summary>
        /// Row count that ReadAll passes to the engine in place of a limit.
        /// </summary>
        public const int COUNT_ALL = -1;

	    /// <summary>
	    /// Join conditions such as "o.K = c.R", joined with " and" into the where clause by
	    /// Prepare.
	    /// </summary>
	    private JArrayList _joins = new JArrayList();
        private DBMSBroker _broker;
        private DataHolderFactory _factory;
        /// <summary>
        /// Maps each alias to its table name; putting an alias again replaces its table, so each
        /// alias appears once in the from list.
        /// </summary>
        private JTreeMap _tables;
        private Criterion _criterion;
        private SQLEngine _engine;
        private string _mainTypeName;
        private string _mainAliasName;
        /// <summary>
        /// Stays null when the main table has no key column, which makes Prepare drop "distinct"
        /// and count with "*".
        /// </summary>
        private string _mainKeyColumn;
        /// <summary>
        /// Cached select text without the criterion or ordering; null until the first Prepare.
        /// </summary>
        private StringBuilder _prepare;
        private StringBuilder _countPrepare;
        /// <summary>
        /// Row offset kept for every later Read and ReadAll until Skip is called again.
        /// </summary>
        private int _skip = 0;
        private IJList _orderByClause = null;

        internal SQLQuery(string name, DBMSBroker broker, SQLEngine engine, DataHolderFactory factory) {
            _mainTypeName = name;
            _factory = factory;
            _broker = broker;
            _tables = new JTreeMap();
            _prepare = null;
            _countPrepare = null;
            _criterion = null;
            _engine = engine;
        }

        public virtual void SetQueryCriterion(Criterion criterion) {
            _criterion = criterion;
        }

        public virtual void SetMainTable(String shortName, DataHolderClass dhc) {
            Table t = (Table)dhc.GetSchemaMapping(_broker.GetStoreChannelConfig());
            Column k = t.GetKeyColumn();
            // Without a key column the previously stored key, initially null, is left unchanged.
            if (k != null) {
                _mainKeyColumn = t.GetKeyColumn().GetName();
            }
            _mainAliasName = shortName;
            _tables.Put(shortName, t.GetName());
        }

        public virtual void AddJoin(String shortName, DataHolderClass dhc, String propertyName, String shortNameRef) {
            String col;
            String colRef;
            Table t = (Table)dhc.GetSchemaMapping(_broker.GetStoreChannelConfig());
            DataHolderProperty dhp = dhc.GetProperty(propertyName);
            String tRef = dhp.GetTypeName();
            DataHolderClass dhcRef = _factory.GetObjectDefinition(tRef);
            Table tableRef = (Table)dhcRef.GetSchemaMapping(_broker.GetStoreChannelConfig());
            // The condition compares the key column of dhc's table with the key-reference column
            // of the table mapped for the property's type.
            col = t.GetKeyColumn().GetName();
            colRef = tableRef.GetKeyRefColumn().GetName();
            // Both aliases are registered, so shortName may repeat the main alias without adding a
            // second from entry.
            _tables.Put(shortName, t.GetName());
            _tables.Put(shortNameRef, tableRef.GetName());
            StringBuilder sb = new StringBuilder();
            sb.Append(shortName).Append(".").Append(col).Append(" = ").Append(shortNameRef).Append(".").Append(colRef);
            _joins.Add(sb);
        }

        private void Prepare() {
            if (_prepare == null) {
                StringBuilder sb = new StringBuilder();
                StringBuilder sq = new StringBuilder("select ");
                StringBuilder cq = new StringBuilder("select count(");
                // With key K, alias m and table T this yields "select distinct m.K, m.* from T m"
                // and "select count(distinct m.K) from T m"; without a key, "select m.* from" and
                // "select count(*) from".
                if (_mainKeyColumn != null) {
                    sq.Append("distinct ");
                    sq.Append(_mainAliasName).Append(".").Append(_mainKeyColumn).Append(", ");
                    cq.Append("distinct ");
                    cq.Append(_mainAliasName).Append(".").Append(_mainKeyColumn);
                }
                else {
                    cq.Append("*");
                }
                sq.Append(_mainAliasName).Append(".* from");
                cq.Append(") from");
                // The main table is listed first, so its alias leads the from list.
                String table = (String)_tables.Get(_mainAliasName);
                sb.Append(" ").Append(table).Append(" ").Append(_mainAliasName);
                IJIterator it = _tables.KeySet().Iterator();
                while(it.HasNext()) {
                    String key = (String)it.Next();
                    // The main alias was already written above and is skipped here.
                    if(key.Equals(_mainAliasName)) {
                        continue;
                    }
                    sb.Append(", ");
                    table = (String)_tables.Get(key);
                    sb.Append(" ").Append(table).Append(" ").Append(key);
                }
                // A where clause exists only when there are joins, which Compile relies on to pick
                // " where " or " and ".
                if (_joins.Size() != 0) {
                    sb.Append(" where");
                    for (int i = 0; i < _joins.Size(); i++) {
                        if (i != 0) {
                            sb.Append(" and");
                        }
                        StringBuilder sb0 = (StringBuilder)_joins.Get(i);
                        sb.Append(" ").Append(sb0);
                    }
                }
                // Both statements share the same from/where text, so a count matches the rows a
                // select would return.
                sq.Append(sb);
                cq.Append(sb);
                _prepare = sq;
                _countPrepare = cq;
           }
        }

        private string Compile(string prepared, bool ordered) {
            StringBuilder query = new StringBuilder(prepared);
            if (_criterion != null) {
                // Without joins Prepare wrote no where, so the criterion starts one; otherwise it
                // is added to the join conditions.
                if (_joins.Size() == 0) {
                    query.Append(" where ");
                }
                else {
                    query.Append(" and ");
                }
                query.Append(_criterion.ToSQL());
            }
            // Count passes false because a single aggregate row needs no ordering.
            if (ordered) {
                // Only order-by clauses whose type name equals the main type name are used.
                AddOrderBy(this._mainTypeName, query, true);
            }
            return query.ToString();
        }

        internal virtual string GetMainTypeName() {
            return _mainTypeName;
        }

        /**
         * Called before executing of a query.
         */
        public virtual void Begin(int options) {
        }
        
        public virtual void End() {
        }

        public virtual IJList ReadAll() {
            return this._engine.Read(this, _factory, _skip, COUNT_ALL);
        }

        public virtual void Skip(int count) {
            _skip = count;
        }

        public virtual IJList Read(int count) {
            return this._engine.Read(this, _factory, _skip, count);
        }

        public virtual int Count() {
            // Prepare must run first because Compile reads the cached count text.
            Prepare();
            string query = Compile(this._countPrepare.ToString(), false);
            return this._engine.Count(query);
        }

        public virtual string ToSQL() {
            // Uses the select text, so only this statement gets the order by.
            Prepare();
            return Compile(this._prepare.ToString(), true);
        }

        public override string ToString() {
            return ToSQL();
        }

        public virtual void SetOrderByClause(IJList orderByElts) {
            _orderByClause = orderByElts;
        }

        /**
         * Order By clause para a clase concreta.
         */
        private IJList GetOrderByClauses(string name) {
            // Returns null when no list was set; a list with no matching type yields an empty
            // list, and neither adds "order by".
            if (_orderByClause != null) {
                JArrayList resp = new JArrayList();
                for (int i = 0; i < _orderByClause.Size(); i++) {
                    OrderByClause clause = (OrderByClause)_orderByClause.Get(i);
                    if (clause.GetTypeName().Equals(name)) {
                        resp.Add(clause);
                    }
                }
                return resp;
            }
            return null;
        }

        public virtual void AddOrderBy(String name, StringBuilder query, bool mainQuery) {
            IJList clauses = GetOrderByClauses(name);
            if (clauses == null) {
                return;
            }
            for (int i = 0; i < clauses.Size(); i++) {
                // The first clause opens " order by " and each later one is separated by ", ".
                if (i == 0) {
                    query.Append(" order by ");
                }
                else {
                    query.Append(", ");
                }
                OrderByClause clause = (OrderByClause)clauses.Get(i);
				// For the main query each column is qualified, e.g. "m.NAME asc"; otherwise only
				// "NAME asc" is written.
				if(mainQuery) {
                query.Append(clause.GetTableAliasName());
                query.Append(".");
                query.Append(clause.GetColumnName());
                query.Append(clause.IsAscendent() ? " asc" : " desc");
				}
				else {
				query.Append(clause.GetColumnName());
				query.Append(clause.IsAscendent() ? " asc" : " desc");
				}
            }
        }

        /**
         * Order By clause.
         */
        public class OrderByClause {
            /// <summary>
            /// Type name that GetOrderByClauses matches against the query's main type name.
            /// </summary>
            private String _typeName;
            private String _colName;
            private bool _asc;
            /// <summary>
            /// Alias used as the qualifier when ordering the main query.
            /// </summary>
            private string _aliasName;
         
            public OrderByClause (String typeName, String aliasName, String colName, bool asc) { 
                _aliasName = aliasName;
                _typeName = typeName;
                _colName = colName;
                _asc = asc;
            }

            public  virtual String GetColumnName() {
                return _colName;
            }

            public  virtual bool IsAscendent() {
                return _asc;
            }

            public virtual  String GetTableAliasName() {
                return _aliasName;
            }

            public virtual string GetTypeName() {
                return _typeName;
            }
        }
   }
}
