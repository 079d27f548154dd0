/*
 * Builds the SQL insert, update and delete statements needed to store a DataHolder and the holders
 * it references or lists, keeping each statement as a StringBuilder in _list. Generate runs
 * Process, which picks a statement kind from the holder's persistence and change state, recurses
 * into referenced and listed child holders, and adds the holder's own statement last, so child
 * statements come first. Outside tracing, Process also updates holder state and records the
 * previous values in _changes so that Failed can restore them. Trace builds the same statements
 * into a separate list without recording changes.
 */
using System;
using System.Text;
using BrileRix.Framework;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.DataStore.Util;
using BrileRix.DataStore.Data;
using BrileRix.DataStore.Store;
using BrileRix.DataStore.Store.DBMS;
using BrileRix.System_Mappings;
using StringBuilder = System.Text.StringBuilder;
using String = System.String;
using Object = System.Object;
namespace BrileRix.DataStore.Broker.DBMS {
	using Common = BrileRix.DataStore.Util.Common;
    public class SQLCommand : StoreCommand {
        /// <summary>
        /// One undo entry for Failed: Mode 1 keeps the prior persistent flag as a JBoolean, Mode 2
        /// the changed-property list and Mode 3 the removed-holder list.
        /// </summary>
        internal class DataChangesRecord {
            internal DataHolder Dh;

            internal Object Changes;

            internal int Mode;

            public DataChangesRecord(int mode, DataHolder dh, Object changes) {
                Dh = dh;
                Mode = mode;
                Changes = changes;
            }
        }
        #region Instance Fields
        /// <summary>
        /// These values match the literals 1, 2 and 3 passed to RecordChanges and tested in Failed.
        /// </summary>
        private const int SQL_NONE = 0;

        private const int SQL_INSERT = 1;

        private const int SQL_UPDATE = 2;

        private const int SQL_DELETE = 3;

        /// <summary>
        /// Holds StringBuilder entries only; ToString and Trace cast each entry back.
        /// </summary>
        protected internal IJList _list;

        /// <summary>
        /// Only SQL_DELETE changes behavior; any other value lets Process choose insert, update or
        /// nothing for each holder.
        /// </summary>
        private int _mode;

        private DBMSBroker _broker;

        private DBMSConfig _storeConfig;

        private TypeConverter _converter;
        #endregion Instance Fields

        #region Constructors
        /// <summary>
        /// A mode of 3 deletes the whole graph; any other value gives automatic selection.
        /// </summary>
        public SQLCommand(DBMSBroker broker, int mode) {
            _mode = mode;
            _list = new JArrayList();
            _changes = new JArrayList();

            _storeConfig = (DBMSConfig) broker.GetStoreChannelConfig();
            _broker = broker;
            // Every value in a generated statement goes through this converter, so quoting and
            // literal formats come from the broker's converter.
            _converter = _broker.GetTypeConverter();
        }

        #endregion Constructors

        #region Public Methods
        public virtual IJList ListCommands() {
            return _list;
        }

        public override string ToString() {
            var buffer = new StringBuilder();

            for (var i = 0; i < _list.Size(); i++) {
                var tmpBuffer = (StringBuilder) _list.Get(i);
                buffer.Append(tmpBuffer).Append("\n");
            }

            return buffer.ToString();
        }

        public virtual void Generate(DataHolder dh) {
            if (_mode == SQL_DELETE) {
                Process(dh, null, SQL_DELETE, false);
            }
            else {
                Process(dh, null, SQL_NONE, false);
            }
        }

        public virtual StringBuilder Trace(DataHolder dh) {
            // The real list is set aside so that traced statements stay apart from generated ones,
            // and it is put back afterwards.
            var saveList = _list;

            _list = new JArrayList();

            if (_mode == SQL_DELETE) {
                Process(dh, null, SQL_DELETE, true);
            }
            else {
                Process(dh, null, SQL_NONE, true);
            }

            var buffer = new StringBuilder();

            for (var i = 0; i < _list.Size(); i++) {
                var tmpBuffer = (StringBuilder) _list.Get(i);
                buffer.Append(tmpBuffer).Append("\n");
            }

            _list = saveList;
            return buffer;
        }

        #endregion Public Methods

        #region Methods
        private String ModeToString(int mode) {
            switch (mode) {
                case SQL_NONE:
                    return "SQL_NONE";

                case SQL_INSERT:
                    return "SQL_INSERT";

                case SQL_DELETE:
                    return "SQL_DELETE";

                case SQL_UPDATE:
                    return "SQL_UPDATE";
            }

            return "mode=" + mode;
        }

        /// <summary>
        /// context carries the parent's key value when the holder is an element of an indexed list,
        /// and supplies key-reference columns on insert.
        /// </summary>
        private void Process(DataHolder dh, Object context, int mode, bool trace) {
            String sep = null;
            String sep2 = null;
            IJList list = null;
            var hasWhere = false;

            // A non-persistent holder gets an insert; a persistent holder that is not up to date
            // first deletes its removed children, then gets an update if it has changed
            // properties; otherwise mode stays SQL_NONE, which emits no statement for this holder
            // but still walks its references and lists.
            if (mode == SQL_NONE) {
                if (!dh.IsPersistent()) {
                    mode = SQL_INSERT;
                }
                else if (!dh.IsUpToDate()) {
                    if (dh.GetRemovedDataHolderProperties() != null) {
                        list = dh.GetRemovedDataHolderProperties();

                        for (var i = 0; i < list.Size(); i++) {
                            var d = (DataHolder) list.Get(i);
                            // These deletes enter _list before this holder's own statement.
                            Process(d, context, SQL_DELETE, trace);
                        }

                        // The removed list is recorded before it is cleared so Failed can put it
                        // back.
                        if (!trace) {
                            RecordChanges(3, dh, list);
                            dh.SetRemovedDataHolderProperties(null);
                        }
                    }

                    // From here on, list holds the changed-property names; the update branches
                    // test membership in it, and it is never null when mode is SQL_UPDATE.
                    if (dh.GetChangedProperties() != null) {
                        list = dh.GetChangedProperties();
                        mode = SQL_UPDATE;
                    }
                }
            }

            if (Logger.IsLoggable(Level.FINER)) {
                Logger.Finer("SQLCommand(" + Framework.Support.ToString(dh.GetDataHolderClass().GetName()) + ") - " + Framework.Support.ToString(ModeToString(mode)) + Framework.Support.ToString(context == null ? "" : "ctx: " + Framework.Support.ToString(context.ToString())));
            }

            StringBuilder buffer = null;
            StringBuilder buffer2 = null;

            if (mode != SQL_NONE) {
                buffer = new StringBuilder();
                buffer2 = new StringBuilder();
            }

            var table = (BrileRix.DataStore.Store.DBMS.SchemaManager.Table) dh.GetDataHolderClass().GetSchemaMapping(_storeConfig);

            switch (mode) {
                case SQL_INSERT:
                    // Separators start as an opening parenthesis and turn into commas after the
                    // first item, giving insert into T (a,b) values ('x',1).
                    sep = "(";
                    sep2 = "(";

                    buffer.Append("insert into ").Append(table.GetName()).Append(" ");
                    break;

                case SQL_UPDATE:
                    // The set part becomes " set a='x',b=2" and the where part " k=5", with
                    // further where terms joined by " and ".
                    sep = " ";
                    sep2 = " ";

                    buffer.Append("update ").Append(table.GetName()).Append(" set");
                    // When a key property exists, the update and delete match on key columns only;
                    // otherwise they match on the other columns.
                    hasWhere = SQLEngine.GetKeyProperty(dh, _storeConfig) != null;
                    break;

                case SQL_DELETE:
                    sep = " ";

                    buffer.Append("delete from ").Append(table.GetName()).Append(" where ");
                    hasWhere = SQLEngine.GetKeyProperty(dh, _storeConfig) != null;
                    break;
            }

            var objClass = dh.GetDataHolderClass();
            var propList = objClass.GetProperties();

            for (var i = 0; i < propList.Size(); i++) {
                var prop = (DataHolderProperty) propList.Get(i);
                var column = (BrileRix.DataStore.Store.DBMS.SchemaManager.Column) prop.GetSchemaMapping(_storeConfig);
                var value = dh.Get(prop.GetName());

                // For an insert, the column name is written before the recursion and the value
                // after it, so the referenced holder is inserted and given its key before
                // GetKeyValue reads it; its statement also enters _list ahead of this one.
                if (prop.IsReference()) {
                    if (value != null) {
                        if (mode == SQL_INSERT) {
                            buffer.Append(sep).Append(column.GetName());
                            sep = ",";
                        }

                        Process((DataHolder) value, context, mode == SQL_DELETE ? SQL_DELETE : SQL_NONE, trace);

                        if (mode == SQL_INSERT) {
                            var key = SQLEngine.GetKeyValue((DataHolder) value, _storeConfig);

                            buffer2.Append(sep2);
                            sep2 = ",";
                            StringBufferSupport.Append(buffer2, _converter.Convert(prop.GetTypeClass(), column.GetTypeClass(), key));
                        }
                    }

                    // A changed reference is written as the referenced key, or as the null literal
                    // when the reference was cleared.
                    if (mode == SQL_UPDATE) {
                        if (list.Contains(prop.GetName())) {
                            Object key1 = null;

                            if (value != null) {
                                key1 = SQLEngine.GetKeyValue((DataHolder) value, _storeConfig);
                            }

                            buffer.Append(sep).Append(column.GetName()).Append("=");
                            StringBufferSupport.Append(buffer, _converter.Convert(prop.GetTypeClass(), column.GetTypeClass(), key1));
                            sep = ",";
                        }
                    }
                }
                else if (prop.IsIndexed()) {
                    if (value != null) {
                        // Each list element gets this holder's key as context so that its
                        // key-reference column can point back here.
                        var childContext = SQLEngine.GetKeyValue(dh, _storeConfig);

                        var list1 = (IJList) value;

                        for (var j = 0; j < list1.Size(); j++) {
                            var d = (DataHolder) list1.Get(j);

                            if (d != null) {
                                Process(d, childContext, mode == SQL_DELETE ? SQL_DELETE : SQL_NONE, trace);
                            }
                        }
                    }
                }
                else {
                    switch (mode) {
                        case SQL_INSERT:
                            // A missing object id is generated by the broker, and the converted
                            // value is stored on the holder so that later key lookups, including
                            // childContext for lists, see it; this also happens during tracing.
                            if (column.IsKeyOid()) {
                                if (value == null) {
                                    value = _broker.GenerateUniqueID();
                                }

                                var key3 = DataHolder.Convert(prop, value);
                                dh.Set(prop.GetName(), key3);
                            }
                            else if (column.IsKeyRef()) {
                                // A key reference falls back to the parent key from context; a
                                // missing or undefined one is an error.
                                if (value == null) {
                                    value = context;
                                }

                                if (value == null ||
                                    !Common.IsDefined(value.ToString())) {
                                    var text = TxtMgr.GetText("key-ref-is-null-err", table.GetName(), column.GetName(), objClass.GetName(), prop.GetName());

                                    TraceHelper.Error(Logger, text);

                                    throw new DomainBrokerException(text);
                                }

                                dh.Set(prop.GetName(), value);
                            }

                            // Columns that are still null are left out of both the column list and
                            // the values list.
                            if (value != null) {
                                buffer.Append(sep).Append(column.GetName());
                                sep = ",";

                                buffer2.Append(sep2);
                                sep2 = ",";

                                StringBufferSupport.Append(buffer2, _converter.Convert(prop.GetTypeClass(), column.GetTypeClass(), value));
                            }

                            break;

                        case SQL_UPDATE:
                            if (list.Contains(prop.GetName())) {
                                if (column.IsKey()) {
                                    var text = TxtMgr.GetText("cannot-update-key-column-err", table.GetName(), column.GetName(), objClass.GetName(), prop.GetName());

                                    text += Framework.Support.ToString(Framework.Support.ToString(objClass.GetName()) + " " + Framework.Support.ToString(prop.GetName()));
                                    TraceHelper.Error(Logger, text);

                                    throw new DomainBrokerException(text);
                                }

                                buffer.Append(sep).Append(column.GetName()).Append("=");
                                StringBufferSupport.Append(buffer, _converter.Convert(prop.GetTypeClass(), column.GetTypeClass(), value));
                                sep = ",";
                            }
                            else if ((value != null && hasWhere && column.IsKey()) || !hasWhere) {
                                buffer2.Append(sep2).Append(column.GetName()).Append("=");
                                StringBufferSupport.Append(buffer2, _converter.Convert(prop.GetTypeClass(), column.GetTypeClass(), value));

                                sep2 = " and ";
                            }

                            break;

                        case SQL_DELETE:
                            // With a key, the statement is key column = key value, and setting i
                            // ends the loop, so properties after this one, including references
                            // and lists, are not visited.
                            if (hasWhere) {
                                column = table.GetKeyColumn();
                                buffer.Append(column.GetName()).Append("=");

                                value = SQLEngine.GetKeyValue(dh, _storeConfig);
                                StringBufferSupport.Append(buffer, _converter.Convert(prop.GetTypeClass(), column.GetTypeClass(), value));

                                i = propList.Size();
                            }
                            else if (value != null) {
                                buffer.Append(sep).Append(column.GetName()).Append("=");
                                StringBufferSupport.Append(buffer, _converter.Convert(prop.GetTypeClass(), column.GetTypeClass(), value));
                                sep = " and ";
                            }

                            break;
                    }
                }
            }

            switch (mode) {
                case SQL_INSERT:
                    buffer.Append(") values ");
                    buffer2.Append(")");
                    buffer.Append(buffer2);

                    // The prior persistent flag is recorded before Persisted is called so Failed
                    // can restore it.
                    if (!trace) {
                        RecordChanges(1, dh, dh.IsPersistent());
                        dh.Persisted();
                    }

                    break;

                case SQL_UPDATE:
                    buffer.Append(" where");
                    buffer.Append(buffer2);

                    // The changed list is recorded before it is cleared, for the same reason.
                    if (!trace) {
                        RecordChanges(2, dh, list);
                        dh.SetChangedProperties(null);
                    }

                    break;
            }

            // Delete statements need no closing step and are added as built; SQL_NONE adds
            // nothing.
            if (mode != SQL_NONE) {
                Add(buffer);

                if (Logger.IsLoggable(Level.FINER)) {
                    Logger.Finer("SQLCommand(" + Framework.Support.ToString(dh.GetDataHolderClass().GetName()) + ") -> " + Framework.Support.ToString(buffer.ToString()));
                }
            }
        }

        private void Add(StringBuilder cmd) {
            _list.Add(cmd);
        }
        #endregion Methods

        #region Fields
        private JArrayList _changes;

        private static readonly string CLASS_NAME;

        private static readonly TextManager TxtMgr;

        private static Logger Logger;
        #endregion Fields

        #region Methods
        /// <summary>
        /// Records are kept in call order, and Failed replays them in that order.
        /// </summary>
        private void RecordChanges(int mode, DataHolder dh, Object changes) {
            _changes.Add(new DataChangesRecord(mode, dh, changes));
        }

        private void RecordChanges(int mode, DataHolder dh, bool changes) {
            _changes.Add(new DataChangesRecord(mode, dh, new JBoolean(changes)));
        }

        /// <summary>
        /// Nothing to undo on success, since holder state was already updated during generation.
        /// </summary>
        public virtual void Succeeded() {}

        /// <summary>
        /// Puts back the recorded persistent flags, changed-property lists and removed-holder
        /// lists, then drops the records, so a second call does nothing.
        /// </summary>
        public virtual void Failed() {
            if (_changes != null) {
                for (var i = 0; i < _changes.Size(); i++) {
                    var rec = (DataChangesRecord) _changes.Get(i);

                    switch (rec.Mode) {
                        case 1:
                            rec.Dh.SetPersistent(((JBoolean) rec.Changes).BooleanValue());
                            break;

                        case 2:
                            rec.Dh.SetChangedProperties((IJList) rec.Changes);
                            break;

                        case 3:
                            rec.Dh.SetRemovedDataHolderProperties((IJList) rec.Changes);
                            break;
                    }
                }
            }

            _changes = null;
        }

        static SQLCommand() {
            CLASS_NAME = "com.brilerix.datastore.broker.dbms" + ".SQLCommand";
            TxtMgr = Package.Errors;
            Logger = Logger.GetLogger(CLASS_NAME);
        }
        #endregion Methods
    }
}
