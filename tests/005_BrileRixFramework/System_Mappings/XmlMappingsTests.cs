/*
 * Checks the Java DOM-style extension methods on System.Xml types: namespaced creation with the
 * namespace argument first, insertion, attribute handling, node import and child replacement, all
 * compared by the serialized OuterXml.
 */
using System.Xml;
using BrileRix.System_Mappings.Xml_Mappings;
using Xunit;
using XmlDocument = System.Xml.XmlDocument;
using XmlElement = System.Xml.XmlElement;
using XmlNode = System.Xml.XmlNode;

namespace BrileRix.Tests.System_Mappings {
	public class XmlMappingsTests {
		[Fact]
		public void DomCallsTakeTheNamespaceFirstAndBuildTheDocument() {
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.createElementNS("urn:p", "p:root");
			doc.appendChild(root);
			root.setAttribute("xmlns:p", "urn:p");
			XmlElement second = doc.createElementNS("urn:p", "p:second");
			root.appendChild(second);
			XmlElement first = doc.createElementNS(null, "first");
			// first goes before second; with a null reference node, insertBefore appends at the
			// end.
			root.insertBefore(first, second);
			root.insertBefore(doc.CreateTextNode("end"), null);
			XmlAttribute id = doc.createAttributeNS("urn:p", "p:id");
			id.Value = "7";
			first.setAttributeNodeNS(id);
			Assert.Equal("<p:root xmlns:p=\"urn:p\"><first p:id=\"7\" /><p:second />end</p:root>", doc.OuterXml);

			// Removal takes the namespace URI and the local name, without the prefix.
			first.removeAttributeNS("urn:p", "id");
			Assert.False(first.HasAttributes);

			XmlDocument other = new XmlDocument();
			other.LoadXml("<n xmlns=\"urn:n\"><m/></n>");
			// A deep import copies m as well, so the copy has one child.
			XmlNode copy = doc.importNode(other.DocumentElement, true);
			// replaceChild returns the node it took out.
			XmlNode old = root.replaceChild(copy, second);
			Assert.Same(second, old);
			Assert.Same(root, copy.ParentNode);
			Assert.Equal(1, copy.ChildNodes.Count);
			root.removeChild(first);
			Assert.Equal("<p:root xmlns:p=\"urn:p\"><n xmlns=\"urn:n\"><m /></n>end</p:root>", doc.OuterXml);
		}
	}
}
