namespace BrileRix.SAX
{
	/// <summary>
	/// A parser that reads a document and reports it as events to the handlers set on it.
	/// </summary>
	public interface XMLReader
	{
		bool GetFeature (string name);
		void SetFeature (string name, bool value);
		object GetProperty (string name);
		void SetProperty (string name, object value);
		ContentHandler GetContentHandler ();
		void SetContentHandler (ContentHandler handler);
		DTDHandler GetDTDHandler ();
		void SetDTDHandler (DTDHandler handler);
		EntityResolver GetEntityResolver ();
		void SetEntityResolver (EntityResolver resolver);
		ErrorHandler GetErrorHandler ();
		void SetErrorHandler (ErrorHandler handler);
		void Parse (string systemId);
		void Parse (InputSource input);
	}
}
