using System.Xml;
using BrileRix.Framework.IO;
using BrileRix.SAX;

namespace BrileRix.Xmlaccess
{
	/// <summary>
	/// Creates DocumentInstances: parsed from bytes, a stream, an input source or XML text, or
	/// wrapping a DOM already built. A shared instance may be used by several threads. Parse
	/// errors are thrown as XmlException.
	/// </summary>
	public class DocumentInstanceFactory
	{
		private DocumentInstanceFactory()
		{
		}

		public static DocumentInstance Create(XmlDocument doc, bool shared)
		{
			return new DocumentInstanceImpl(doc, shared);
		}

		/// <summary>The bytes are copied and kept as the instance's source.</summary>
		public static DocumentInstance Create(byte[] source, bool shared)
		{
			return new DocumentInstanceImpl(source, shared);
		}

		/// <summary>A null encoding lets the parser detect it from the document.</summary>
		public static DocumentInstance Create(byte[] source, string encoding, bool shared, ParserFeatures features)
		{
			return new DocumentInstanceImpl(source, encoding, shared, features);
		}

		/// <summary>The stream is read to its end and closed.</summary>
		public static DocumentInstance Create(JInputStream stream, bool shared)
		{
			return new DocumentInstanceImpl(stream, shared);
		}

		public static DocumentInstance Create(JInputStream stream, string encoding, bool shared, ParserFeatures features)
		{
			return new DocumentInstanceImpl(stream, encoding, shared, features);
		}

		public static DocumentInstance Create(InputSource source, bool shared)
		{
			return new DocumentInstanceImpl(source, shared);
		}

		/// <summary>Parses the XML text.</summary>
		public static DocumentInstance Create(string text, bool shared)
		{
			return new DocumentInstanceImpl(text, shared);
		}

		public static DocumentInstance Create(string text, bool shared, ParserFeatures features)
		{
			return new DocumentInstanceImpl(text, shared, features);
		}

		/// <summary>An empty document that keeps whitespace, as parsed documents do.</summary>
		public static XmlDocument NewDocument()
		{
			return DocumentInstanceImpl.NewDocument();
		}

		public static int GetLineNumber(XmlException ex)
		{
			return DocumentInstanceImpl.GetLineNumber(ex);
		}

		public static int GetColumnNumber(XmlException ex)
		{
			return DocumentInstanceImpl.GetColumnNumber(ex);
		}
	}
}
