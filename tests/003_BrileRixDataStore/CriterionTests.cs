/*
 * Checks that a query criterion tree survives being written to XML and parsed back, and that an
 * element holding no known criterion fails. The tree AND(EQ name "Ann", GT age 40) is written
 * inside an ap:query element. FromXML is given that document element and returns the AND node,
 * whose left and right children are inspected.
 */
using System.Xml;
using BrileRix.DataStore.Broker.Query;
using BrileRix.Xmlaccess.Xml;
using Xunit;

namespace BrileRix.Tests.DataStore
{
	public class CriterionTests
	{
		[Fact]
		public void CriterionIsWrittenAsXmlAndReadBack()
		{
			Criterion criterion = new ANDCriterion(new EQCriterion("name", "Ann"), new GTCriterion("age", 40));
			XMLCreator xc = new XMLCreator(false);
			xc.BeginElement("ap:query");
			xc.AddNamespaceAttr("ap", Namespace.AP);
			criterion.ToXML(xc);
			xc.EndElement();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xc.ToString());

			Criterion read = Criterion.FromXML(doc.DocumentElement);
			Assert.Equal(Criterion.AND, read.GetOp());
			Criterion left = (Criterion) read.GetLeft();
			Assert.Equal(Criterion.EQ, left.GetOp());
			Assert.Equal("name", ((DataProperty) left.GetLeft()).GetName());
			Assert.Equal("Ann", ((DataValue) left.GetRight()).GetValue());
			Assert.Equal(Criterion.GT, ((Criterion) read.GetRight()).GetOp());
			// An ap:other element whose only child has an unknown name; FromXML must throw
			// ArgumentException for it.
			XmlElement other = doc.CreateElement("ap", "other", Namespace.AP);
			other.AppendChild(doc.CreateElement("ap", "lessThanNothing", Namespace.AP));
			Assert.Throws<System.ArgumentException>(() => Criterion.FromXML(other));
		}
	}
}
