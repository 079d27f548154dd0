/*
 * Holds a constant query operand, renders it as SQL literal text or as an XML const element, and
 * parses it back from XML type and value strings. A converter and a peer property, both set after
 * construction, change how dates are formatted and how SQL output is produced.
 */
namespace BrileRix.DataStore.Broker.Query {
    using System;
    using BrileRix.Framework.Util;
	using BrileRix.Framework.Lang;
    using BrileRix.Xmlaccess.Xml;
	using BrileRix.Util.Text;

	public class DataValue : BaseData {
		private Object _value;
		private Type _valueType;
		private TypeConverter _converter;
		private DataProperty _peerProperty;

		public DataValue(Object value) {
			_value = value;
			_valueType = value.GetType();
		}

		/// <summary>
		/// Integers are wrapped in JInteger so GetXMLType reports "integer".
		/// </summary>
		public DataValue(int value) {
			_value = new JInteger(value);
			_valueType = typeof(JInteger);
		}

		/// <summary>
		/// The converter is still null when this runs, so a date built this way is stored as a
		/// string.
		/// </summary>
		public DataValue(string type, string value) {
			SetValueFromXML(type, value);
		}

        public virtual void SetConverter(TypeConverter converter) {
            _converter = converter;
        }

        internal virtual void SetPeerProperty(DataProperty property) {
            _peerProperty = property;
        }

		public virtual string GetValue() {
			// Dates are formatted by the converter when one is set, and every other value uses
			// ToString.
			if (this._valueType == typeof(JDate) && _converter != null) {
				return _converter.ConvertToString((JDate)this._value);
			}
			return this._value.ToString();
		}

		public virtual string GetXMLType() {
			if (this._valueType == typeof(String)) {
				return "string";
			}
			else if (this._valueType == typeof(JInteger)) {
				return "integer";
			}
			else if (this._valueType == typeof(JBoolean)) {
				return "boolean";
			}
			else if (this._valueType == typeof(JDate)) {
				return "date";
			}
			// Null for any other runtime type.
			return null;
		}
		
		public virtual void SetValueFromXML(string type, string value) {
			if (type.Equals("string")) {
				this._valueType = typeof(String);
				this._value = value;
				return;
			}
			if (type.Equals("integer")) {
				this._valueType = typeof(JInteger);
				this._value = new JInteger(value.ToString());
				return;
			}
			if (type.Equals("boolean")) {
				this._valueType = typeof(JBoolean);
				this._value = new JBoolean(value);
				return;
			}
			if (type.Equals("date")) {
				if (this._converter != null) {
					this._valueType = typeof(JDate);
					this._value = _converter.ConvertToDate(value);
					return;
				}
				this._valueType = typeof(String);
				this._value = value;
				return;
			}
			throw new ArgumentException("XML type not supported");
		}

		public override string ToSQL() {
			// With both converter and peer set, the value is converted to the peer column's type;
			// otherwise strings are quoted with embedded quotes doubled, e.g. O'Hara becomes
			// 'O''Hara', and other values are written as they are.
			if (_peerProperty != null && _converter != null) {
                if (this._value != null) {
				    return this._converter.Convert(this._valueType, this._peerProperty.GetSQLTypeClass(), this._value).ToString();
                }
                return _converter.Convert(typeof(String), _peerProperty.GetSQLTypeClass(), _value).ToString();
			}
            else if (_valueType == typeof(string))
            {
                return "'" + GetValue().Replace("'", "''") + "'";
            }
            else
            {
			    return this.GetValue();
            }
		}

		public override void ToXML(XMLCreator xc) {
			xc.BeginElement("ap:const");
			xc.AddAttr("type", this.GetXMLType());
			xc.AddAttr("value", this.GetValue());
			xc.EndElement();
		}
	}
}
