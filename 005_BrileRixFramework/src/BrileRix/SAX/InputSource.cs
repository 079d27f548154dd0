#region Using Directives


using BrileRix.Framework.IO;

#endregion

namespace BrileRix.SAX {
	/// <summary>
	/// <para>
	/// A single input source for an XML entity.
	/// </para>
	/// 
	/// <para>
	/// This class allows a SAX application to encapsulate information 
	/// about an input source in a single object, which may include 
	/// a public identifier, a system identifier, a byte stream (possibly 
	/// with a specified encoding), and/or a character stream.
	/// </para>
	/// 
	/// <para>
	/// There are two places that the application will deliver this input source
	/// to the parser:
	///   <list type="bullet">
	///     <item>
	///       <description>
	///          As a parameter to the Parse method.
	///       </description>
	///     </item>
	///     <item>
	///       <description>
	///         As the return value of the EntityResolver method.
	///       </description>
	///     </item>
	///   </list>
	/// </para>
	/// 
	/// <para>
	/// The SAX parser will use the InputSource object to determine how 
	/// to read XML input.  If there is a character stream available, the 
	/// parser will read that stream directly; if not, the parser will use 
	/// a byte stream, if availlable; if neither a character stream nor 
	/// a byte stream is availlable, the parser will attempt to open a URI
	/// connection to the resource identified by the system identifier.
	/// </para>
	/// 
	/// <para>
	/// An InputSource object belongs to the application: the SAX parser 
	/// shall never modify it in any way (it may modify a copy if necessary).
	/// </para>
	/// </summary>
	public class InputSource 
	{
		#region fields

		/// <summary>
		/// Any mix of sources may be set; the parser picks one in a fixed order and does not use
		/// the others.
		/// </summary>
		private JInputStream byteStream;
		private JReader characterStream;
		private string encoding;
		private string systemID;
		/// <summary>
		/// Stored for the application only; the parser never reads it and its Locator returns null
		/// for the public ID.
		/// </summary>
		private string publicID;

		#endregion

		#region properties

		/// <summary>
		/// Gets or sets the byte stream for an input source.
		/// </summary>
		/// <remarks>
		/// If a byte stream is supplied, the parser will use it
		/// instead of opening a URI connection.  The application
		/// using the SAX parser is responsible for closing the 
		/// stream.  
		/// 
		/// The parser will attempt to read byte streams regardless
		/// of the URL scheme.
		/// </remarks>
		public JInputStream ByteStream
		{
			get
			{
				return this.byteStream;
			}

			// A byte stream takes priority over the system ID but not over a character stream.
			set
			{
				this.byteStream = value;
			}
		} // ByteStream


		/// <summary>
		/// Gets or sets the character stream for an input source.
		/// </summary>
		/// <remarks>
		/// If a character stream is supplied, the parser will use it
		/// instead of opening a URI connection or using a byte stream.
		/// 
		/// If an encoding (character set) must be used, it will be ignored
		/// because of the character stream.  The application using the SAX 
		/// parser is responsible for closing the stream.
		/// </remarks>
		public JReader CharacterStream
		{
		get
		{
			return this.characterStream;
		}

		// When set, this stream wins over the byte stream and the system ID, and the Encoding
		// property is ignored.
		set
		{
			this.characterStream = value;
		}
		} // CharacterStream



		/// <summary>
		/// Gets or sets the encoding for an input source.
		/// </summary>
		/// <remarks>
		/// The encoding value provides the internationalization of the 
		/// XML input.  This is necessary for applications that are processing
		/// raw, unknown input sources.  Typically, the value for most
		/// well-formed documents would be "UTF-8" or "UTF-16".
		/// </remarks>
		public string Encoding
		{
			get
			{
				return this.encoding;
			}

			// Used only with a byte stream and must be a name Encoding.GetEncoding accepts; when
			// null the reader detects the encoding itself.
			set
			{
				this.encoding = value;
			}
		} // Encoding


		/// <summary>
		/// Gets or sets the system identifier for an input source.
		/// </summary>
		/// <remarks>
		/// The system identifier for an input source is a name that uniquely
		/// identifies a local resource.  Examples of this values are file 
		/// paths, remote URLs, etc.
		/// </remarks>
		public string SystemID
		{
			get
			{
				return this.systemID;
			}

			// Also reported through the Locator while parsing, even when a stream supplies the
			// content.
			set
			{
				this.systemID = value;
			}
		} // SystemID


		/// <summary>
		/// Gets or sets the public identifier for an input source.
		/// </summary>
		/// <remarks>
		/// The public identifier is always optional: if the application
		/// has a public identifier for a source,  it passes it to the parser.  
		/// </remarks>
		public string PublicID
		{
			get
			{
				return this.publicID;
			}

			set
			{
				this.publicID = value;
			}
		} // PublicID

		#endregion

		#region constructors

		/// <summary>
		/// Creates a new instance of an input source with the specified
		/// byte stream.
		/// </summary>
		/// 
		/// <param name="byteStream">The byte stream to use.</param>
		public InputSource( JInputStream byteStream )
		{
			// Only the byte stream is set, so the system ID stays null and the Locator reports no
			// system ID.
			ByteStream = byteStream;
		}// contructor( Stream )


		/// <summary>
		/// Creates a new instance of an input source with the specified
		/// character stream.
		/// </summary>
		/// 
		/// <param name="characterStream">The character reader to use.</param>
		public InputSource( JReader characterStream )
		{
			CharacterStream = characterStream;
		}// contructor( TextReader )


		/// <summary>
		/// Creates a new instance of an input source with the specified
		/// system identifier.
		/// </summary>
		/// <param name="systemID">The system ID to use.</param> 
		public InputSource( string systemID )
		{
			// With no stream set, the parser opens this identifier itself and closes what it
			// opened.
			SystemID = systemID;
		}// constructor( string )

		#endregion

	}// class InputSource
}// namespace
