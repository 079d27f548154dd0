using System;
using System.Xml;

using BrileRix.SAX;

namespace BrileRix.SAX
{

	/// <summary>
	/// Exception class for an unsupported operation.
	/// </summary>
	[Serializable]
	public class SAXNotSupportedException : XmlException 
	{

		/// <summary>
		///  Construct a new exception with the given message.
		/// <param name="message">The text message of the exception.</param>
		/// </summary>
		public SAXNotSupportedException( string message ) 
			: base( message, null) 
		{
		}

	} // class SAXNotSupportedException
}
