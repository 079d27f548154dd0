namespace BrileRix.SAX
{
	/// <summary>
	/// Receives the logical content of a document, in document order, from an XMLReader.
	/// </summary>
	public interface ContentHandler
	{
		void SetDocumentLocator (Locator locator);
		void StartDocument ();
		void EndDocument ();
		void StartPrefixMapping (string prefix, string uri);
		void EndPrefixMapping (string prefix);
		void StartElement (string uri, string localName, string qName, Attributes attributes);
		void EndElement (string uri, string localName, string qName);
		void Characters (char[] ch, int start, int length);
		void IgnorableWhitespace (char[] ch, int start, int length);
		void ProcessingInstruction (string target, string data);
		void SkippedEntity (string name);
	}
}
