/*
 * Checks SAX parsing. A recording handler turns each callback it overrides into a line of text, so
 * event order, namespaces and attributes can be compared as one list. Two malformed documents
 * check error reporting with and without an error handler. Each document is written to a temp
 * file, parsed by path or InputSource, and deleted in finally.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using BrileRix.SAX;
using BrileRix.SAX.Helpers;
using Xunit;

namespace BrileRix.Tests.SAX {
	public class XMLReaderTests {
		/// <summary>
		/// Appends one string per overridden callback, in arrival order.
		/// </summary>
		private class Recorder : DefaultHandler {
			internal List<string> Events = new List<string>();
			public override void StartDocument() { Events.Add("start-document"); }
			public override void EndDocument() { Events.Add("end-document"); }
			public override void StartPrefixMapping(string prefix, string uri) { Events.Add("prefix " + prefix + "=" + uri); }
			public override void EndPrefixMapping(string prefix) { Events.Add("end-prefix " + prefix); }
			public override void StartElement(string uri, string localName, string qName, Attributes attributes) {
				StringBuilder atts = new StringBuilder();
				for (int i = 0; i < attributes.GetLength(); i++) {
					atts.Append(" " + attributes.GetQName(i) + "=" + attributes.GetValue(i));
				}
				// Format: the namespace URI in braces, the local name, the qualified name, then
				// qName=value for each attribute.
				Events.Add("start {" + uri + "}" + localName + " " + qName + atts);
			}
			public override void EndElement(string uri, string localName, string qName) { Events.Add("end " + qName); }
			public override void Characters(char[] ch, int start, int length) { Events.Add("text " + new string(ch, start, length)); }
			public override void ProcessingInstruction(string target, string data) { Events.Add("pi " + target + " " + data); }
		}

		private static string Write(string xml) {
			string path = Path.GetTempFileName();
			File.WriteAllText(path, xml);
			return path;
		}

		[Fact]
		public void ParseDeliversTheDocumentEventsInOrder() {
			// The p prefix is declared on a, so a stays in no namespace while p:b is bound to
			// urn:p; the newline before a is outside the root and gives no text event.
			string path = Write("<?xml version=\"1.0\"?>\n<a xmlns:p=\"urn:p\"><p:b x=\"1\" p:y=\"2\"/>t<?go now?></a>");
			try {
				XMLReader reader = XMLReaderFactory.CreateXMLReader();
				Recorder handler = new Recorder();
				reader.SetContentHandler(handler);
				reader.Parse(path);
				// The prefix mapping starts before the element that declares it and ends after
				// that element's end tag.
				Assert.Equal(new[] {
					"start-document", "prefix p=urn:p", "start {}a a",
					"start {urn:p}b p:b x=1 p:y=2", "end p:b", "text t", "pi go now",
					"end a", "end-prefix p", "end-document" }, handler.Events);
			} finally {
				File.Delete(path);
			}
		}

		[Fact]
		public void AMalformedDocumentStopsAtTheErrorHandlerWithItsPosition() {
			string path = Write("<a>\n<b></a>");
			try {
				XMLReader reader = XMLReaderFactory.CreateXMLReader();
				Recorder handler = new Recorder();
				reader.SetContentHandler(handler);
				reader.SetErrorHandler(handler);
				SAXParseException e = Assert.Throws<SAXParseException>(() => reader.Parse(new InputSource(path)));
				Assert.Equal(2, e.GetLineNumber());
				Assert.Equal(path, e.GetSystemId());
				// No end-document event follows the fatal error.
				Assert.DoesNotContain("end-document", handler.Events);
			} finally {
				File.Delete(path);
			}
		}

		[Fact]
		public void AMalformedDocumentWithoutAnErrorHandlerFailsTheParse() {
			string path = Write("<a>\n<b></a>");
			try {
				XMLReader reader = XMLReaderFactory.CreateXMLReader();
				reader.SetContentHandler(new Recorder());
				// With no error handler set, the parse error still reaches the caller.
				Assert.Throws<SAXParseException>(() => reader.Parse(path));
			} finally {
				File.Delete(path);
			}
		}
	}
}
