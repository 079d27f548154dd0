/*
 * Checks the NodeSupport and ElementSupport helpers over System.Xml DOM nodes, and NodeIterator
 * over a node list. Parse keeps whitespace, so the space in the first test's root is a text node
 * and the child positions stay fixed.
 */
using System.Xml;
using BrileRix.DOM;
using Xunit;

namespace BrileRix.Tests.DOM {
	public class NodeSupportTests {
		private static XmlDocument Parse(string xml) {
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			doc.LoadXml(xml);
			return doc;
		}

		[Fact]
		public void NodeViewsFollowTheDom() {
			XmlDocument doc = Parse("<a:root xmlns:a='urn:a'> <plain id='1'/><![CDATA[x]]></a:root>");
			XmlElement root = doc.DocumentElement;
			// ChildNodes[1] is the plain element because index 0 is the whitespace text node that
			// Parse keeps.
			XmlElement plain = (XmlElement) root.ChildNodes[1];

			Assert.Equal(NodeSupport.DOCUMENT_NODE, NodeSupport.GetNodeType(doc));
			Assert.Equal(NodeSupport.ELEMENT_NODE, NodeSupport.GetNodeType(root));
			Assert.Equal(NodeSupport.TEXT_NODE, NodeSupport.GetNodeType(root.FirstChild));
			Assert.Equal(NodeSupport.CDATA_SECTION_NODE, NodeSupport.GetNodeType(root.LastChild));
			Assert.Equal("urn:a", NodeSupport.GetNamespaceURI(root));
			Assert.Equal("a", NodeSupport.GetPrefix(root));
			// An element with no namespace gives null for both namespace URI and prefix, not empty
			// strings.
			Assert.Null(NodeSupport.GetNamespaceURI(plain));
			Assert.Null(NodeSupport.GetPrefix(plain));
			Assert.True(NodeSupport.HasAttributes(plain));
			Assert.False(NodeSupport.HasAttributes(root.FirstChild));
		}

		[Fact]
		public void SetAttributeNSAddsOrReplacesByNamespaceAndLocalName() {
			XmlDocument doc = Parse("<root xmlns:v='urn:v' v:kind='old'/>");
			XmlElement root = doc.DocumentElement;

			// Matching is by namespace URI and local name: w:kind replaces the value of the
			// existing v:kind and takes the new prefix, while v:size is added as a new attribute.
			ElementSupport.SetAttributeNS(root, "urn:v", "w:kind", "new");
			ElementSupport.SetAttributeNS(root, "urn:v", "v:size", "2");
			// A namespace declaration is set through the xmlns namespace and read back as a plain
			// xmlns:n attribute.
			ElementSupport.SetAttributeNS(root, "http://www.w3.org/2000/xmlns/", "xmlns:n", "urn:n");

			Assert.Equal("new", root.GetAttribute("kind", "urn:v"));
			Assert.Equal("w", root.GetAttributeNode("kind", "urn:v").Prefix);
			Assert.Equal("2", root.GetAttribute("size", "urn:v"));
			Assert.Equal("urn:n", root.GetAttribute("xmlns:n"));
			// A prefixed name with a null namespace is rejected with NAMESPACE_ERR.
			DOMException e = Assert.Throws<DOMException>(() => ElementSupport.SetAttributeNS(root, null, "p:x", "1"));
			Assert.Equal(DOMException.NAMESPACE_ERR, e.Code);
		}

		[Fact]
		public void NodeIteratorGivesTheNodesInOrderThenNull() {
			XmlDocument doc = Parse("<r><i n='1'/><i n='2'/></r>");
			// SelectNodes gives the elements in document order, so the iterator yields n=1, then
			// n=2, then null once exhausted.
			NodeIterator it = new NodeIterator(doc.SelectNodes("//i"));

			Assert.Equal("1", ((XmlElement) it.NextNode()).GetAttribute("n"));
			Assert.Equal("2", ((XmlElement) it.NextNode()).GetAttribute("n"));
			Assert.Null(it.NextNode());
		}
	}
}
