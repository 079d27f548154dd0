using System;
using System.Xml;

using BrileRix.SAX;

namespace BrileRix.SAX
{

	/// <summary>
	/// Exception class for an unrecognized identifier.
	/// </summary>
	[Serializable]
	public class SAXNotRecognizedException : XmlException 
	{

		/// <summary>
		/// Construct a new exception with the given message.
		/// <param name="message">The text message of the exception.</param>
		/// </summary>
		public SAXNotRecognizedException( string message ) 
			: base( message, null) 
		{
		}

	} // class SAXNotRecognizedException
}
