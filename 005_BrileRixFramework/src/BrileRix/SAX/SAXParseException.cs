using System;
using System.Xml;

using BrileRix.SAX;

namespace BrileRix.SAX
{

	/// <summary>
	/// Exception class for an XML parse error.
	/// </summary>
	[Serializable]
	public class SAXParseException : XmlException 
	{
		
		private string PublicId;
		private string SystemId;
		private int	   LineNumber;
		private int    ColumnNumber;
		
		/// <summary>Create a new SAXParseException from a message and a Locator.
		/// <p>This constructor is especially useful when an application is
		/// creating its own exception from within a DocumentHandler
		/// callback.</p>
		/// <param name="message">The error or warning message.</param>
		/// <param name="locator">The locator object for the error or warning.</param>
		/// </summary>
		public SAXParseException(string message, Locator locator)
			: base(message, null) 
		{
			// Values are copied once when the exception is built; later moves of the locator do
			// not change them.
			if (locator != null) 
			{
				Init(locator.GetPublicId(), locator.GetSystemId(),
					locator.GetLineNumber(), locator.GetColumnNumber());
			}
			else 
			{
				// -1 matches the Locator convention for an unknown position.
				Init(null, null, -1, -1);
			}
		}// contructor( string, Locator ) 
		

		/// <summary>
		/// Creates a new SAXParseException from a message and a Locator.
		/// <param name="message">The error or warning message.</param>
		/// <param name="locator">The locator object of the error or warning.</param>
		/// <param name="e">Another XML exception which is the cause of this one.</param>
		/// </summary>
		public SAXParseException(string message, Locator locator, Exception e) 
			: base(message, e) 
		{
			// With the cause given, the inner exception keeps the reader's own error.
			if (locator != null) 
			{
				Init(locator.GetPublicId(), locator.GetSystemId(),
					locator.GetLineNumber(), locator.GetColumnNumber());
			}
			else
				Init(null, null, -1, -1);
		}

		/// <summary>
		/// Creates a new SAXParseException.
		/// <param name="message">The error or warning message.</param>
		/// <param name="publicId">The public identifier of the entity that generated the error or warning.</param>
		/// <param name="systemId">The system identifier of the entity that generated the error or warning.</param>
		/// <param name="lineNumber">The line number of the end of the text that caused the error or warning.</param>
		/// <param name="columnNumber">The column number of the end of the text that cause the error or warning</param>
		/// </summary>
		public SAXParseException(string message,
			string publicId, string systemId, int lineNumber, int columnNumber)
			: base(message, null)
		{
			Init(publicId, systemId, lineNumber, columnNumber);
		}// constructor( string, string, string, int, int )

		
		/// <summary>
		/// Creates a new SAXParseException.
		/// <param name="message">The error or warning message.</param>
		/// <param name="publicId">The public identifier of the entity that generated the error or warning.</param>
		/// <param name="systemId">The system identifier of the entity that generated the error or warning.</param>
		/// <param name="lineNumber">The line number of the end of the text that caused the error or warning.</param>
		/// <param name="columnNumber">The column number of the end of the text that cause the error or warning</param>
		/// </summary>
		public SAXParseException(string message,
			string publicId, string systemId, int lineNumber, int columnNumber, Exception e)
			: base(message, e)
		{
			Init(publicId, systemId, lineNumber, columnNumber);
		}// constructor( string, string, string, int, int )

		
		/// <summary>
		/// These private fields hide the line and position properties of XmlException in the
		/// getters below.
		/// </summary>
		private void Init(string publicId, string systemId, int lineNumber, int columnNumber)
		{
			PublicId = publicId;
			SystemId = systemId;
			LineNumber = lineNumber;
			ColumnNumber = columnNumber;
		}// init()
		

		/// <summary>
		/// Gets the public identifier of thhe entity where the exception occurred.
		/// <returns>A string containing the public identifier, or null
		/// if none is availlable</returns>
		/// </summary>
		public virtual string GetPublicId() 
		{
			return PublicId;
		}// getPublicId()
		

		/// <summary>
		/// Gets the system identifier of the entity that encountered the error.
		/// <returns>A string containing the system identifier, or null
		///   if none is available</returns>
		/// </summary>
		public virtual string GetSystemId() 
		{
			return SystemId;
		}// getSystemId()
		

		/// <summary>
		/// Gets the line number of the end of the text where the exception 
		/// occurred.
		///
		/// <p>The first line is line 1.</p>
		///
		/// <returns>An integer representing the line number, or -1 if
		///   none is available.</returns>
		/// </summary>
		public virtual int GetLineNumber() 
		{
			// Returns the value stored here, not the base XmlException line, which stays zero
			// since no position is given to the base.
			return LineNumber; 
		}// getLineNumber()
		

		/// <summary>
		/// Gets the column number of the end of the text where the exception occurred.
		/// <p>The first column in a line is position 1.</p>
		/// 
		/// <returns>An integer representing the column number, or -1 if none is available.</returns>
		/// </summary>
		public virtual int GetColumnNumber() 
		{
			return ColumnNumber; 
		}// getColumnNumber()

	}// class SAXParseException

} // namespace SAX
