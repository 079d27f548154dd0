/*
 * Context property whose value comes from a SQLStatementDef. When written out, it refers to that
 * statement only through its id.
 */
using System;using System.Collections;using System.Collections.Generic;using System.Linq;using System.Text;using System.Xml;using BrileRix.Framework.Lang;using BrileRix.Framework.Text;using BrileRix.Framework.Util;using BrileRix.Logging;using BrileRix.System_Mappings;

namespace BrileRix.Wsm.Model
{

	using Xml_Mappings = BrileRix.System_Mappings.Xml_Mappings;
	using XmlDocument = System.Xml.XmlDocument;
	using XmlElement = System.Xml.XmlElement;
	using XmlNode = System.Xml.XmlNode;

	[System.Serializable]
	public class SQLContextPropertyDef : ContextPropertyDef
	{

		private SQLStatementDef SqlDef;

		public SQLContextPropertyDef(string name, SQLStatementDef _sqlDef) : base(name)
		{
			SqlDef = _sqlDef;
		}

		/// <summary>
		/// Writes an empty sql-statement element with a ref attribute instead of the SQL text.
		/// SqlDef is dereferenced without a check, so it must be set.
		/// </summary>
		public override XmlElement PopulateDocument(XmlDocument doc, XmlNode parent)
		{
			XmlElement elNode = Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "sql-statement");
			Xml_Mappings.XmlElement.setAttribute(elNode, "ref", SqlDef.GetId());
			Xml_Mappings.XmlNode.appendChild(parent, doc.CreateTextNode("\n"));
			Xml_Mappings.XmlNode.appendChild(parent, elNode);
			return elNode;
		}
	}
}
