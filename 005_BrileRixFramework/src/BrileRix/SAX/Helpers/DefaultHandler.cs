namespace BrileRix.SAX.Helpers
{
	/// <summary>
	/// Default base class for handlers.
	/// This class is a convenience base implementation for the SAX 
	/// EntityResolver, DTDHandler, ContentHandler, and ErrorHandler 
	/// interfaces with default handlers for each method.
	/// </summary>
	public class DefaultHandler : EntityResolver, DTDHandler, ContentHandler, ErrorHandler
	{
		/// Resolve an external entity.
		/// By default, return null.
		public virtual InputSource ResolveEntity (string publicId, string systemId)
		{
			// Returning null tells the parser to open the entity from its system identifier
			// itself. Override this to supply entities from another source.
			return null;
		}
		/// Receive notification of a notation declaration.
		///
		/// By default, do nothing.
		/// <param name="name">The notation name.</param>
		/// <param name="publicId">The notation's public identifier, or null if none was given.</param>
		/// <param name="systemId">The notation's system identifier, or null if none was given.</param>
		/// <exception cref="SAXException">Any SAX exception, possibly wrapping another exception.</exception>
		/// <see cref="DTDHandler.NotationDecl" />
		public virtual void NotationDecl (string name, string publicId, string systemId)
		{
		}
		/// Receive notification of an unparsed entity declaration.
		/// By default, do nothing.
		/// <param name="name">The entity name.</param>
		/// <param name="publicId">The entity's public identifier, or null if none was given.</param>
		/// <param name="systemId">The entity's system identifier (it must always have one).</param>
		/// <param name="notationName">The name of the associated notation.</param>
		/// <exception cref="SAXException">Any SAX exception, possibly wrapping another exception.</exception>
		/// <see cref="DTDHandler.UnparsedEntityDecl" />
		public virtual void UnparsedEntityDecl (string name, string publicId, string systemId, string notationName)
		{
		}
		/// Receive a Locator object for document events.
		///
		/// By default, do nothing.  Application writers may override this 
		/// method if they wish to store the locator for use with other 
		/// document events.
		/// <param name="locator">A locator for all SAX document events.</param>
		/// <see cref="ContentHandler.SetDocumentLocator" />
		public virtual void SetDocumentLocator (Locator locator)
		{
		}
		/// Receive notification of the beginning of the document.
		/// By default, do nothing.
		/// <see cref="ContentHandler.StartDocument" />
		public virtual void StartDocument ()
		{
		}
		/// Receive notification of the end of the document.
		///
		/// By default, do nothing.
		/// <see cref="ContentHandler.EndDocument" />
		public virtual void EndDocument ()
		{
		}
		/// Begin the scope of a prefix-URI Namespace mapping.
		///
		/// By default, do nothing.  Application writers may override this 
		/// method in a subclass to take specific actions at the beginning 
		/// of each prefix mapping.
		/// <param name="prefix">The Namespace prefix being declared.</param>
		/// <param name="uri">The Namespace URI the prefix is mapped to.</param>
		/// <see cref="ContentHandler.StartPrefixMapping" />
		public virtual void StartPrefixMapping (string prefix, string uri)
		{
		}
		/// End the scope of a prefix-URI mapping.
		///
		/// By default, do nothing.  Application writers may override this 
		/// method in a subclass to take specific actions at the end of 
		/// each prefix mapping.
		/// <param name="prefix">The prefix that was being mapping.</param>
		/// <see cref="ContentHandler.EndPrefixMapping" />
		public virtual void EndPrefixMapping (string prefix)
		{
		}
		/// Receive notification of the start of an element.
		///
		/// By default, do nothing.  Application writers may override this 
		/// method in a subclass to take specific actions at the start of 
		/// each element (such as allocating a new tree node or writing 
		/// output to a file).
		/// <param name="uri">The Namespace URI, or the empty string if the element has no Namespace URI or if Namespace processing is not being performed.</param>
		/// <param name="localName">The local name (without prefix), or the empty string if Namespace processing is not being performed.</param>
		/// <param name="qName">The qualified name (with prefix), or the empty string if qualified names are not available.</param>
		/// <param name="attributes">The attributes attached to the element. If there are no attributes, it shall be an empty Attributes object.</param>
		/// <exception cref="SAXException">Any SAX exception, possibly wrapping another exception.</exception>
		/// <see cref="ContentHandler.StartElement" />
		public virtual void StartElement (string uri, string localName, string qName, Attributes attributes)
		{
		}
		/// Receive notification of the end of an element.
		///
		/// By default, do nothing.  Application writers may override this 
		/// method in a subclass to take specific actions at the end of 
		/// each element (such as finalising a tree node or writing 
		/// output to a file).
		/// <param name="uri">The Namespace URI, or the empty string if the element has no Namespace URI or if Namespace processing is not being performed.</param>
		/// <param name="localName">The local name (without prefix), or the empty string if Namespace processing is not being performed.</param>
		/// <param name="qName">The qualified name (with prefix), or the empty string if qualified names are not available.</param>
		/// <exception cref="SAXException">Any SAX exception, possibly wrapping another exception.</exception>
		/// <see cref="ContentHandler.EndElement" />
		public virtual void EndElement (string uri, string localName, string qName)
		{
		}
		/// Receive notification of character data inside an element.
		/// By default, do nothing.  Application writers may override this 
		/// method to take specific actions for each chunk of character data 
		/// (such as adding the data to a node or buffer, or printing it to 
		/// a file).
		/// <param name="ch">The characters.</param>
		/// <param name="start">The start position in the character array.</param>
		/// <param name="length">The number of characters to use from the character array.</param>
		/// <exception cref="SAXException">Any SAX exception, possibly wrapping another exception.</exception>
		/// <see cref="ContentHandler.Characters" />
		public virtual void Characters (char[] ch, int start, int length)
		{
		}
		/// Receive notification of ignorable whitespace in element content.
		///
		/// By default, do nothing.  Application writers may override this 
		/// method to take specific actions for each chunk of ignorable 
		/// whitespace (such as adding data to a node or buffer, or printing 
		/// it to a file).
		/// <param name="ch">The characters.</param>
		/// <param name="start">The start position in the character array.</param>
		/// <param name="length">The number of characters to use from the character array.</param>
		/// <exception cref="SAXException">Any SAX exception, possibly wrapping another exception.</exception>
		/// <see cref="ContentHandler.IgnorableWhitespace" />
		public virtual void IgnorableWhitespace (char[] ch, int start, int length)
		{
		}
		/// Receive notification of a processing instruction.
		///
		/// By default, do nothing.  Application writers may override this 
		/// method in a subclass to take specific actions for each 
		/// processing instruction, such as setting status variables or 
		/// invoking other methods.
		/// <param name="target">The processing instruction target.</param>
		/// <param name="data">The processing instruction data, or null if none is provided.</param>
		/// <exception cref="SAXException">Any SAX exception, possibly wrapping another exception.</exception>
		/// <see cref="ContentHandler.ProcessingInstruction" />
		public virtual void ProcessingInstruction (string target, string data)
		{
		}
		/// Receive notification of a skipped entity.
		/// By default, do nothing.  Application writers may override this 
		/// method in a subclass to take specific actions for each 
		/// skipped entity.
		/// <param name="name">The name of the skipped entity.</param>
		/// <see cref="ContentHandler.SkippedEntity" />  
		public virtual void SkippedEntity (string name)
		{
		}
		/// Receive notification of a warning.
		///
		/// By default, do nothing.  Application writers may override this 
		/// method in a subclass to take specific actions for each warning, 
		/// such as inserting the message in a log file or printing it to 
		/// the console.
		/// <param name="e">The warning information encoded as an exception.</param>
		/// <exception cref="SAXException">Any SAX exception, possibly wrapping another exception.</exception>
		/// <see cref="ErrorHandler.Warning" />
		/// <see cref="SAXParseException" />
		public virtual void Warning (SAXParseException e)
		{
		}
		/// Receive notification of a recoverable error.
		///
		/// By default, do nothing.  Application writers may override this 
		/// method in a subclass to take specific actions for each error, 
		/// such as inserting the message in a log file or printing it to 
		/// the console.
		/// <param name="e">The error information encoded as an exception.</param>
		/// <exception cref="SAXException">Any SAX exception, possibly wrapping another exception.</exception>
		/// <see cref="ErrorHandler.Error" />
		/// <see cref="SAXParseException" />
		public virtual void Error (SAXParseException e)
		{
		}
		/// Report a fatal XML parsing error.
		/// By default, throw a SAXParseException.  Application writers may
		/// override this method in a subclass if they need to take specific
		/// actions for each fatal error (such as collecting all of the
		/// errors into a single report): in any case, the application must
		/// stop all regular processing when this method is invoked, since the
		/// document is no longer reliable, and the parser may no longer report parsing events.
		/// <param name="e">The error information encoded as an exception.</param>
		/// <exception cref="SAXException">Any SAX exception, possibly wrapping another exception.</exception>
		/// <see cref="ErrorHandler.FatalError" />
		/// <see cref="SAXParseException" />
		public virtual void FatalError (SAXParseException e)
		{
			// Rethrowing the exception stops the parse. Warning and Error are silently ignored by
			// default, so a subclass must throw from them to stop parsing on those events.
			throw e;
		}
	} 
}
