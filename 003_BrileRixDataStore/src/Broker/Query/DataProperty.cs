/*
 * Names a query property, possibly a dotted path, and renders it as a column reference once SQL
 * details are attached. Static helpers walk a Criterion tree to collect every DataProperty leaf or
 * to hand every DataValue leaf a TypeConverter. SetSQLInfo has to be called before ToSQL for the
 * output to use a table alias and column name.
 */
namespace BrileRix.DataStore.Broker.Query {
	using System;
	using BrileRix.Xmlaccess.Xml;
	using BrileRix.Framework.Util;
	using BrileRix.Framework.Lang;
	using BrileRix.Util;
	using BrileRix.Util.Text;
	using System.Text;
	
	public class DataProperty : BaseData {
		/// <summary>
		/// Path segments from splitting the raw name on dots, while _rawName keeps the unsplit text
		/// for XML output.
		/// </summary>
		private JArrayList _names;
		private String _rawName;
		private String _tableAlias;
		private String _colName;
		private Type _colType;
		
		private static char PROPERTY_NAMES_SEPARATOR = '.';

		public DataProperty(string name) {
			_names = GetNames(name);
			_rawName = name;
		}

		/// <summary>
		/// Only the first segment of a dotted path, e.g. "order" for "order.total".
		/// </summary>
		public virtual String GetName() {
			return (String)_names.Get(0);
		}

		public override void ToXML(XMLCreator xc) {
			xc.BeginElement("ap:property");
			xc.AddAttr("name", _rawName);
			xc.EndElement();
		}

		public override string ToSQL() {
			// The column name is only used together with an alias; a null alias falls back to the
			// first name segment even when a column was set.
			if(_tableAlias != null) {
				return new StringBuilder(_tableAlias).Append(".").Append(_colName).ToString();
			}
            return GetName();
		}
		
		/// <summary>
		/// Returns an empty list for a null criterion; otherwise properties appear in left-to-right
		/// order, duplicates included.
		/// </summary>
		public static IJList GetDataProperties(Criterion criterion) {
            JArrayList list = new JArrayList();
            if (criterion != null) {
                GatherDataProperties(criterion, list);
            }
            return list;
        }

        public static void SetConverter(Criterion criterion, TypeConverter converter) {
            if (criterion != null) {
                SetDataValueConverter(criterion, converter);
            }
        }

        private static void SetDataValueConverter(Criterion criterion, TypeConverter converter) {
            ObjectQuery left = criterion.GetLeft();
            ObjectQuery right = criterion.GetRight();
            if (left is DataValue) {
                ((DataValue)left).SetConverter(converter);
            }
            else if (left is Criterion) {
                SetDataValueConverter((Criterion)left, converter);
            }
            if (right is DataValue) {
                ((DataValue)right).SetConverter(converter);
            }
            else if (right is Criterion) {
                SetDataValueConverter((Criterion)right, converter);
            }
        }

		private static void GatherDataProperties(Criterion criterion, IJList list) {
            ObjectQuery left = criterion.GetLeft();
            ObjectQuery right = criterion.GetRight();
            if (left is DataProperty) {
                list.Add(left);
            }
            else if (left is Criterion) {
                GatherDataProperties((Criterion)left, list);
            }
            if (right is DataProperty) {
                list.Add(right);
            }
            else if (right is Criterion) {
                GatherDataProperties((Criterion)right, list);
            }
        }

		public virtual IJList GetNames() {
			return _names;
		}

        /// <summary>
        /// Splits at each dot, so "order.total" gives [order, total] and a name with no dot gives a
        /// one-item list holding the whole name; a null name throws at IndexOf.
        /// </summary>
        public static JArrayList GetNames(string name) {
            JArrayList names = new JArrayList();
            int i = name.IndexOf(PROPERTY_NAMES_SEPARATOR);
            if (i != -1) {
                int j = 0;
                while (i != -1) {
                    names.Add(StringSupport.Substring(name, j, i));
                    j = i + 1;
                    i = name.IndexOf(PROPERTY_NAMES_SEPARATOR, j);
                }
                names.Add(name.Substring(j));
            }
            else {
                names.Add(name);
            }
            return names;
        }
        public virtual Type GetSQLTypeClass() {
            return this._colType;
        }

        /// <summary>
        /// Binds this property to a table alias, column name and column type; GetSQLTypeClass
        /// returns that type, which a peer DataValue uses as its conversion target in ToSQL.
        /// </summary>
        public virtual void SetSQLInfo(string tableNameAlias, string colName, Type colType) {
            _tableAlias = tableNameAlias;
            _colName = colName;
            _colType = colType;
        }
	}
}
