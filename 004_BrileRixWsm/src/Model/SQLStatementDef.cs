/*
 * Holds a SQL statement's id and text and writes them as an sql-statement element. The id
 * attribute names the statement, and SQLContextPropertyDef uses that id in its ref attribute.
 */
using System.Xml;

namespace BrileRix.Wsm.Model
{

	using Xml_Mappings = BrileRix.System_Mappings.Xml_Mappings;
	using XmlDocument = System.Xml.XmlDocument;
	using XmlElement = System.Xml.XmlElement;
	using XmlNode = System.Xml.XmlNode;

	public class SQLStatementDef
	{
		private string Id;
		private string Statement;

		public SQLStatementDef()
		{
		}

		public virtual string GetId()
		{
			return Id;
		}
		public virtual void SetId(string value)
		{
			Id = value;
		}
		public virtual string GetStatement()
		{
			return Statement;
		}
		public virtual void SetStatement(string value)
		{
			Statement = value;
		}

		/// <summary>
		/// The element is attached to parent before its content is added. The content is a newline
		/// text node followed by the statement text.
		/// </summary>
		public virtual XmlElement PopulateDocument(XmlDocument doc, XmlNode parent)
		{
			XmlElement elNode = Xml_Mappings.XmlDocument.createElementNS(doc, "urn:com.brilerix.exm", "sql-statement");
			Xml_Mappings.XmlElement.setAttribute(elNode, "id", Id);
			Xml_Mappings.XmlNode.appendChild(parent, doc.CreateTextNode("\n"));
			Xml_Mappings.XmlNode.appendChild(parent, elNode);
			XmlText statementNode = doc.CreateTextNode(Statement);
			Xml_Mappings.XmlNode.appendChild(elNode, doc.CreateTextNode("\n"));
			Xml_Mappings.XmlNode.appendChild(elNode, statementNode);
			return elNode;
		}
	}
}
