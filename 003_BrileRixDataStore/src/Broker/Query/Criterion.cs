/*
 * Represents a binary query condition tree and converts it to SQL text, to XML and back from XML.
 * Each node holds a left and right operand and an operator code that indexes both XmlOps and
 * SqlOps, so the constants, the two arrays and GetXMLOperation must keep the same order. Leaves
 * are DataProperty or DataValue objects, and AND and OR nodes hold further criteria.
 */
namespace BrileRix.DataStore.Broker.Query {
	using System;
	using System.Text;
	using BrileRix.Xmlaccess.Xml;
	using BrileRix.Util;
	using System.Xml;


	public abstract class Criterion : ObjectQuery  {

		public const int AND = 0;
		public const int OR = 1;
		public const int LT = 2;
		public const int GT = 3;
		public const int EQ = 4;
		public const int NE = 5;
		public const int LE = 6;
		public const int GE = 7;
		/// <summary>
		/// CONST and PROPERTY mark leaf elements in XML only, so their SqlOps entries are empty.
		/// </summary>
		public const int CONST = 8;
		public const int PROPERTY = 9;

		private ObjectQuery _left;
		private ObjectQuery _right;
		private int _op;
		private static String[] XmlOps = {"ap:and", "ap:or", "ap:lessThan", "ap:greaterThan", "ap:equals",
										  "ap:notEquals", "ap:lessOrEquals", "ap:greaterOrEquals", "ap:const", "ap:property"};
		private static String[] SqlOps = {"and", "or", "<", ">", "=", "<>", "<=", ">=", "", ""};

		public Criterion(ObjectQuery left, ObjectQuery right, int op) {
			_left = left;
			_right = right;
			_op = op;
			// Linking a value to the property it is compared with lets DataValue.ToSQL convert the
			// value to that property's column type, whichever side each operand is on.
			if (left is DataValue && right is DataProperty) {
			   ((DataValue)left).SetPeerProperty((DataProperty)right);
			}
			if (right is DataValue && left is DataProperty) {
			   ((DataValue)right).SetPeerProperty((DataProperty)left);
			}
		}

		public virtual int GetOp() {
			return _op;
		}

		public virtual ObjectQuery GetLeft() {
			return _left;
		}
		
		public virtual ObjectQuery GetRight() {
			return _right;
		}

		public virtual String ToSQL() {
			StringBuilder sb = new StringBuilder();
			// Example: an EQ node with property age and value 5 gives "(age = 5)", and each nested
			// AND or OR adds its own parentheses.
			sb.Append("(").Append(_left.ToSQL()).Append(" ").Append(SqlOps[_op]).Append(" ").Append(_right.ToSQL()).Append(")");
			return sb.ToString();
		}

		public virtual void ToXML(XMLCreator xc) {
			xc.BeginElement(XmlOps[_op]);
			_left.ToXML(xc);
			_right.ToXML(xc);
			xc.EndElement();
		}

		public static Criterion FromXML(XmlNode n) {
			// Accepts either a criterion element itself or a wrapper, such as a document node,
			// whose first child element is one.
			if (GetXMLOperation(n.Name) == -1) {
				n = DOM.GetFirstChildElement(n);
				if (GetXMLOperation(n.Name) == -1) {
					throw new ArgumentException("Not a criterion document: " + new DocumentPrettyPrinter(n).ToString());
				}
			}
			return (Criterion)BuildCriterionFromXML(n);
		}

		private static ObjectQuery BuildCriterionFromXML(XmlNode n) {
			XmlElement e = (XmlElement)n;
			String name = n.Name;
			int op = GetXMLOperation(name);
			if (op == -1) {
				throw new ArgumentException("Not a criterion document: " + new DocumentPrettyPrinter(n).ToString());
			}

			// A const element becomes a DataValue parsed by its type attribute, and a property
			// element becomes a DataProperty by name.
			if (op == CONST) {
				String type = e.GetAttribute("type");
				String val = e.GetAttribute("value");
				return new DataValue(type, val);
			}

			if (op == PROPERTY) {
				string nn = e.GetAttribute("name");
				return new DataProperty(nn);
			}
			XmlElement left = DOM.GetFirstChildElement(e);
			XmlElement right = DOM.GetNextElement(left);

			Criterion l;
			Criterion r;
			BaseData bl;
			BaseData br;
			l = r = null;
			bl = br = null;

			// AND and OR need criterion children and comparisons need operand children; a child of
			// the wrong kind fails with an InvalidCastException here.
			if (op == AND || op == OR) {
				l = (Criterion)BuildCriterionFromXML(left);
				r = (Criterion)BuildCriterionFromXML(right);
			}
			else {
				bl = (BaseData)BuildCriterionFromXML(left);
				br = (BaseData)BuildCriterionFromXML(right);
			}
			switch (op) {
				case AND:
					return new ANDCriterion(l, r);
				case OR:
					return new ORCriterion(l, r);
				case LT:
					return new LTCriterion(bl, br);
				case GT:
					return new GTCriterion(bl, br);
				case EQ:
					return new EQCriterion(bl, br);
				case NE:
					return new NECriterion(bl, br);
				case LE:
					return new LECriterion(bl, br);
				case GE:
					return new GECriterion(bl, br);
			}
			throw new InvalidOperationException("Failed to build a Criterion from an XML document: " + new DocumentPrettyPrinter(n).ToString());
		}

		/// <summary>
		/// Linear search whose index is the operator code, or -1 when the element name matches no
		/// entry.
		/// </summary>
		private static int GetXMLOperation(string name) {
			for (int i = 0; i < XmlOps.Length; i++) {
				if (name.Equals(XmlOps[i])) {
					return i;
				}
			}
			return -1;
		}
	}
}
