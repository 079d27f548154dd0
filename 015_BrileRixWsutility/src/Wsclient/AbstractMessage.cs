using System;
using System.Xml;
using System.Xml.Xsl;
using Attr = System.Xml.XmlAttribute;
using BrileRix.DOM;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using JUri = BrileRix.Framework.Net.JUri;
using BrileRix.Protocol;
using BrileRix.Util;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using Object = System.Object;

namespace BrileRix.Wsutility.Wsclient
{
	/// <summary>
	/// <tt>AbstractMessage</tt> is an abstract implementation of the 
	/// <tt>WSMessage</tt> interface.
	/// </summary>
	/// 
	/// <seealso cref= AbstractSender,AbstractReceiver</seealso>
	public abstract class AbstractMessage : WSMessage
	{
		/// <summary>
		/// The content fields cache one message in several forms; setters clear the forms that
		/// would go stale, and getters fill the missing ones on demand.
		/// </summary>
		protected internal WSSender M_sender;
		protected internal Attachments M_attach;
		/// <summary>
		/// Holds the first conversion or transport error only; SetError ignores later ones until
		/// Clear.
		/// </summary>
		protected internal MessageException M_error;
		protected internal bool M_hasContent = false;
		private bool M_isXML = false;
		protected internal System.String M_soapAction;
		protected internal System.String M_relativeUrl;
		protected internal byte[] M_bytes;
		/// <summary>
		/// Null means the encoding is unknown, for example raw bytes supplied without one;
		/// conversions then parse the bytes to learn it.
		/// </summary>
		protected internal System.String M_encoding;
		protected internal System.String M_string;
		protected internal DocumentInstance M_doc;
		protected internal XmlNode M_node;

		protected internal const System.String US_ASCII_ENCODING = "US-ASCII";
		protected internal const System.String ISO_8859_1_ENCODING = "ISO-8859-1";
		protected internal const System.String UTF_8_ENCODING = "UTF-8";

		protected internal const System.String DEFAULT_ENCODING = UTF_8_ENCODING;

		/// <summary>
		/// Gets the HTTP message content as a <tt>String</tt>.
		/// </summary>
		/// <returns> the content
		/// </returns>
		/// <exception cref="MessageException"> if an error occurred during conversion </exception>
		public abstract System.String GetContentString();

		/// <summary>
		/// Gets the HTTP message content as a <tt>DocumentInstance</tt>.
		/// </summary>
		/// <returns> the content
		/// </returns>
		/// <exception cref="MessageException"> if an error occurred during conversion </exception>
		public abstract DocumentInstance GetContentDocument();

		/// <summary>
		/// Gets the HTTP message content as a byte array.
		/// </summary>
		/// <param name="encoding"> the XML encoding or <code>null</code>
		/// </param>
		/// <returns> the content
		/// </returns>
		/// <exception cref="MessageException"> if an error occurrs during conversion </exception>
		public abstract byte[] GetContentBytes(System.String encoding);

		/// <summary>
		/// Gets the HTTP message content as an <tt>XmlNode</tt>.
		/// </summary>
		/// <returns> the content
		/// </returns>
		/// <exception cref="MessageException"> if an error occurrs during conversion </exception>
		public abstract XmlNode GetContentNode();

		/// <summary>
		/// Set the HTTP message content to the provided <code>XmlNode</code>.
		/// <p>Only nodes of type <code>ELEMENT</code> are allowed; other types
		/// will raise a <code>DOMException</code>. If the node is 
		/// <code>DOCUMENT</code> type, the document <em>element</em> will be used.
		/// </summary>
		/// <param name="content">   the new message content
		/// </param>
		/// <exception cref="System.ArgumentException">  is thrown if the node type is not <code>ELEMENT</code>.
		/// @since 2.2 </exception>
		public abstract void SetContentNode(XmlNode content);

		/// <summary>
		/// Set the HTTP message content to the provided
		/// <code>DocumentInstance</code>.
		/// </summary>
		/// <param name="content">   the new message content
		/// </param>
		public abstract void SetContentDocument(DocumentInstance content);

		/// <summary>
		/// Set the HTTP message content to the provided byte[]. The encoding
		/// is set to that specified. This encoding should match the encoding in the
		/// XML declaration of the message itself, otherwise the XML syntax will be 
		/// invalid. 
		/// 
		/// </summary>
		/// <param name="content">   the new message content
		/// </param>
		/// <param name="encoding">  the XML encoding or <code>null</code> for the default (UTF-8) </param>
		public abstract void SetContentBytes(byte[] content, System.String encoding);

		/// <summary>
		/// Uses the attachments to set the content. If no attachments are defined,
		/// no conversion occurs. If the attachments are defined but are invalid, a
		/// <tt>MessageException</tt> is thrown.
		/// </summary>
		/// <exception cref="MessageException">  if neither an attachment or valid
		///                              bytes exist. Only <tt>XOP</tt> is supported </exception>
		/// <seealso cref= #getAttachments
		/// @since Wsutility 2.2 </seealso>
		public abstract void SetContentFromAttachments();

		/// <summary>
		/// Set the HTTP message content to the provided <code>String</code>. UTF-8 encoding 
		/// is assumed and the XML declaration will be modified accordingly.
		/// </summary>
		/// <param name="content">   the new message content
		/// </param>
		public abstract void SetContentString(System.String content);

		/// <summary>
		/// Create an <tt>AbstractMessage</tt>.
		/// </summary>
		protected internal AbstractMessage()
		{
			_AP_Init();
		}

		/// <summary>
		/// Create and <tt>AbstractMessage</tt>.
		/// </summary>
		/// <param name="sender">  the message sender </param>
		protected internal AbstractMessage(WSSender sender)
		{
			_AP_Init();
			M_sender = sender;
		}

		/// <summary>
		/// Create an <tt>AbstractMessage</tt> from another <tt>WSMessage</tt>.
		/// </summary>
		/// <param name="request">   the request message </param>
		protected internal AbstractMessage(WSMessage request)
		{
			_AP_Init();
			M_sender = request.GetSender();
			M_error = request.GetError();
		}

		/// <summary>
		/// Gets the sender of this request or response.
		/// </summary>
		public WSSender GetSender()
		{
			return M_sender;
		}

		/// <summary>
		/// Sets the sender of this request or response.
		/// </summary>
		/// <param name="sender">    the sender </param>
		public void SetSender(WSSender sender)
		{
			M_sender = sender;
		}

		/// <summary>
		/// Returns the endpoint on the associated sender or receiver.
		/// </summary>
		/// <returns> the endpoint </returns>
		public WSEndpoint GetEndpoint()
		{
			return M_sender.GetEndpoint();
		}

		/// <summary>
		/// Clears the message body, attachments, and any resources owned by this
		/// instance.
		/// </summary>
		public virtual void Clear()
		{
			M_attach = null;
			M_error = null;
			M_bytes = null;
			M_encoding = null;
			M_string = null;
			M_doc = null;
			M_node = null;
			M_hasContent = false;
		}

		/// <summary>
		/// Reads the file into the message.
		/// 
		/// </summary>
		/// <param name="filename"> file containing a MIME package </param>
		/// <exception cref="MessageException">  the file could not be parsed or converted to a MIME package </exception>
		/// <seealso cref= Attachments#getMimeBytes </seealso>
		public virtual void SetFromFile(JFile filename)
		{
			JFileInputStream instream = null;
			byte[] input = null;

			try
			{
				instream = new JFileInputStream(filename);
				input = FileUtil.CopyToBytes(instream);
				bool tryToParse;
				try
				{
					Attachments rparts = new Attachments(input);
					// A MIME package with no parts is treated as plain XML and parsed whole.
					if (rparts.GetAttachmentCount() < 1)
					{
						tryToParse = true;
					}
					else
					{
						byte[] rootPartBytes = rparts.GetRootPartBytes();
						System.String rootPartEncoding = rparts.GetRootPartEncoding();
						SetContentBytes(rootPartBytes, rootPartEncoding);
						SetAttachments(rparts);
						tryToParse = false;
					}
				}
				catch (System.InvalidOperationException exc)
				{
					tryToParse = true;
				}
				if (tryToParse)
				{
					SetContentBytes(input, null);
					// The concrete SetContentBytes may already have parsed a document, so parsing
					// is done only when none exists.
					if (M_doc == null)
					{
						// Parse failures are recorded through SetError, not thrown, so a bad file
						// leaves the message holding an error.
						DocFromBytes();
					}
				}
			}
			catch (System.Exception cause)
			{
				// The raw input goes into the exception as text so the caller can see what failed
				// to parse.
				MessageException wrapper = new MessageException(10, 0, "Failed to create a valid message from the file " + Support.ToString(filename) + ": " + Support.ToString(cause), null, input == null? null : StringSupport.CreateString(input));
				if (cause == wrapper)
				{
					throw;
				}
				throw wrapper;
			}
			finally
			{
				// Close failures are swallowed so they cannot mask the original exception or the
				// result.
				try
				{
					if (instream != null)
					{
						instream.Close();
					}
				}
				catch (System.IO.IOException ignored)
				{
				}
			}
		}

		/// <summary>
		/// Gets the attachments for this message.
		/// </summary>
		/// <returns> the attachments
		/// @since Wsutility 2.2 </returns>
		public Attachments GetAttachments()
		{
			return M_attach;
		}

		/// <summary>
		/// Sets the attachments on this message.
		/// </summary>
		/// <param name="attach">  the attachments
		/// @since Wsutility 2.2 </param>
		public virtual void SetAttachments(Attachments attach)
		{
			M_attach = attach;
			// A null argument clears the attachments but leaves HasContent unchanged.
			if (attach != null)
			{
				M_hasContent = true;
			}
		}
		
		/// <summary>
		/// Gets the HTTP message content as a document. If any error occurred during
		/// the retrieval, a <tt>MessageException</tt> is thrown.
		/// </summary>
		/// <returns> the HTTP response content document
		/// </returns>
		/// <exception cref="MessageException">      if an error occurred during the conversion </exception>
		public DocumentInstance GetContentDocumentOrThrow()
		{
			DocumentInstance result = GetContentDocument();
			// The document is fetched first so any conversion error it records is thrown here as
			// well.
			ThrowSavedError();
			return result;
		}

		public DocumentInstance GetContentDocumentOrFault()
		{
			DocumentInstance result = null;
			// With an error already recorded the content is not converted at all; the result is a
			// SOAP fault built from the error.
			if (M_error == null)
			{
				result = GetContentDocument();
			}
			// Checked again because GetContentDocument may itself have recorded an error.
			if (M_error != null)
			{
				XmlDocument document = DocumentInstanceFactory.NewDocument();
				XmlElement envelope = SOAP.CreateEnvelope(document);
				XmlElement body = SOAP.CreateBody(envelope);
				// The fault element is attached to the body as it is created; the returned
				// reference is not needed.
				XmlElement fault = SOAP.CreateFaultFromFaultConvertable(body, null, M_error);
				result = DocumentInstanceFactory.Create(document, false);
			}
			return result;
		}

		/// <summary>
		/// Gets the content as a <tt>MessageException</tt>, if the conversion or
		/// transmission failed. For example, the system may have been able to
		/// transmit the message, but the response was a SOAP fault.
		/// </summary>
		/// <returns> the error that occurred during conversion or transmission, or
		///         <code>null</code> if no error occurred </returns>
		public MessageException GetError()
		{
			return M_error;
		}

		/// <summary>
		/// Sets the exception, which was received as a response.
		/// </summary>
		/// <param name="error">     a message exception </param>
		public virtual void SetError(MessageException error)
		{
			// First error wins, so the root cause is kept when later conversions fail in turn.
			if (M_error == null)
			{
				M_error = error;
			}
		}

		/// <summary>
		/// Throw the most recently saved exception, if one exists.
		/// </summary>
		/// <deprecated> use {@link #getError}
		/// </deprecated>
		public void ThrowSavedError()
		{
			if (M_error != null)
			{
				throw M_error;
			}
		}

		/// <summary>
		/// Check if there is a message body.
		/// </summary>
		/// <returns> <tt>true</tt> if has content, <tt>false</tt> otherwise </returns>
		public bool HasContent()
		{
			return M_hasContent;
		}

		/// <summary>
		/// Returns <tt>true</tt> if this message contains XML content or <tt>false</tt> if it does
		/// not. The default for requests is <strong>false</strong>, and the default for responses is
		/// <strong>true</strong>.
		/// </summary>
		/// <returns> <code>true</code> if the message content is XML </returns>
		public bool HasXMLContent()
		{
			return M_isXML;
		}

		/// <summary>
		/// Returns the encoding of the message character data.
		/// </summary>
		/// <returns> the message character encoding </returns>
		public virtual System.String GetContentEncoding()
		{
			return M_encoding;
		}

		/// <summary>
		/// Can set whether the message has XML content or not.
		/// </summary>
		/// <param name="isXML"> true for XML content </param>
		public virtual void SetHasXMLContent(bool isXML)
		{
			M_isXML = isXML;
		}

		/// <summary>
		/// Gets the request URL (relative). This is the part after the domain name.
		/// For instance, the url returned from getLocation() may be
		/// "http://foo.com/services/evaluation", but the relative URL is
		/// "services/evaluation". For requests, this is only appropriate for HTTP
		/// messages, and only if <tt>HttpInteractor</tt> was used to send the
		/// request as opposed to a 3rd party invocation (e.g. SOAP Client).
		/// </summary>
		/// <returns> the relative URL
		/// @since 2.0 </returns>
		public virtual System.String GetRequestRelativeURL()
		{
			return M_relativeUrl;
		}

		/// <summary>
		/// Sets the request URL (relative). This is the part after the domain name.
		/// For instance, the url returned from getLocation() may be
		/// "http://foo.com/services/evaluation", but the relative URL is
		/// "services/evaluation". For requests, this is only appropriate for HTTP
		/// messages, and only if <tt>HttpInteractor</tt> was used to send the
		/// request as opposed to a 3rd party invocation (e.g. SOAP Client).
		/// </summary>
		/// <param name="url"> the relative request URL
		/// @since 2.0 
		/// @since Wsutility 2.2 </param>
		public virtual void SetRequestRelativeURL(System.String url)
		{
			M_relativeUrl = url;
		}
		
		/// <summary>
		/// Returns the SOAPAction of the message, if any.
		/// </summary>
		/// <returns> the SOAPAction </returns>
		public virtual System.String GetSOAPAction()
		{
			return M_soapAction;
		}

		/// <summary>
		/// Sets the SOAPAction for a message.
		/// 
		/// @deprecated
		/// @since Wsutility 2.2      replaced by {@link HttpMessage#setSOAPAction}
		/// </summary>
		public virtual void SetSOAPAction(System.String soapAction)
		{
			// An empty SOAPAction is stored as null, so callers see only null or a non-empty
			// string.
			if (soapAction == null || soapAction.Length == 0)
			{
				M_soapAction = null;
			}
			else
			{
				M_soapAction = soapAction;
			}
		}
		
		// Method cruft for hiding internals
		
		/// <summary>
		/// Converts current attachments into bytes.
		/// </summary>
		protected internal virtual void BytesFromAttachments()
		{
			//cache it internally
			if (M_attach == null)
			{
				SetError(new MessageException(10, 0, "No message is available"));
			}
			else
			{
				try
				{
					M_encoding = M_attach.GetRootPartEncoding();
					M_bytes = M_attach.GetRootPartBytes();
				}
				catch (System.Exception t)
				{
					SetError(new MessageException(3, 0, "Failed to extract message content from attachments", t));
				}
			}
		}

		/// <summary>
		/// Checks whether bytes exist for the given encoding.
		/// </summary>
		protected internal virtual bool BytesExistForEncoding(System.String encoding)
		{
			bool isAvailable = false;

			if (M_bytes != null)
			{
				// Bytes of unknown encoding match only a request with no encoding; a named
				// encoding never matches them.
				if (M_encoding == null)
				{
					if (encoding == null)
					{
						isAvailable = true;
					}
				}
				else if (M_encoding.Equals(encoding))
				{
					isAvailable = true;
				}
			}
			return isAvailable;
		}

		/// <summary>
		/// Converts bytes to a different encoding.
		/// </summary>
		protected internal virtual void BytesFromBytes(System.String encoding)
		{
			if (M_bytes == null)
			{
				// do nothing
			}
			else if (M_encoding == null)
			{
				// Bytes with no known encoding are parsed first, because the document reports
				// their declared encoding before they are re-encoded.
				DocFromBytes();
				BytesFromDoc(encoding);
			}
			else if (!M_encoding.Equals(encoding))
			{
				// Re-encoding goes through text: decode with the current encoding, then encode
				// with the target.
				if (M_string == null)
				{
					StringFromBytes();
				}
				// Encoding is skipped when decoding failed, so the stale bytes stay and the error
				// is recorded.
				if (M_error == null)
				{
					BytesFromString(encoding);
				}
			}
		}
		
		/// <summary>
		/// Converts a document to bytes.
		/// </summary>
		protected internal void BytesFromDoc()
		{
			if (M_doc == null)
			{
				SetError(new MessageException(10, 0, "No message is available"));
			}
			else
			{
				// Takes the document's own source bytes and their encoding, with no
				// re-serialization.
				M_bytes = M_doc.GetSource();
				M_encoding = M_doc.GetEncoding();
			}
		}
		
		/// <summary>
		/// Converts a document to bytes.
		/// </summary>
		protected internal void BytesFromDoc(System.String encoding)
		{
			BytesFromDoc();
			// A null target encoding keeps whatever encoding the document reports.
			if (encoding != null)
			{
				BytesFromBytes(encoding);
			}
		}

		/// <summary>
		/// Converts a DOM Node to bytes.
		/// </summary>
		protected internal void BytesFromNode(System.String encoding)
		{
			IdentityTransformer transformer;

			if (M_node == null)
			{
				SetError(new MessageException(10, 0, "No message is available"));
			}
			else
			{
				try
				{
					transformer = XSLTFactory.NewIdentityTransformer();
					if (encoding == null)
					{
						// With no encoding requested, the transformer's default output encoding is
						// recorded so M_encoding matches the produced bytes.
						encoding = transformer.GetOutputProperty("encoding");
					}
					else
					{
						transformer.SetOutputProperty("encoding", encoding);
					}

					M_bytes = transformer.TransformToBytes(M_node);
					M_encoding = encoding;
				}
				catch (XsltException exc)
				{
					SetError(new MessageException(3, 0, "Failed to run identity transformation", exc));
				}
			}
		}

		/// <summary>
		/// Converts a string to bytes.
		/// </summary>
		protected internal void BytesFromString(System.String encoding)
		{
			if (encoding == null)
			{
				// Unlike the other converters this throws at once rather than recording an error,
				// since bytes need an explicit encoding.
				throw new System.ArgumentException("encoding == null");
			}
			if (M_string == null)
			{
				SetError(new MessageException(10, 0, "No message is available"));
			}
			else
			{
				try
				{
					// On success M_encoding is updated so it stays consistent with the new bytes.
					M_bytes = StringSupport.GetBytes(M_string, encoding);
					M_encoding = encoding;
				}
				catch (JUnsupportedEncodingException exc)
				{
					SetError(new MessageException(10, 0, "Unrecognized message character encoding " + Support.ToString(M_encoding), exc, GetContentString()));
				}
			}
		}
		
		/// <summary>
		/// Builds the document from the existing attachments.
		/// </summary>
		protected internal virtual void DocFromAttachments()
		{
			if (M_attach == null)
			{
				SetError(new MessageException(10, 0, "No message is available"));
			}
			else
			{
				try
				{
					M_doc = M_attach.GetRootPartDocument();
				}
				catch (System.Exception t)
				{
					SetError(new MessageException(3, 0, "Failed to extract message content from attachments", t));
				}
			}
		}

		/// <summary>
		/// Converts bytes to a document.
		/// </summary>
		protected internal void DocFromBytes()
		{
			if (M_bytes == null)
			{
				SetError(new MessageException(10, 0, "No message is available"));
			}
			else
			{
				try
				{
					// A null M_encoding lets the parser take the encoding from the bytes, and it
					// is then copied back below.
					M_doc = DocumentInstanceFactory.Create(M_bytes, M_encoding, false, ParserFeatures.AP_INCREMENTAL);
					if (M_encoding == null)
					{
						M_encoding = M_doc.GetEncoding();
					}
				}
				catch (System.Exception exc)
				{
					// The raw bytes are decoded with the default charset only to include them in
					// the error text.
					SetError(new MessageException(10, 0, "Unparsable response", exc, StringSupport.CreateString(M_bytes)));
				}
			}
		}

		/// <summary>
		/// Converts a DOM Node to a document.
		/// </summary>
		protected internal void DocFromNode()
		{
			if (M_node == null)
			{
				SetError(new MessageException(10, 0, "No message is available"));
			}
			else
			{
				// Nodes become documents by serializing and reparsing, so the document gets its
				// own source bytes.
				BytesFromNode(null);
				if (M_error == null)
				{
					DocFromBytes();
				}
			}
		}

		/// <summary>
		/// Converts a string to a document.
		/// </summary>
		protected internal void DocFromString()
		{
			if (M_string == null)
			{
				SetError(new MessageException(10, 0, "No message is available"));
			}
			else
			{
				try
				{
					M_doc = DocumentInstanceFactory.Create(M_string, false, ParserFeatures.AP_INCREMENTAL);
				}
				catch (System.Exception exc)
				{
					SetError(new MessageException(10, 0, "Unparsable response", exc, M_string));
				}
			}
		}

		/// <summary>
		/// Converts current attachments into a DOM Node.
		/// </summary>
		protected internal virtual void NodeFromAttachments()
		{
			DocFromAttachments();
			if (M_error == null)
			{
				NodeFromDoc();
			}
		}

		/// <summary>
		/// Converts bytes to a DOM Node.
		/// </summary>
		protected internal void NodeFromBytes()
		{
			DocFromBytes();
			if (M_error == null)
			{
				NodeFromDoc();
			}
		}

		/// <summary>
		/// Converts a document to a DOM Node.
		/// </summary>
		protected internal void NodeFromDoc()
		{
			if (M_doc == null)
			{
				SetError(new MessageException(10, 0, "No message is available"));
			}
			else
				M_node = M_doc.GetDOM().DocumentElement;
		}

		/// <summary>
		/// Converts a string to a DOM Node.
		/// </summary>
		protected internal void NodeFromString()
		{
			DocFromString();
			if (M_error == null)
			{
				NodeFromDoc();
			}
		}

		/// <summary>
		/// Converts bytes to an string.
		/// </summary>
		protected internal void StringFromBytes()
		{
			if (M_bytes == null)
			{
				SetError(new MessageException(10, 0, "No message is available"));
			}
			else if (M_encoding == null)
			{
				// Without a known encoding the platform default charset decodes the bytes, which
				// may differ from the XML declaration.
				M_string = StringSupport.CreateString(M_bytes);
			}
			else
			{
				try
				{
					M_string = StringSupport.CreateString(M_bytes, M_encoding);
				}
				catch (JUnsupportedEncodingException exc)
				{
					SetError(new MessageException(10, 0, "Unrecognized message character encoding " + Support.ToString(M_encoding), exc));
				}
			}
		}

		/// <summary>
		/// Converts a DOM Node to a string.
		/// </summary>
		protected internal void StringFromNode()
		{
			if (M_node == null)
			{
				SetError(new MessageException(10, 0, "No message is available"));
			}
			else
			{
				try
				{
					IdentityTransformer idtx = XSLTFactory.NewIdentityTransformer();
					M_string = idtx.TransformToString(M_node);
				}
				catch (XsltException exc)
				{
					SetError(new MessageException(3, 0, "Failed to run identity transformation", exc));
				}
			}
		}

		/// <summary>
		/// Converts a document to a string.
		/// </summary>
		protected internal void StringFromDoc()
		{
			IdentityTransformer idtx;

			if (M_doc == null)
			{
				SetError(new MessageException(10, 0, "No message is available"));
			}
			else if (M_doc.HasSource())
			{
				M_bytes = M_doc.GetSource();
				M_encoding = M_doc.GetEncoding();
				StringFromBytes();
			}
			else
			{
				try
				{
					// Without source the DOM is serialized, and the element is cached as the node
					// form along the way.
					M_node = M_doc.GetDOM().DocumentElement;
					idtx = XSLTFactory.NewIdentityTransformer();
					M_string = idtx.TransformToString(M_node);
				}
				catch (XsltException exc)
				{
					SetError(new MessageException(3, 0, "Failed to run identity transformation", exc));
				}
			}
		}

		/// <summary>
		/// Shared by every constructor so the flags start false whichever one runs.
		/// </summary>
		private void _AP_Init()
		{
			M_hasContent = false;
			M_isXML = false;
		}
	}
}
