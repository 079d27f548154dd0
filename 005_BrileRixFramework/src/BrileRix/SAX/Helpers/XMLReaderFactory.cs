#region Using Directives

using System.IO;
using System.Xml;
using System.Text;
using System.Collections;

using BrileRix.Framework.IO;

#endregion

namespace BrileRix.SAX.Helpers
{
	/// <summary>
	/// Factory for creating an XML reader backed by the .NET XmlTextReader.
	/// </summary>
	public sealed class XMLReaderFactory
	{
		#region constructors / destructors

		/// <summary>
		/// Prevents instantiation of the factory.
		/// </summary>
		private XMLReaderFactory()
		{
		} // constructor

		#endregion

		#region methods

		/// <summary>
		/// Constructs an instance of the default XML reader implementation.
		/// </summary>
		/// 
		/// <returns>Returns a new instance of an XMLReader.</returns>
		public static XMLReader CreateXMLReader()
		{
			// Each call returns a fresh reader, so two parses on different threads never share
			// handler fields or the prefix stack.
			return new XMLReaderImpl();
		} // CreateXMLReader()


		/// <summary>
		/// Constructs an XML reader instance.  The class name parameter is
		/// ignored and the default implementation is returned.
		/// </summary>
		/// <param name="className">The class name of the XML reader to 
		/// instantiate.</param>
		/// <returns>Returns a new instance of an XMLReader.</returns>
		public static XMLReader CreateXMLReader(string className)
		{
			// The name is never looked at; any value, null included, gives the same default
			// reader.
			return CreateXMLReader();
		} // CreateXMLReader(string className)

		#endregion

		#region protected / private classes

		/// <summary>
		/// The reader serves as its own Locator, so positions passed to handlers and errors always
		/// come from the live XmlTextReader.
		/// </summary>
		private class XMLReaderImpl : XMLReader, Locator
		{
			#region fields

			private ContentHandler contentHandler;
			private DTDHandler dtdHandler;
			private EntityResolver entityResolver;
			private ErrorHandler errorHandler;

			private string systemID;
			private System.Xml.XmlTextReader reader;

			/// <summary>
			/// One entry per open element, holding the prefixes that element declared; pushed at
			/// the start tag and popped in endElement.
			/// </summary>
			private Stack prefixStack;

			#endregion

			#region constructors / destructors

			internal XMLReaderImpl() 
			{
			}// constructor


			/// <summary>
			/// Runs at the start of every Parse, so a reader can be reused and a stack left
			/// unbalanced by an aborted parse is dropped.
			/// </summary>
			private void init()
			{
				systemID = null;
				reader = null;
				prefixStack = new Stack();
			}

			#endregion

			#region methods

			public bool GetFeature(string name)
			{
				// No features are recognised, so every name reads as off.
				return false;
			}// GetFeature() 


			public void SetFeature(string name, bool value)
			{
				// No feature to set
			}// SetFeature()


			public object GetProperty(string prop)
			{
				// No properties are recognised, so every name is rejected rather than returning
				// null.
				throw new SAXNotRecognizedException(prop);
			}// GetProperty()


			public void SetProperty(string prop, object value)
			{
				throw new SAXNotRecognizedException(prop);
			}// SetProperty()


			public ContentHandler GetContentHandler()
			{
				return contentHandler;
			}// GetContentHandler()


			public void SetContentHandler(ContentHandler h)
			{
				contentHandler = h;
				// A null handler throws here before the locator call, leaving the field set to
				// null.
				h.SetDocumentLocator(this);
			}// SetContentHandler()


			public DTDHandler GetDTDHandler()
			{
				return dtdHandler;
			}// GetDTDHandler()


			public void SetDTDHandler(DTDHandler h)
			{
				dtdHandler = h;
			}// SetDTDHandler()


			public ErrorHandler GetErrorHandler()
			{
				return errorHandler;
			}// GetErrorHandler()


			public void SetErrorHandler(ErrorHandler h)
			{
				errorHandler = h;
			}// SetErrorHandler()


			public EntityResolver GetEntityResolver()
			{
				return entityResolver;
			}// GetEntityResolver()


			public void SetEntityResolver(EntityResolver h)
			{
				entityResolver = h;
			}// SetEntityResolver()


			public string GetSystemId()
			{
				return systemID;
			}// GetSystemId()


			/// <summary>
			/// Not supported by this implementation.
			/// </summary>
			/// <returns>null</returns>
			public string GetPublicId()
			{
				return null;
			}// GetPublicId()


			public int GetLineNumber()
			{
				// Before the first parse, and after init clears the reader, there is no position,
				// so -1 is reported as the SAX convention for unknown.
				return reader == null ? -1 : reader.LineNumber; 
			}// GetLineNumber()


			public int GetColumnNumber()
			{
				return reader == null ? -1 : reader.LinePosition;
			}// GetColumnNumber()


			public void Parse(string systemID)
			{
				InputSource src = new InputSource( systemID );
				this.Parse( src );
			}// Parse() 


			public void Parse(InputSource src)
			{
				init();

				bool shouldClose = false;

				// Source priority is character stream, then byte stream, then system ID; an
				// encoding is used only with a byte stream.
				if( src.CharacterStream != null )
				{
					reader = new XmlTextReader( src.CharacterStream.NativeReader );
				}
				else if( src.ByteStream != null )
				{
					Stream s = src.ByteStream.NativeStream;

					if( src.Encoding == null )
					{
						reader = new XmlTextReader( s );
					}
					else
					{
						// An unknown encoding name throws here, before StartDocument and outside
						// the error handler.
						Encoding encoding = System.Text.Encoding.GetEncoding( src.Encoding );
						reader = new XmlTextReader( new StreamReader( s, encoding ) );
					}
				}
				else
				{
					reader = new XmlTextReader( src.SystemID );
					// Only a reader opened from the system ID is closed here; streams given by the
					// caller stay open for the caller to close.
					shouldClose = true;
				}

				// A null resolver stops the reader fetching external DTDs or entities, so the
				// EntityResolver set on this object is never consulted.
				reader.XmlResolver = null;

				try
				{
					// Set before events start so the Locator reports the system ID while handlers
					// run.
					systemID = src.SystemID;
					generateEvents();
				}
				finally 
				{
					if( shouldClose )
						reader.Close();
				}
			}// Parse()


			private void generateEvents()
			{
				if( contentHandler != null )
					contentHandler.StartDocument();

				bool foundXMLDeclaration = false;

				while(true)
				{
					try
					{
						// After an XML declaration the reader already sits on the next node, so
						// Read is skipped once to avoid losing that node.
						if( !foundXMLDeclaration && !reader.Read() )
						{
							// EndDocument is sent only on a clean end of input; a parse error
							// returns without it.
							if( contentHandler != null )
								contentHandler.EndDocument();

							return;
						}

						foundXMLDeclaration = false;
					}
					catch( System.Xml.XmlException xe ) 
					{
						// Only Read is inside the try; an XmlException from the declaration skip
						// or from a handler leaves Parse uncaught.
						if( errorHandler != null ) 
						{
							// Line and column are taken from the reader when the error is raised,
							// so they point where the parse stopped.
							SAXParseException spe = new SAXParseException( xe.Message, (Locator)this, xe );
							errorHandler.FatalError( spe );
						}
						else
							throw new SAXParseException( xe.Message, (Locator)this, xe );
						return;
					}

					switch( reader.NodeType ) 
					{
						case XmlNodeType.Element :
					{
						if( contentHandler != null ) 
						{
							// Collected before StartElement so every StartPrefixMapping comes
							// before the element that declares it, as SAX requires.
							IList prefixes = new ArrayList();

							AttributesImpl attributes = new AttributesImpl();
							string uri = reader.NamespaceURI;
							string local = reader.LocalName;
							string qualified = reader.Name;

							// Read before walking the attributes, because moving to an attribute
							// changes what IsEmptyElement reports.
							bool empty = reader.IsEmptyElement;

							// add all of the attributes...
							for( bool more = reader.MoveToFirstAttribute(); more; more = reader.MoveToNextAttribute() ) 
							{
								// A bare xmlns declares the default namespace, reported with an
								// empty prefix.
								if( reader.Name == "xmlns" ) 
								{
									contentHandler.StartPrefixMapping("", reader.Value);
									prefixes.Add("");
								} 
								else if( reader.Prefix == "xmlns" ) 
								{
									contentHandler.StartPrefixMapping(reader.LocalName, reader.Value);
									prefixes.Add(reader.LocalName);
								} 
								else 
								{
									// Namespace declarations are kept out of the attribute list;
									// every other attribute is typed CDATA, since no DTD types are
									// read.
									attributes.AddAttribute( reader.NamespaceURI,
										reader.LocalName, reader.Name,
										"CDATA", reader.Value );
								}
							}

							// add this to the prefix stack so endElement can take care of calling the
							// EndPrefixMapping methods.
							prefixStack.Push(prefixes);
							// The push must happen first so the matching endElement, real or faked
							// for an empty element, has an entry to pop.
							contentHandler.StartElement( uri, local, qualified, attributes );

							// if this was an empty element, fake an end tag.
							if( empty ) 
							{
								// An empty element gives no EndElement node, so it is closed here
								// to keep start and end events, and the prefix stack, balanced.
								endElement( uri, local, qualified );
							}
						}
					} break;

						case XmlNodeType.EndElement :
					{
						if( contentHandler != null ) 
						{
							endElement( reader.NamespaceURI,
								reader.LocalName, reader.Name );
						}
					} break;

						case XmlNodeType.Text :
						case XmlNodeType.CDATA :
						case XmlNodeType.Whitespace :
						case XmlNodeType.SignificantWhitespace :
					{
						if( contentHandler != null ) 
						{
							// The whole node value goes in one call; text is not split into
							// chunks.
							char[] ch = reader.Value.ToCharArray();
							contentHandler.Characters( ch, 0, ch.Length );
						}
					} break;

						case XmlNodeType.EntityReference :
					{
						if( contentHandler != null )
							contentHandler.SkippedEntity( reader.Name );
					} break;

						case XmlNodeType.ProcessingInstruction :
					{
						if( contentHandler != null ) 
						{
							contentHandler.ProcessingInstruction( reader.Name, reader.Value );
						}
					} break;

						case XmlNodeType.XmlDeclaration :
					{
						// Marks the reader as already advanced so the loop does not call Read
						// again and skip the node found below.
						foundXMLDeclaration = true;

						// skip the level of Xml declaration
						reader.Read();

						// Whitespace after the declaration is dropped, so no Characters event is
						// sent for it.
						while( reader.NodeType == XmlNodeType.Whitespace 
							|| reader.NodeType == XmlNodeType.SignificantWhitespace ) 
						{
							reader.Read();
						}
					} break;
					}
				}
			}// generateEvents()


			private void endElement( string uri, 
				string local, 
				string name ) 
			{           
				contentHandler.EndElement( uri, local, name );

				// EndPrefixMapping follows EndElement and is sent in the order the prefixes were
				// declared.
				IList prefixes = (IList)prefixStack.Pop();
				for( int i = 0; i < prefixes.Count; i++ ) 
				{
					contentHandler.EndPrefixMapping( (string)prefixes[i] );
				}
			}// endElement()

			#endregion
		}// nested class 'XMLReaderImpl'

		#endregion
	}// XMLReaderFactory
}// namespace
